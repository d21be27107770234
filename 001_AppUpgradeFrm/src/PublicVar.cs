/*
 * Holds the upgrader's shared static state: the product, tax and area identifiers, the main
 * program path handed over by the main program, the addresses read from UpgradeAddress.INI, and
 * the local version. InitCPRootPath has to run after productArg is set, because MainExePath, and
 * through it VersionFile, ReadVersion and WriteVersion, all depend on it. WriteVersion writes the
 * same section and key that ReadVersion reads through IniFileOpt, so the next read returns the
 * value just written.
 */
using System;
using System.IO;
using AppUpgradeFrm.Utils;

namespace AppUpgradeFrm
{
    public class PublicVar
    {
        /// <summary>升级程序自身目录（日志、下载用），以目录分隔符结尾</summary>
        public static string AppPath = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>产品标识</summary>
        public static string productName = "";
        /// <summary>税号</summary>
        public static string taxNumber = "";
        /// <summary>地区编号</summary>
        public static string areaNumber = "";
        /// <summary>主程序传入的参数（Base64解码后）：主程序exe的完整路径</summary>
        public static string productArg = "";
        /// <summary>升级前本地版本号</summary>
        public static string Version = "";

        /// <summary>主程序exe的完整路径</summary>
        public static string MainExeName = "";
        /// <summary>主程序所在目录，不带结尾分隔符</summary>
        public static string MainExePath = "";

        /// <summary>UpgradeAddress.INI [downLoad] downLoadPath、downLoadPath2：升级包下载地址</summary>
        public static string MIROVEL365Pro_urlPath = "";
        public static string MIROVEL365Pro_urlPath2 = "";
        /// <summary>UpgradeAddress.INI [Upgrade] urlPath：升级控制服务地址</summary>
        public static string Upgrade_urlPath = "";
        /// <summary>UpgradeAddress.INI [UpgradeTool] urlPath</summary>
        public static string UpgradeTool_urlPath = "";

        /// <summary>本地版本记录：主程序目录下 Version.INI 的 [Version] verctrl</summary>
        public static string VersionFile
        {
            // While MainExePath is still empty, Path.Combine gives just "Version.INI", which then
            // resolves against the current working directory.
            get { return Path.Combine(MainExePath, "Version.INI"); }
        }

        /// <summary>
        /// 由主程序传入的exe路径得出主程序目录
        /// </summary>
        public static void InitCPRootPath()
        {
            try
            {
                // MainExeName is set before the directory is derived, so if the next line throws,
                // MainExeName already holds the new path while MainExePath keeps its earlier
                // value; the exception is only logged.
                MainExeName = productArg;
                // GetDirectoryName drops the file name, e.g. C:\App\Main.exe gives C:\App.
                MainExePath = Path.GetDirectoryName(productArg);
                LogHelper.WriteLine("主程序：" + MainExeName + " 目录：" + MainExePath);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLine("PublicVar_InitCPRootPath：" + ex.ToString());
            }
        }

        /// <summary>
        /// 读取主程序目录下记录的本地版本号
        /// </summary>
        public static string ReadVersion()
        {
            string version;
            // GetIniConfig sets version to "" whenever the file, section or key is missing, so
            // callers get an empty string rather than null.
            new IniFileOpt().GetIniConfig(VersionFile, "Version", "verctrl", out version);
            return version;
        }

        /// <summary>
        /// 记录升级后的版本号
        /// </summary>
        public static void WriteVersion(string version)
        {
            // Replaces the whole file, so any other sections or keys in Version.INI do not survive
            // a write.
            File.WriteAllText(VersionFile, "[Version]\r\nverctrl=" + version + "\r\n");
        }
    }
}
