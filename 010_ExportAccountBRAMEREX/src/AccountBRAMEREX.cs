/*
 * Imports an accounting export uploaded as a zip and writes its tables, as JSON arrays, through
 * SaasSaveDB, with each interface step passing its own name. Login unpacks the upload as either
 * one archive of .txt files or an archive of yearly .zip files, keeps one year's text files in
 * initTxtList and checks that the required files are present. Later steps read files from that
 * list by name through ZipTxtImporter.GetJArray, reshape the rows and call JArrayToDBTable.
 * GetAccountSet sets initYear and initMonth, which the two balance steps filter on, so it must run
 * before them. GetTitle fills cached account, balance and voucher arrays that the balance and
 * voucher steps reuse when they are present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ExportAccountBase;
using DataDll;
using Newtonsoft.Json.Linq;
using DataDll.DataPack;

namespace ExportAccountBRAMEREX
{
    public class AccountBRAMEREX : AccountInterface
    {
        /// <summary>
        /// Shared sink for every writing step; each step passes its own name as the first argument
        /// of JArrayToDBTable, together with the rows it built.
        /// </summary>
        SaasSaveDB saasDB = new SaasSaveDB("AccountBRAMEREX");
        /// <summary>
        /// This instance's upload; Login must run first for each import, and it only resets
        /// initTxtList itself.
        /// </summary>
        private Dictionary<string, string> zipDic = new Dictionary<string, string>();
        /// <summary>
        /// Text files of the year in use: the .txt entries themselves in the single-archive layout,
        /// or the unpacked contents of the smallest-named yearly archive. Every read step looks
        /// files up here by name.
        /// </summary>
        private List<TxtContentModel> initTxtList = new List<TxtContentModel>();
        /// <summary>
        /// In the single-archive layout this is the third '_'-separated part of the upload name; in
        /// the yearly layout it is the smallest key of zipDic. GetPZ compares it with keys so that
        /// archive is not unpacked twice, and GetAccountSet puts it in its error text.
        /// </summary>
        private string initFileName = "";
        /// <summary>
        /// Set only by GetAccountSet, from the account set's a8 value and the first KMYE row. Until
        /// then both are empty, and the balance steps compare a15 against "00".
        /// </summary>
        private string initYear = "";
        private string initMonth = "";    

        /// <summary>
        /// Auxiliary-type codes and their names. GetAssistantType writes these pairs, and GetTitle
        /// and GetAssistant turn a name read from the files into its one-letter code by searching
        /// the values.
        /// </summary>
        Dictionary<string, string> dicAssistant = new Dictionary<string, string>
        {
            {"c","客户" },{"i","存货" },{"e","员工" },{"p","项目" },{"d","部门" },{"s","供应商" }
        }; 

        /// <summary>
        /// 是否需要验证码
        /// </summary>
        public bool IsNeedCaptcha
        {
            get { return false; }
        }

        /// <summary>
        /// 获取验证码
        /// </summary>
        /// <param name="errMsg">错误描述(nul:成功，有值：失败时提示信息)</param>
        /// <param name="captcha">接受图片地址</param>
        /// <returns></returns>
        public bool GetCaptcha(out string errMsg, out string captcha)
        {
            // Nothing to fetch, so it succeeds with empty outputs and callers can go straight on.
            errMsg = "";
            captcha = "";
            return true;
        }

        /// <summary>
        /// 用户登录
        /// </summary>
        /// <param name="errMsg">错误描述(nul:成功，有值：失败时提示信息)</param>
        /// <param name="userName">用户名</param>
        /// <param name="password">密码</param>
        /// <param name="captcha">验证码</param>
        /// <returns></returns>
        public bool Login(out string errMsg, string userName, string password, string captcha = "")
        {
            errMsg = "";
            // Cleared before any check, so a failed login leaves no files from a previous upload
            // in the list.
            initTxtList = new List<TxtContentModel>(); 
            bool output;
            try
            { 
                // userName carries the uploaded data here, not an account name; an empty value
                // means nothing was uploaded.
                if (string.IsNullOrEmpty(userName))
                {
                    errMsg = "请先上传数据";
                    return false;
                }
                // Unpacks the outer archive into zipDic, mapping entry name to entry value. On
                // failure, errMsg comes from ZipStream and is returned as is.
                output = ZipTxtImporter.ZipStream(userName, out errMsg, out zipDic);
                if (!output)
                {
                    return false;
                }
                // Rejects the upload unless every entry is a .txt file, or every entry name has
                // exactly one '_' followed by four characters once ".zip" is removed. For example,
                // "ABC_2021.zip" passes, while "ABC_2021_1.zip" and "ABC_21.zip" fail. The length
                // test runs only when the split gives two parts, so Split('_')[1] stays in range.
                if (zipDic.Any(x => x.Key.Split('_').Length != 2 || x.Key.Replace(".zip", "").Split('_')[1].Length != 4)
                    && !zipDic.All(x => x.Key.ToUpper().Contains(".TXT")))
                {
                    errMsg = "请上传包含.txt文档的.zip文件";
                    return false;
                }
                //zip包里是txt文档直接获取数据
                if (zipDic.All(x => x.Key.ToUpper().Contains(".TXT")))
                {
                    //单年的最后一个文件名非zip时报错
                    string[] arrStrName = userName.Split('_');
                    // Here the upload name itself must split into four '_' parts; for "a_b_c_d",
                    // the third part "c" becomes initFileName.
                    if(arrStrName.Length != 4)
                    {
                        errMsg = "请上传单年包含.txt文档的.zip文件";
                        return false;
                    }
                    initFileName = arrStrName[2];
                    foreach(var zip in zipDic)
                    {
                        // In this layout each dictionary value is Base64 text, decoded as GB2312
                        // into the file content; bad Base64 throws and is caught below.
                        initTxtList.Add(new TxtContentModel()
                        {
                            fileName = zip.Key,
                            content = Encoding.GetEncoding("GB2312").GetString(Convert.FromBase64String(zip.Value))
                        });
                    }
                }
                else
                {
                    //取值最小的zip文件 用作后续获取 期初 科目 凭证 内容
                    initFileName = zipDic.Min(x => x.Key);
                    var value = "";
                    // The minimum uses default string comparison, so "X_2020.zip" wins over
                    // "X_2021.zip". The key comes from the dictionary itself, so the lookup finds
                    // the inner archive that ZipStream then unpacks.
                    if (!zipDic.TryGetValue(initFileName, out value))
                    {
                        errMsg = "请上传包含.txt文档的.zip文件";
                        return false;
                    }
                    
                    // Only this year's archive is unpacked here; GetPZ unpacks the other years
                    // when vouchers are read.
                    output = ZipTxtImporter.ZipStream(value, out errMsg, out initTxtList);
                }
                if (output)
                {
                    //判定获取的初始文件名 是否包含有必须的几个文件
                    string[] mustList = { "BMXX", "CHXX", "DZZB", "JZPZ", "KJKM", "KMYE", "PERSON", "WLDW", "XMXX" };
                    // Compares the part before the first dot in upper case, so "Kmye.txt"
                    // satisfies "KMYE"; later lookups ignore case too.
                    string[] currentList = initTxtList.Select(c => c.fileName.Split('.')[0].ToUpper()).ToArray();
                    // Only these nine names are checked. QCLJ.TXT is needed by the balance steps
                    // and fails there if absent. Missing names are joined in list order, for
                    // example "文件中缺少JZPZ、KMYE".
                    string[] missingList = mustList.Where(x => !currentList.Contains(x)).ToArray();
                    if (missingList.Length > 0)
                    {
                        errMsg = "文件中缺少" + string.Join("、", missingList);
                        return false;
                    }
                }

                return output;
            }
            catch (Exception ex)
            {
                // Any exception is reported through its message instead of being thrown.
                errMsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 获取公司列表
        /// </summary>
        /// <param name="errMsg">错误描述(nul:成功，有值：失败时提示信息)</param>
        /// <param name="company"></param>
        /// <returns></returns>
        public bool GetCompanyList(out string errMsg, out Dictionary<string, string> company)
        {
            // There is no company choice in this import, so the result is an empty list.
            errMsg = "";
            company = new Dictionary<string, string>();
            return true;
        }

        /// <summary>
        /// 向记账软件中写入公司账户信息
        /// </summary>
        /// <param name="errMsg">错误描述(nul:成功，有值：失败时提示信息)</param>
        /// <param name="account"></param>
        /// <param name="companyId"></param>
        /// <returns></returns>
        public bool GetCompanyAccountList(out string errMsg, out Dictionary<string, string> account, string companyId)
        {
            errMsg = "";
            account = new Dictionary<string, string>();
            try
            {
                JArray jArr;
                // Stores the DZZB.TXT rows unchanged; companyId is not used.
                bool output = ZipTxtImporter.GetJArray(initTxtList, "DZZB.TXT", out jArr, out errMsg);
                if (output)
                {
                    output = saasDB.JArrayToDBTable("GetCompanyAccountList", jArr, ref errMsg);
                }

                return output;
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 记账软件公司账户启用参数
        /// </summary>
        /// <param name="errMsg">错误描述(nul:成功，有值：失败时提示信息)</param>
        /// <param name="accountSet"></param>
        /// <param name="companyId">公司ID</param>
        /// <param name="accountId">账户ID</param>
        /// <returns></returns>
        public bool GetAccountSet(out string errMsg, out List<AccountSet> accountSet, string companyId, string accountId)
        {
            errMsg = "";
            accountSet = new List<AccountSet>();
            bool output = false;
            JArray jArr;
            //科目余额有导数据 从科目余额提取导出月份赋值给期间起始月(A8)
            output = ZipTxtImporter.GetJArray(initTxtList, "DZZB.TXT", out jArr, out errMsg);
            // This method has no try block, so an empty DZZB table, or a KMYE.TXT entry missing
            // from the list, throws to the caller instead of setting errMsg.
            if (output)
            {
                // Matches the file name in any letter case, as Login does; a missing KMYE.TXT entry
                // makes FirstOrDefault return null here.
                if (initTxtList.FirstOrDefault(x => x.fileName.ToUpper() == "KMYE.TXT").rowsList.Count > 0)
                {
                    // Index 15 of the first KMYE row gives the month. Example: a8 "2021" and a
                    // month cell of 3 wrapped in double quotes and ending in a carriage return
                    // give initYear "2021", initMonth "3", and a8 written back as "20213".
                    // initYear is read before that write, so it holds only the year.
                    var month = initTxtList.FirstOrDefault(x => x.fileName.ToUpper() == "KMYE.TXT").rowsList[0].Column[15];
                    initYear = jArr[0]["a8"].ToString(); //先获取再赋值
                    initMonth = month.Replace("\"", "").Replace("\r", "");
                    jArr[0]["a8"] = jArr[0]["a8"].ToString() + month.Replace("\"", "").Replace("\r", "");
                    output = saasDB.JArrayToDBTable("GetAccountSet", jArr, ref errMsg);
                }
                else
                {
                    // Names the year in the message: "X_2020.zip" gives "2020", while a
                    // single-archive initFileName has no '_' and is used whole.
                    var zipFileName = initFileName.Contains('_') ? initFileName.Split('_')[1] : initFileName;
                    errMsg = "上传数据中" + zipFileName.ToLower().Replace(".zip", "")  + "期初数据和凭证数据为空";
                    return false; //科目余额没数据直接返回错误
                }
            }

            return output;
        }

        /// <summary>
        /// 向记账软件中写入辅助核算类型
        /// </summary>
        /// <param name="errMsg">错误描述(nul:成功，有值：失败时提示信息)</param>
        /// <param name="assistantType"></param>
        /// <param name="company"></param>
        /// <param name="account"></param>
        /// <returns></returns>
        public bool GetAssistantType(out string errMsg, out List<AssistantType> assistantType, string company, string account)
        {
            errMsg = "";
            assistantType = new List<AssistantType>();
            try
            {
                bool output = false;
                JArray jArr = new JArray();
                
                // Six fixed rows, each with a0 holding the code and a1 the name, such as a0 "c"
                // and a1 "客户". Nothing is read from the upload.
                foreach (var dic in dicAssistant)
                {
                    var jObj = new JObject();
                    jObj.Add("a0", dic.Key);
                    jObj.Add("a1", dic.Value);
                    jArr.Add(jObj);
                }

                output = saasDB.JArrayToDBTable("GetAssistantType", jArr, ref errMsg);

                return output;
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 向记账软件中写入科目
        /// </summary>
        /// <param name="errMsg">错误描述(nul:成功，有值：失败时提示信息)</param>
        /// <param name="title"></param>
        /// <param name="company"></param>
        /// <param name="account"></param>
        /// <returns></returns>
        public bool GetTitle(out string errMsg, out List<Title> title, string company, string account)
        {
            errMsg = "";
            title = new List<Title>();
            try
            {
                bool output = false;
                // Loads into the shared fields rather than locals, so GetTitleBalance,
                // GetAssistantBalance and GetDocs reuse these arrays instead of reading the files
                // again.
                output = ZipTxtImporter.GetJArray(initTxtList, "KJKM.TXT", out kjkmJar, out errMsg);
                if (output)
                {
                    JArray jArr = new JArray();

                    output = ZipTxtImporter.GetJArray(initTxtList, "KMYE.TXT", out kmyeJar, out errMsg);
                    if(!output)
                    {
                        return false;
                    }

                    // Vouchers from all years are needed to find the auxiliary type and currency
                    // of accounts that have no auxiliary balance row.
                    output = GetPZ(out errMsg, out pzJar);
                    if(!output)
                    {
                        return false;
                    }

                    //科目编码层级长度
                    var codeLeng = new Dictionary<int, int>();
                    // Maps each level in a2 to the code length of that level's first account.
                    // Example: level 1 "1002", level 2 "100201" and level 3 "10020101" give {1:4,
                    // 2:6, 3:8}. A non-numeric level makes int.Parse throw, which is caught below.
                    var list = kjkmJar.GroupBy(x => x["a2"].ToString());
                    foreach (var x in list)
                    {
                        codeLeng.Add(int.Parse(x.Key), x.FirstOrDefault()["a0"].ToString().Length);
                    }

                    foreach (var item in kjkmJar)
                    {
                        JObject jobj = JObject.FromObject(item);
                        var code = jobj["a0"].ToString();
                        var pCode = "";
                        var last = "";
                        // Finds the level whose length equals this code's length. With no match,
                        // the default pair has Key 0 and the account gets no parent.
                        var key = codeLeng.FirstOrDefault(x => x.Value == code.Length);
                        
                        //应该是 key 大于 1 时才去截取 上级科目代码 当 key == 1 时上级科目代码为 空 但必须是一级科目
                        if (key.Key > 1)
                        {
                            // The parent is the prefix of the level above: "10020101" at level 3
                            // takes codeLeng[2] = 6 characters, "100201". If the level one less is
                            // absent from codeLeng, the lookup throws KeyNotFoundException, which
                            // is caught below.
                            pCode = code.Substring(0, codeLeng[key.Key - 1]);
                        }

                        // Leaf test by prefix: the code always matches itself once, so "1002" is N
                        // when "100201" exists and Y otherwise.
                        if (kjkmJar.Count(x => x["a0"].ToString().StartsWith(code)) == 1)
                            last = "Y";
                        else
                            last = "N";
                        jobj.Add("pCode", pCode);
                        jobj.Add("last", last);
                        var a4 = jobj["a4"].ToString();
                        // Takes the first KMYE row for this code with a non-empty a2, meaning an
                        // auxiliary balance row. Voucher rows, matched on a5, are searched only
                        // when no such row exists.
                        var kmyeItem = kmyeJar.FirstOrDefault(x => x["a0"].ToString() == code && !string.IsNullOrEmpty(x["a2"].ToString()));
                        JToken pzItem = null;
                        if (kmyeItem == null || kmyeItem.Count() == 0)
                        {
                            pzItem = pzJar.FirstOrDefault(x => x["a5"].ToString() == code);
                        }

                        if (!string.IsNullOrEmpty(a4))
                        {
                            // For "单位", the type is the first character of the auxiliary column:
                            // a2 of the balance row, else a14 of the voucher row. With neither
                            // row, a4 stays "单位".
                            if (a4 == "单位")
                            {
                                if (kmyeItem != null && kmyeItem.Count() > 0)
                                {
                                    jobj["a4"] = string.IsNullOrEmpty(kmyeItem["a2"].ToString()) ? "" : kmyeItem["a2"].ToString().Substring(0, 1);
                                }
                                else
                                {
                                    if (pzItem != null && pzItem.Count() > 0)
                                    {
                                        jobj["a4"] = string.IsNullOrEmpty(pzItem["a14"].ToString()) ? "" : pzItem["a14"].ToString().Substring(0, 1);
                                    }
                                }
                            }
                            else
                            {
                                // "人员" maps straight to "e". Any other name is looked up among
                                // dicAssistant's values, so "项目" gives "p".
                                if (jobj["a4"].ToString() == "人员")
                                {
                                    jobj["a4"] = "e";
                                }
                                else
                                    jobj["a4"] = dicAssistant.FirstOrDefault(x => x.Value == a4).Key;
                            }
                        }

                        var fcurCode = "";
                        // The currency comes from the balance row's a1, else from the voucher
                        // row's a8. "CNY" is stored as empty, so only foreign-currency accounts
                        // carry a code.
                        if (kmyeItem != null && kmyeItem.Count() > 0)
                        {
                            fcurCode = kmyeItem["a1"].ToString();
                        }
                        else
                        {
                            if (pzItem != null && pzItem.Count() > 0)
                            {
                                fcurCode = pzItem["a8"].ToString();
                            }
                        }
                        jobj.Add("fcurCode", fcurCode == "CNY" ? "" : fcurCode);

                        jArr.Add(jobj);
                    }
                    output = saasDB.JArrayToDBTable("GetTitle", jArr, ref errMsg);
                }

                return output;
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 向记账软件中写入辅助核算信息
        /// </summary>
        /// <param name="errMsg">错误描述(nul:成功，有值：失败时提示信息)</param>
        /// <param name="assistant"></param>
        /// <param name="company"></param>
        /// <param name="account"></param>
        /// <returns></returns>
        public bool GetAssistant(out string errMsg, out List<Assistant> assistant, string company, string account)
        {
            errMsg = "";
            assistant = new List<Assistant>();
            try
            {
                bool output = false;
                //转换结构
                //客户是 WLDW
                //供应商是 WLDW
                //部门是BMXX.TXT
                //员工是Person.txt
                //项目是XMXX.txt
                //存货是CHXX.txt
                List<string> fileList = new List<string> { "WLDW.TXT", "CHXX.TXT", "PERSON.TXT", "XMXX.TXT", "BMXX.TXT" };
                // Each of the five files must load, in list order. The first one that fails ends
                // the step with its error, and nothing is written.
                Dictionary<string, JArray> dic = new Dictionary<string, JArray>();
                foreach (var item in fileList)
                {
                    output = ZipTxtImporter.GetJArray(initTxtList, item, out JArray jArr, out errMsg);
                    if (!output)
                    {
                        return false;
                    }
                    dic.Add(item, jArr);
                }

                JArray jArrSum = new JArray();
                foreach (var d in dic)
                {
                    JArray content = d.Value; //数据
                    foreach (var item in content)
                    {
                        JObject jObj = new JObject();
                        jObj.Add("a0", item["a0"].ToString());
                        jObj.Add("a1", item["a1"].ToString());
                        jObj.Add("a2", "");
                        jObj.Add("specification", "");
                        jObj.Add("unit", "");
                        switch (d.Key)
                        {
                            case "WLDW.TXT":
                                // WLDW rows name their type in a2, which is mapped to its code
                                // through dicAssistant, so "供应商" gives "s".
                                jObj["a2"] = dicAssistant.FirstOrDefault(x => x.Value == item["a2"].ToString()).Key;
                                break;
                            case "CHXX.TXT":
                                jObj["a2"] = "i";
                                // Only inventory rows carry a specification and a unit; the
                                // specification passes through SqlEscape.
                                jObj["specification"] = SqlEscape(item["a2"].ToString());
                                jObj["unit"] = item["a3"].ToString();
                                break;
                            case "PERSON.TXT":
                                jObj["a2"] = "e";
                                break;
                            case "XMXX.TXT":
                                jObj["a2"] = "p";
                                break;
                            case "BMXX.TXT":
                                jObj["a2"] = "d";
                                break;
                        }

                        jArrSum.Add(jObj);
                    }
                }
                output = saasDB.JArrayToDBTable("GetAssistant", jArrSum, ref errMsg);

                return output;
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Arrays cached on the instance across calls. GetTitle always reloads kjkmJar, kmyeJar and
        /// pzJar, and GetTitleBalance always reloads bnljJar. The other steps load each array only
        /// while it is still null.
        /// </summary>
        JArray kjkmJar = null;
        JArray kmyeJar = null;
        JArray pzJar = null;
        JArray bnljJar = null;
        /// <summary>
        /// 向记账软件中写入科目金额
        /// </summary>
        /// <param name="errMsg">错误描述(nul:成功，有值：失败时提示信息)</param>
        /// <param name="titleBalance"></param>
        /// <param name="company"></param>
        /// <param name="account"></param>
        /// <returns></returns>
        public bool GetTitleBalance(out string errMsg, out List<TitleBalance> titleBalance, string company, string account)
        {
            errMsg = "";
            titleBalance = null;
            try
            {
                // QCLJ.TXT holds the year-to-date totals and is read on every call. The KMYE and
                // KJKM arrays are reused when GetTitle has already loaded them.
                bool output = ZipTxtImporter.GetJArray(initTxtList, "QCLJ.TXT", out bnljJar, out errMsg);
                if (!output)
                {
                    return false;
                }
                if (kmyeJar == null)
                {
                    output = ZipTxtImporter.GetJArray(initTxtList, "KMYE.TXT", out kmyeJar, out errMsg);
                    if (!output)
                    {
                        return false;
                    }
                }
                if(kjkmJar == null)
                {
                    output = ZipTxtImporter.GetJArray(initTxtList, "KJKM.TXT", out kjkmJar, out errMsg);
                    if (!output)
                    {
                        return false;
                    }
                }

                JArray jArr = new JArray();
                // Keeps the month's account-level rows: a15 must equal initMonth after both are
                // left-padded to two characters, so "3" matches "03", and a2 must be empty,
                // meaning no auxiliary item. GetAssistantBalance takes the rows that have a2 set.
                List<JToken> kmyeList = kmyeJar.Where(x => x["a15"].ToString().PadLeft(2, '0') == initMonth.PadLeft(2, '0') && string.IsNullOrEmpty(x["a2"].ToString())).ToList();
                foreach (var item in kmyeList)
                {
                    // An account code absent from KJKM leaves km null, and the next lines then
                    // throw; the catch returns false with the message.
                    var km = kjkmJar.FirstOrDefault(x => x["a0"].ToString() == item["a0"].ToString());
                    JObject jObj = JObject.FromObject(item);
                    jObj.Add("year", initYear);
                    jObj.Add("unit", km["a6"].ToString());
                    // kmfx is 1 when the account's a7 is "借" and -1 for any other value.
                    jObj.Add("kmfx", km["a7"].ToString() == "借" ? 1 : -1);
                    // The year-to-date row is matched by code and by the auxiliary item, which is
                    // empty here. Debit totals come from a2, a3 and a4 (amount, quantity, foreign
                    // currency), and credit totals from a5, a6 and a7. Without a matching row,
                    // each total is "0".
                    var itemBNLJ = bnljJar.FirstOrDefault(x => x["a0"].ToString() == item["a0"].ToString() && x["a1"].ToString() == item["a2"].ToString());
                    jObj.Add("debitYearTotalAmount", itemBNLJ != null ? itemBNLJ["a2"].ToString() : "0");
                    jObj.Add("creditYearTotalAmount", itemBNLJ != null ? itemBNLJ["a5"].ToString() : "0");
                    jObj.Add("quantityDebitYearTotalAmount", itemBNLJ != null ? itemBNLJ["a3"].ToString() : "0");
                    jObj.Add("quantityCreditYearTotalAmount", itemBNLJ != null ? itemBNLJ["a6"].ToString() : "0");
                    jObj.Add("fcurDebitYearTotalAmount", itemBNLJ != null ? itemBNLJ["a4"].ToString() : "0");
                    jObj.Add("fcurCreditYearTotalAmount", itemBNLJ != null ? itemBNLJ["a7"].ToString() : "0");

                    jArr.Add(jObj);
                }

                output = saasDB.JArrayToDBTable("GetTitleBalance", jArr, ref errMsg);

                return output;
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 向记账软件中写入辅助核算余额信息
        /// </summary>
        /// <param name="errMsg">错误描述(nul:成功，有值：失败时提示信息)</param>
        /// <param name="assistantBalance"></param>
        /// <param name="company"></param>
        /// <param name="account"></param>
        /// <returns></returns>
        public bool GetAssistantBalance(out string errMsg, out List<AssistantBalance> assistantBalance, string company, string account)
        {
            errMsg = "";
            assistantBalance = null;
            try
            {
                bool output;
                // Same as GetTitleBalance, except that QCLJ.TXT is read only while bnljJar is
                // null, so a prior GetTitleBalance call supplies it.
                if (bnljJar == null)
                {
                    output = ZipTxtImporter.GetJArray(initTxtList, "QCLJ.TXT", out bnljJar, out errMsg);
                    if (!output)
                    {
                        return false;
                    }
                }
                if (kmyeJar == null)
                {
                    output = ZipTxtImporter.GetJArray(initTxtList, "KMYE.TXT", out kmyeJar, out errMsg);
                    if (!output)
                    {
                        return false;
                    }
                }
                if (kjkmJar == null)
                {
                    output = ZipTxtImporter.GetJArray(initTxtList, "KJKM.TXT", out kjkmJar, out errMsg);
                    if (!output)
                    {
                        return false;
                    }
                }

                JArray jArr = new JArray();
                // Keeps rows with a non-empty a2, one per account and auxiliary item, using the
                // same padded month rule as the account balances.
                List<JToken> kmyeList = kmyeJar.Where(x => x["a15"].ToString().PadLeft(2, '0') == initMonth.PadLeft(2, '0') && !string.IsNullOrEmpty(x["a2"].ToString())).ToList();
                foreach (var item in kmyeList)
                {
                    var km = kjkmJar.FirstOrDefault(x => x["a0"].ToString() == item["a0"].ToString());
                    JObject jObj = JObject.FromObject(item);
                    jObj.Add("year", initYear);
                    jObj.Add("unit", km["a6"].ToString());
                    jObj.Add("kmfx", km["a7"].ToString() == "借" ? 1 : -1);
                    // Here a2 holds the auxiliary item, so the QCLJ row must carry the same value
                    // in its a1.
                    var itemBNLJ = bnljJar.FirstOrDefault(x => x["a0"].ToString() == item["a0"].ToString() && x["a1"].ToString() == item["a2"].ToString());
                    jObj.Add("debitYearTotalAmount", itemBNLJ != null ? itemBNLJ["a2"].ToString() : "0");
                    jObj.Add("creditYearTotalAmount", itemBNLJ != null ? itemBNLJ["a5"].ToString() : "0");
                    jObj.Add("quantityDebitYearTotalAmount", itemBNLJ != null ? itemBNLJ["a3"].ToString() : "0");
                    jObj.Add("quantityCreditYearTotalAmount", itemBNLJ != null ? itemBNLJ["a6"].ToString() : "0");
                    jObj.Add("fcurDebitYearTotalAmount", itemBNLJ != null ? itemBNLJ["a4"].ToString() : "0");
                    jObj.Add("fcurCreditYearTotalAmount", itemBNLJ != null ? itemBNLJ["a7"].ToString() : "0");

                    jArr.Add(jObj);
                }

                output = saasDB.JArrayToDBTable("GetAssistantBalance", jArr, ref errMsg);

                return output;
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 向记账软件中写入凭证数据
        /// </summary>
        /// <param name="errMsg">错误描述(nul:成功，有值：失败时提示信息)</param>
        /// <param name="docs"></param>
        /// <param name="company"></param>
        /// <param name="account"></param>
        /// <returns></returns>
        public bool GetDocs(out string errMsg, out List<Docs> docs, string company, string account)
        {
            errMsg = "";
            docs = null;
            try
            {
                // Reuses the vouchers GetTitle loaded, if any. Rows are written as GetPZ combined
                // them, without reshaping.
                if(pzJar == null)
                {
                    var output = GetPZ(out errMsg, out pzJar);
                    if (!output)
                    {
                        return false;
                    }
                }
                bool result = false;
                result = saasDB.JArrayToDBTable("GetDocs", pzJar, ref errMsg);

                return result;
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Collects JZPZ.TXT rows into one array: from initTxtList in the single-archive layout, or
        /// from every yearly archive otherwise.
        /// </summary>
        private bool GetPZ(out string errMsg, out JArray jArrSum)
        {
            errMsg = "";
            jArrSum = new JArray();
            try
            {
                bool output = false;
                // A .txt key marks the single-archive layout, where initTxtList already holds
                // every file.
                if(zipDic.Any(x => x.Key.ToUpper().Contains(".TXT")))
                {
                    output = ZipTxtImporter.GetJArray(initTxtList, "JZPZ.TXT", out JArray jArrTemp, out errMsg);
                    if (output)
                    {
                        foreach (var item in jArrTemp)
                        {
                            jArrSum.Add(item);
                        }
                    }
                    return output;
                }

                //取所有文件
                foreach(var zip in zipDic)
                {
                    var zipTxtList = new List<TxtContentModel>();
                    // The year Login unpacked is reused rather than unpacked again; initFileName
                    // matches a key only in the yearly layout.
                    if (zip.Key == initFileName)
                    {
                        zipTxtList = initTxtList;
                    }
                    else
                    {
                        output = ZipTxtImporter.ZipStream(zip.Value, out errMsg, out zipTxtList);
                        if (!output)
                        {
                            return false;
                        }
                    }
                    // Vouchers from every yearly archive are appended in dictionary order into one
                    // array; an archive without its voucher file stops the import.
                    output = ZipTxtImporter.GetJArray(zipTxtList, "JZPZ.TXT", out JArray jArrTemp, out errMsg);
                    // Also stops when errMsg reads "文件名不存在", even if GetJArray returned true.
                    if (!output || errMsg == "文件名不存在")
                    {
                        return false;
                    }
                    if (output)
                    {
                        foreach (var item in jArrTemp)
                        {
                            jArrSum.Add(item);
                        }
                    }
                }
                return output;
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Doubles single quotes and "]", and brackets "[", for SQL literals and LIKE patterns; null or
        /// empty input is returned unchanged.
        /// </summary>
        public static string SqlEscape(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            // Order matters: "]" is doubled before "[" becomes "[[]", so the bracket added for "["
            // is not doubled. Example: "a'b[c]" becomes "a''b[[]c]]".
            return value.Replace("'", "''").Replace("]", "]]").Replace("[", "[[]");
        }
    }
}
