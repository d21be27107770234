/*
 * Runs as an upgrader launched by a main program. It checks its command line, stores the product
 * identity in PublicVar, reads the local version and the server addresses, then asks the server
 * whether a newer release targets this client. Each step logs and returns false on failure, and
 * Main stops at the first false, so the order matters. When an upgrade applies, it ends the main
 * program's process and hands the server reply to the updatePackageTip dialog.
 */
using System;
using System.ComponentModel.Design.Serialization;
using System.Linq;
using System.Text;
using AppUpgradeFrm.Model;
using AppUpgradeFrm.Tips;
using AppUpgradeFrm.Utils;
using Newtonsoft.Json;
using System.Windows.Forms;
using System.IO;

namespace AppUpgradeFrm
{
    static class Program
    {
        /// <summary>
        /// Arguments 1 and 2 must match these two strings exactly, or Main shows a tip and exits
        /// without doing anything else.
        /// </summary>
        static string param1 = "749228EF34D9222D";
        static string param2 = "0A24DED0F9DE94B2";

        /// <summary>
        /// 应用程序的主入口点
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // GetCommandLineArgs puts the executable path at index 0, so four entries means three
            // caller-supplied arguments.
            string[] args = System.Environment.GetCommandLineArgs();
            //args需要主程序定义
            if (args.Length < 4)
            {
                SingleLineTip.ShowMessage("提示", "非法启动程序，系统将退出！", 1);
                return;
            }
            else
            {
                if (args[1] != param1 || args[2] != param2)
                {
                    SingleLineTip.ShowMessage("提示", "非法启动程序，系统将退出！", 1);
                    return;
                }
                else
                {
                    // Argument 3 is expected as "product,tax,area;base64": for example
                    // "P1,T9,A3;<base64>" gives productName P1, taxNumber T9 and areaNumber A3,
                    // and productArg comes from Base64-decoding the part after the semicolon.
                    var s_args = args[3].Split(';');
                    var s2_args = s_args[0].Split(',');
                    //使用产品标识
                    PublicVar.productName = s2_args[0];
                    LogHelper.WriteLine("1、" + PublicVar.productName);

                    PublicVar.taxNumber = s2_args[1];
                    LogHelper.WriteLine("2、" + PublicVar.taxNumber);

                    PublicVar.areaNumber = s2_args[2];
                    LogHelper.WriteLine("3、" + PublicVar.areaNumber);
                    PublicVar.productArg = Base64Helper.Base64Decode(s_args[1]);
                    LogHelper.WriteLine("4、" + PublicVar.productArg);

                }
            }
            LogHelper.WriteLine("1.02");
            //log使用
            LogHelper.WriteLine("命令行：" + String.Join(" ", args));
            PublicVar.InitCPRootPath();

            #region 获取升级信息

            //获取相应的升级信息
            string version = "";
            // The version and address readers log their own reason on failure, so returning here
            // ends the program with no further work.
            if (!GetVersionIniInfo(out version))
                return;

            if (!GetUpgradeAddressIniInfo())
                return;
            //是否需要升级
            var isUpgrade = whetherUpgrade(version, out verinfoResp outMsg);
            LogHelper.WriteLine("升级标志：" + isUpgrade);
            if (isUpgrade)
            {
                //kill掉exe
                if (Path.GetFileName(PublicVar.MainExeName) != "")
                {
                    LogHelper.WriteLine("Kill：MainExeName" + PublicVar.MainExeName + "==" + Path.GetFileNameWithoutExtension(PublicVar.MainExeName));
                    ProcHelper.Kill2(Path.GetFileName(PublicVar.MainExeName));
                    LogHelper.WriteLine("Kill：MainExeName" + PublicVar.MainExeName + " ok");

                }

                PublicVar.Version = version;
                LogHelper.WriteLine("升级前本地版本号：" + PublicVar.Version);
                var frm = updatePackageTip.GetInstance(outMsg);
                frm.ShowDialog();
            }

            #endregion

        }
        #region 升级相关

        /// <summary>
        /// 获取升级控制服务返回的升级信息
        /// </summary>
        private static bool whetherUpgrade(string version, out verinfoResp outMsg)
        {
            // Posts {cpId, now_verctrl} as JSON and returns true only when the reply has code
            // "200", a cpmc equal to productName, and an active entry newer than version that
            // targets this client.
            try
            {
                // Upgrade_urlPath is concatenated directly, so the configured base must end with
                // its own separator.
                var upGradeSearch_url = PublicVar.Upgrade_urlPath + "produce/UpGrade/selectUpGrade";

                verinfoReq verinfoReqAgg = new verinfoReq();
                verinfoReqAgg.cpId = PublicVar.productName;
                verinfoReqAgg.now_verctrl = version;
                string jsonReq = JsonConvert.SerializeObject(verinfoReqAgg);

                var respMsg = HttpHelper.HttpPost(upGradeSearch_url, jsonReq);

                // The request and the raw response are saved under Log before parsing, so a reply
                // that fails to deserialize is still on disk; each call overwrites the previous
                // pair.
                File.WriteAllText(PublicVar.AppPath + "Log\\version.req", jsonReq, Encoding.UTF8);
                File.WriteAllText(PublicVar.AppPath + "Log\\version.resp", respMsg, Encoding.UTF8);
                outMsg = JsonConvert.DeserializeObject<verinfoResp>(respMsg);
                LogHelper.WriteLine("1、" + outMsg.code + " 2、" + outMsg.cpmc + " 3、" + PublicVar.productName);
                if (outMsg.code == "200" && outMsg.cpmc == PublicVar.productName)
                {
                    #region 进行升级比较

                    bool b = false;
                    for (int i = 0; i < outMsg.verinfo.Count; i++)
                    {
                        // Versions compare as numbers: verctrl "1.05" against a local "1.02" is
                        // eligible, and an entry with active "0" is skipped whatever its version.
                        if (Double.Parse(outMsg.verinfo[i].verctrl) > Double.Parse(version) && outMsg.verinfo[i].active != "0")
                        {
                            //全局下发则直接下载
                            if (outMsg.verinfo[i].allkey == "1")
                            {
                                b = true;
                                break;
                            }

                            //地授、商户授权先判断地授是否下发，没下发则判断商户号是否下发
                            if (outMsg.verinfo[i].dskey == "1" || outMsg.verinfo[i].shkey == "1")
                            {
                                // Area and merchant lists are comma-separated and matched exactly:
                                // dsvalue "110,120" with areaNumber "120" gives index 1, so it
                                // matches; the merchant list is tried only when the area test
                                // fails.
                                if (outMsg.verinfo[i].dskey == "1" && Array.IndexOf(outMsg.verinfo[i].dsvalue.Split(','), PublicVar.areaNumber).ToString() != "-1")
                                {
                                    b = true;
                                    break;
                                }
                                else if (outMsg.verinfo[i].shkey == "1" && Array.IndexOf(outMsg.verinfo[i].shvalue.Split(','), PublicVar.taxNumber).ToString() != "-1")
                                {
                                    b = true;
                                    break;
                                }
                            }
                        }
                    }

                    #endregion



                    return b;
                }
                else
                {
                    // A non-200 code and a reply for another product both land here, and the
                    // server's msg is shown to the user.
                    LogHelper.WriteLine("Program_whetherUpgrade:" + outMsg.msg);
                    SingleLineTip.ShowMessage("提示", outMsg.msg, 1);
                    return false;
                }

            }
            catch (System.Exception ex)
            {
                LogHelper.WriteLine("Program_whetherUpgrade:" + ex.ToString());
                // On any exception, such as a verctrl that Double.Parse rejects, the result is
                // false and only the log records it.
                outMsg = null;
                return false;
            }
        }

        /// <summary>
        /// Succeeds only when PublicVar.ReadVersion returns a non-empty string; failures are logged
        /// but show no tip.
        /// </summary>
        private static bool GetVersionIniInfo(out string version)
        {
            version = "";
            try
            {
                //从调用处获取 版本号,增量升级识别用 用以获取升级版本
                version = PublicVar.ReadVersion();
                if (string.IsNullOrEmpty(version))
                {
                    LogHelper.WriteLine("Program_GetVersionIniInfo函数：Version配置信息不正确");
                    return false;
                }
                return true;
            }
            catch (System.Exception ex)
            {
                LogHelper.WriteLine("Program_GetVersionIniInfo函数执行失败"+ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Reads four server addresses from UpgradeAddress.INI beside the main executable into
        /// PublicVar fields; a missing file shows a tip, while an empty value in any of the four
        /// only logs and fails.
        /// </summary>
        private static bool GetUpgradeAddressIniInfo()
        {
            try
            {

                IniFileOpt iniFileOpt = new IniFileOpt();
                string path = PublicVar.MainExePath +  "\\UpgradeAddress.INI";
                if (!File.Exists(path))
                {
                    LogHelper.WriteLine("Program_GetUpgradeAddressIniInfo函数：没有找到UpgradeAddress配置文件");
                    SingleLineTip.ShowMessage("提示", "没有找到UpgradeAddress配置文件！", 1);
                    return false;
                }


                iniFileOpt.GetIniConfig(path, "downLoad", "downLoadPath", out PublicVar.MIROVEL365Pro_urlPath);
                iniFileOpt.GetIniConfig(path, "downLoad", "downLoadPath2", out PublicVar.MIROVEL365Pro_urlPath2);
                iniFileOpt.GetIniConfig(path, "Upgrade", "urlPath", out PublicVar.Upgrade_urlPath);
                iniFileOpt.GetIniConfig(path, "UpgradeTool", "urlPath", out PublicVar.UpgradeTool_urlPath);


                if (string.IsNullOrEmpty(PublicVar.Upgrade_urlPath) || string.IsNullOrEmpty(PublicVar.UpgradeTool_urlPath) ||
                     string.IsNullOrEmpty(PublicVar.MIROVEL365Pro_urlPath) ||
                    string.IsNullOrEmpty(PublicVar.MIROVEL365Pro_urlPath2))
                {
                    LogHelper.WriteLine("Program_GetUpgradeAddressIniInfo函数：UpgradeAddress配置信息不正确");
                    return false;
                }
                return true;
            }
            catch (System.Exception ex)
            {
                LogHelper.WriteLine("Program_GetUpgradeAddressIniInfo函数执行失败：" + ex.ToString());
                return false;
            }
        }

        #endregion

    }
}
