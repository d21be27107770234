/*
 * Exports one bookkeeping account set from a web accounting service into local tables through jdb,
 * one table per step named after the method. Login opens the session, GetCompanyAccountList lists
 * client accounts, and GetAccountSet opens one account; the later Get methods then pull
 * categories, chart of accounts, auxiliary items, balances and vouchers. The calls share state in
 * fields, so their order matters: GetAccountSet fills accountJar for GetDocs, GetAssistantType
 * fills fz_type for GetAssistant and GetDocs, GetTitle fills titleType for GetTitleBalance, and
 * GetTitleBalance fills titleBalanceJar for GetAssistantBalance. The built-in category ids are
 * used throughout: 1 customer, 2 employee, 3 project, 4 inventory, 5 supplier, 6 department.
 */
using ExportAccountBase;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using DataDll.DataPack;
using NPOI.SS.UserModel;
using Newtonsoft.Json;
using System.Threading;

namespace ExportAccountSaaS.AccountZWY_V6_0
{
    /// <summary>
    /// Each interface method returns success as a bool and leaves its out list empty; data reaches
    /// the caller only through the tables jdb writes, and errMsg carries either a failure text or,
    /// between HTTP steps, the body of the last response.
    /// </summary>
    public class ZWY_V6_0_Class : AccountInterface
    {
        /// <summary>
        /// Every Get method ends by handing its JArray to this writer under a table name equal to
        /// the method name, and the writer's result becomes the method's result.
        /// </summary>
        private SaasSaveDB jdb = new SaasSaveDB("ZWY_V6_0_Class");
        /// <summary>
        /// 账套信息
        /// </summary>
        private JArray accountJar = new JArray();

        /// <summary>
        /// 辅助核算类别id到类别名称的对应数据
        /// </summary>
        private Dictionary<string, string> fz_type = new Dictionary<string, string>();

        /// <summary>
        /// 科目表类别
        /// </summary>
        private List<string> titleType = new List<string>();

        /// <summary>
        /// 科目余额表数据，用于后续取辅助核算余额使用
        /// </summary>
        private JArray titleBalanceJar = new JArray();
        /// <summary>
        /// Always false, so GetCaptcha is a no-op and Login ignores an empty captcha.
        /// </summary>
        public bool IsNeedCaptcha
        {
            get { return false; }
        }
        public bool GetCaptcha(out string errMsg, out string captcha)
        {
            errMsg = "";
            captcha = "";
            return true;
        }
        /// <summary>
        /// Two-step login: the first call returns text in errMsg, which is either an error redirect
        /// or the input for login_redirect that completes the session.
        /// </summary>
        public bool Login(out string errMsg, string userName, string password, string captcha = "")
        {
            bool result = false;
            try
            {
                result = ZWY_V6_0_Http.guanjia_login(userName, password, captcha, out errMsg);
                if (result)
                {
                    // The first step can report success while carrying an error in its text, so a
                    // text containing "errorMsg" is treated as a failure even though result was
                    // true.
                    if (errMsg.Contains("errorMsg"))
                    {
                        // The segment after the first '=' is URL-decoded as the message, e.g.
                        // "...errorMsg=%E5%AF%86" yields the decoded text; with no '=' a generic
                        // failure message is used.
                        if (errMsg.Split('=').Length > 1)
                            errMsg = Uri.UnescapeDataString(errMsg.Split('=')[1]);
                        else
                            errMsg = "登录失败";
                        return false;
                    }
                    result = ZWY_V6_0_Http.login_redirect(errMsg, out errMsg);
                }
            }
            catch (Exception ex)
            {
                // An exception leaves result at its initial false, so the method fails with the
                // exception text.
                errMsg = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// There is no company level here: the dictionary stays empty and the call reports success,
        /// and the companyId passed to GetCompanyAccountList is not used.
        /// </summary>
        public bool GetCompanyList(out string errMsg, out Dictionary<string, string> company)
        {
            bool result = false;
            company = new Dictionary<string, string>();
            errMsg = "";
            try
            {
                result = true;
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
            }
            return result;
        }
        public bool GetCompanyAccountList(out string errMsg, out Dictionary<string, string> account, string companyId)
        {
            bool result = false;
            account = new Dictionary<string, string>();
            errMsg = "";
            try
            {
                // The self-node response body is a JSON array of nodes; the account list is read
                // from the node named 服务管理.
                result = ZWY_V6_0_Http.acctflow_selfnode(out errMsg);
                if (!result)
                    return false;
                // If no node has that name, FirstOrDefault returns null and the index throws,
                // which the catch turns into a false result.
                JArray jar = JArray.Parse(errMsg);
                //服务管理节点
                string nodeId = jar.FirstOrDefault(x => x["nodeName"].ToString() == "服务管理")["id"].ToString();
                int page = 1;
                int rows = 200;
                bool next = false;
                // This local hides the accountJar field, so the field filled by GetAccountSet is
                // not changed here.
                JArray accountJar = new JArray();
                do
                {
                    // Pages of 200 are requested starting at page 1; each page's items are
                    // filtered to those with isCreateAccount true before being added.
                    result = ZWY_V6_0_Http.acctflow_nodecustomer(nodeId, page, rows, out errMsg);
                    if (result)
                    {
                        JObject j = JObject.Parse(errMsg);
                        JArray origJar = (JArray)j["items"];
                        //只添加录入客户
                        origJar = new JArray(origJar.Where(x => x["isCreateAccount"].ToString().ToUpper() == "TRUE"));
                        accountJar = new JArray(accountJar.Union(origJar));
                        // lastPage "FALSE" means more pages follow; a failed request fails the call.
                        next = j["lastPage"].ToString().ToUpper() == "FALSE" ? true : false;
                    }
                    // A failed page stops the whole listing and nothing is written to the table.
                    if (!result)
                        return false;

                    page++;
                } while (next);
                // The returned account dictionary stays empty; the collected rows go only to the
                // GetCompanyAccountList table.
                result = jdb.JArrayToDBTable("GetCompanyAccountList", accountJar, ref errMsg);
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                result = false;
            }

            return result;
        }

        public bool GetAccountSet(out string errMsg, out List<ExportAccountBase.AccountSet> accountSet, string companyId, string accountId)
        {
            bool result = false;
            accountSet = new List<ExportAccountBase.AccountSet>();
            errMsg = "";
            try
            {
                // Four requests run in a chain, each taking the previous response body as its
                // input, so a failure at any step skips the rest and returns false.
                result = ZWY_V6_0_Http.customer_accounturl(accountId, out errMsg);
                if (result)
                {
                    result = ZWY_V6_0_Http.handleAuthResponse_do(errMsg, out errMsg);
                    if (result)
                        result = ZWY_V6_0_Http.user_start(errMsg, out errMsg);
                    if (result)
                    {
                        result = ZWY_V6_0_Http.default_jsp(errMsg, out errMsg);
                        if (result)
                        {
                            // The last response is page script; the three settings are taken from
                            // the lines tagged with the comments 会计制度, 启用期间 and 最大记账日期.
                            string[] lines = errMsg.Split("\n");
                            //会计制度
                            string kjzz = lines.FirstOrDefault(x => x.Contains("//会计制度")).ToString();
                            // The value is the text between the first and last double quote on the
                            // line, e.g. a line var x = "CHS.QY"; //会计制度 gives CHS.QY; a missing
                            // tag line or a line without quotes throws and the method returns
                            // false.
                            kjzz = kjzz.Substring(kjzz.IndexOf("\"") + 1, kjzz.LastIndexOf("\"") - kjzz.IndexOf("\"") - 1);
                            //启用期间
                            string kssj = lines.FirstOrDefault(x => x.Contains("//启用期间")).ToString();
                            kssj = kssj.Substring(kssj.IndexOf("\"") + 1, kssj.LastIndexOf("\"") - kssj.IndexOf("\"") - 1);
                            //当前账套的最大记账期间
                            string dqsj = lines.FirstOrDefault(x => x.Contains("//最大记账日期")).ToString();
                            dqsj = dqsj.Substring(dqsj.IndexOf("\"") + 1, dqsj.LastIndexOf("\"") - dqsj.IndexOf("\"") - 1);
                            // The account set is stored as a single object with kjkm (readable
                            // accounting-system name), kssj (start period) and dqsj (latest posted
                            // period).
                            JObject jobj = new JObject();
                            jobj.Add("kjkm", KJZZ(kjzz));
                            jobj.Add("kssj", kssj);
                            jobj.Add("dqsj", dqsj);
                            JArray jar = new JArray(jobj);
                            // GetDocs reads kssj and dqsj from element 0 and expects each to begin
                            // with six digits in yyyyMM form, so GetAccountSet must succeed before
                            // GetDocs.
                            accountJar = jar;
                            result = jdb.JArrayToDBTable("GetAccountSet", jar, ref errMsg);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                result = false;
            }
            return result;
        }

        private string KJZZ(string kjzz)
        {
            // Maps the service's accounting-system code to its display name; a code not listed is
            // returned unchanged.
            switch (kjzz)
            {
                case "CHS.XQY_2011":
                    kjzz = "小企业会计准则（2013年颁）";
                    break;
                case "CHS.NewAcct":
                    kjzz = "新会计准则（2006年颁）";
                    break;
                case "CHS.NXQY_2019":
                    kjzz = "新企业会计准则（2019年未执行新金融、新收入和新租赁准则）";
                    break;
                case "CHS.YXQY_2019":
                    kjzz = "新企业会计准则（2019年执行新金融、新收入和新租赁准则）";
                    break;
                case "CHS.XQY":
                    kjzz = "小企业会计制度（2004年颁）";
                    break;
                case "CHS.QY":
                    kjzz = "企业会计制度（2000年颁）";
                    break;
                case "CHS.NGO":
                    kjzz = "民间非营利组织会计制度";
                    break;
                case "CHS.CGO":
                    kjzz = "农村集体经济组织会计制度(2008年版)";
                    break;
                case "CHS.CGO_2024":
                    kjzz = "农村集体经济组织会计制度(2024年版)";
                    break;
                case "CHS.GOV":
                    kjzz = "政府制度会计准则";
                    break;
                case "CHS.NM":
                    kjzz = "农民专业合作社财务会计制度（2007年版）";
                    break;
                case "CHS.NM_2021":
                    kjzz = "农民专业合作社财务会计制度（2021年版）";
                    break;
            }
            return kjzz;
        }

        public bool GetAssistantType(out string errMsg, out List<ExportAccountBase.AssistantType> assistantType, string company, string account)
        {
            bool result = false;
            assistantType = new List<AssistantType>();
            errMsg = "";
            try
            {
                // The response items hold the service's user-defined categories, each with its own
                // id and name.
                result = ZWY_V6_0_Http.bs_itemClass(out errMsg);
                if (result)
                {
                    JObject j = JObject.Parse(errMsg);
                    JArray types = JArray.Parse(j["items"].ToString());
                    // The six built-in categories are appended with fixed ids so that later code
                    // can map both kinds; ToDictionary throws on a duplicate id, and then fz_type
                    // keeps its previous content and the method returns false.
                    types.Add(new JObject { { "id", "1" }, { "name", "客户" } });
                    types.Add(new JObject { { "id", "5" }, { "name", "供应商" } });
                    types.Add(new JObject { { "id", "2" }, { "name", "职员" } });
                    types.Add(new JObject { { "id", "3" }, { "name", "项目" } });
                    types.Add(new JObject { { "id", "6" }, { "name", "部门" } });
                    types.Add(new JObject { { "id", "4" }, { "name", "存货" } });
                    //保存辅助核算类别id到类别名称的对应数据
                    this.fz_type = types.ToDictionary(x => x["id"].ToString(), y => y["name"].ToString());
                    // fz_type is set before the table is written, so GetAssistant and GetDocs see
                    // the categories even if this write fails.
                    result = jdb.JArrayToDBTable("GetAssistantType", types, ref errMsg);
                }
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                result = false;
            }

            return result;
        }
        public bool GetTitle(out string errMsg, out List<Title> title, string company, string account)
        {
            bool result = false;
            title = new List<Title>();
            errMsg = "";
            try
            {
                // The account list is filtered to classId 1 to 7; accounts of any other class are
                // dropped before any other processing.
                result = ZWY_V6_0_Http.gl_account(out errMsg);
                if (result)
                {
                    JObject j = JObject.Parse(errMsg);
                    JArray jar = JArray.Parse(j["items"].ToString());
                    //只取classId为1-7的科目
                    string[] typeList = { "1", "2", "3", "4", "5", "6", "7" };
                    jar = new JArray(jar.Where(x => typeList.Contains(x["classId"].ToString())));
                    foreach (JToken item in jar)
                    {
                        // For a sub-account, parentId is replaced by the parent's account number;
                        // the parent must also be in the filtered list, otherwise the lookup
                        // returns null and the method fails.
                        if (Convert.ToInt32(item["level"].ToString()) > 1)
                            item["parentId"] = jar.FirstOrDefault(x => x["id"].ToString() == item["parentId"].ToString())["number"].ToString();
                        //转换cur
                        JArray js = JArray.Parse(item["cur"].ToString());
                        // The currency list is stored as a comma-joined string, e.g. ["A","B"]
                        // becomes A,B.
                        item["cur"] = string.Join(",", js);

                        // For an account with auxiliary accounting, itemClassName is replaced by
                        // the linked category ids in the order customer, supplier, project,
                        // inventory, department, employee and then the custom class.
                        if (item["isItem"].ToString().ToUpper() == "TRUE")
                        {
                            List<string> linkType = new List<string>();
                            if (item["custom"].ToString().ToUpper() == "TRUE")
                                linkType.Add("1");
                            if (item["supplier"].ToString().ToUpper() == "TRUE")
                                linkType.Add("5");
                            if (item["project"].ToString().ToUpper() == "TRUE")
                                linkType.Add("3");
                            if (item["inventory"].ToString().ToUpper() == "TRUE")
                                linkType.Add("4");
                            if (item["dept"].ToString().ToUpper() == "TRUE")
                                linkType.Add("6");
                            if (item["emp"].ToString().ToUpper() == "TRUE")
                                linkType.Add("2");
                            if (item["emp"].ToString() != "0" && item["itemClassName"].ToString() != " ")
                                linkType.Add(item["itemClassId"].ToString());
                            // For example an account flagged for customer and department gets
                            // itemClassName "1,6"; accounts without auxiliary accounting get an
                            // empty string.
                            item["itemClassName"] = string.Join(",", linkType);
                        }
                        else
                            item["itemClassName"] = "";
                    }
                    //用于查科目余额表，按科目类别查询
                    this.titleType = jar
                        .GroupBy(x => x["classId"].ToString()) // 按 classId 属性分组
                        .Select(x => x.Key) // 选择每个分组的 key
                        .ToList(); // 转换为 List<string>
                    // titleType holds each classId present once, in first-seen order, so
                    // GetTitleBalance queries only classes that actually have accounts.
                    this.titleType = this.titleType.Where(x => typeList.Contains(x)).ToList();
                    result = jdb.JArrayToDBTable("GetTitle", jar, ref errMsg);
                }
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                result = false;
            }
            return result;
        }
        public bool GetAssistant(out string errMsg, out List<ExportAccountBase.Assistant> assistant, string company, string account)
        {
            bool result = false;
            assistant = new List<ExportAccountBase.Assistant>();
            errMsg = "";
            try
            {
                JArray jarRes = new JArray();
                // One paged listing per category id in fz_type; if GetAssistantType has not run,
                // the loop does nothing, result stays false and an empty table is written.
                foreach (string type in fz_type.Keys.ToList())
                {
                    int page = 1;
                    // With 10000 rows per page and a total of 25000, pages 1, 2 and 3 are
                    // requested, since 3 × 10000 is no longer below 25000.
                    int rows = 10000;
                    bool next = false;
                    do
                    {
                        result = ZWY_V6_0_Http.bs_item(type, page, rows, out errMsg);
                        if (result)
                        {
                            JObject j = JObject.Parse(errMsg);
                            JArray jar = (JArray)j["items"];
                            foreach (JToken jt in jar)
                            {
                                // Each item is copied, tagged with its category id and given empty
                                // spec and unit when absent, so that all rows share the same
                                // columns in the table.
                                JObject assistantItem = JObject.FromObject(jt);
                                assistantItem.Add("assistantType", type);
                                if (assistantItem.Property("spec") == null)
                                {
                                    assistantItem.Add("spec", "");
                                }
                                if (assistantItem.Property("unit") == null)
                                {
                                    assistantItem.Add("unit", "");
                                }
                                jarRes.Add(assistantItem);
                            }
                            // Paging stops once this category's pages cover its total.
                            next = page * rows < Convert.ToInt32(j["total"]);
                        }
                        // Any failed page aborts all categories and writes nothing.
                        if (!result)
                            return false;
                        page++;
                    } while (next);
                }
                result = jdb.JArrayToDBTable("GetAssistant", jarRes, ref errMsg);
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                result = false;
            }
            return result;
        }
        public bool GetTitleBalance(out string errMsg, out List<TitleBalance> titleBalance, string company, string account)
        {
            // The shared balance list is cleared first and only replaced after every query
            // succeeds, so a failed run leaves GetAssistantBalance with no rows.
            titleBalanceJar = new JArray();
            bool result = false;
            titleBalance = new List<TitleBalance>();
            errMsg = "";
            try
            {
                JArray jarRes = new JArray();
                // Balances are queried once for each currency and account class, e.g. two
                // currencies and five classes give ten balance_query calls.
                result = ZWY_V6_0_Http.bs_currency(out errMsg);
                if (!result)
                    return false;
                JObject j = JObject.Parse(errMsg);
                JArray currency = JArray.Parse(j["items"].ToString());
                foreach (JToken jcurrency in currency)
                {
                    foreach (string type in this.titleType)
                    {
                        result = ZWY_V6_0_Http.balance_query(type, jcurrency["number"].ToString(), out errMsg);
                        if (!result)
                            return false;
                        JObject balanceJson = JObject.Parse(errMsg);
                        JArray jar = JArray.Parse(balanceJson["items"].ToString());
                        foreach (JToken jt in jar)
                        {
                            JObject balanceItem = JObject.FromObject(jt);
                            // Each row is tagged with the currency number it was queried under,
                            // because the rows do not otherwise say which currency pass returned
                            // them.
                            balanceItem.Add("fcurCode", jcurrency["number"].ToString());
                            jarRes.Add(balanceItem);
                        }
                    }
                }
                // Kept for GetAssistantBalance, which has no request of its own and works only
                // from these rows.
                titleBalanceJar = jarRes;
                result = jdb.JArrayToDBTable("GetTitleBalance", jarRes, ref errMsg);
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                result = false;
            }
            return result;
        }
        public bool GetAssistantBalance(out string errMsg, out List<AssistantBalance> assistantBalance, string company, string account)
        {
            bool result = false;
            assistantBalance = new List<AssistantBalance>();
            errMsg = "";
            try
            {
                JArray jarRes = new JArray();
                // Only balance rows marked isItemWrited "1" are used; a row without that property
                // throws and the method returns false.
                var accBlance = titleBalanceJar.Where(x => x["isItemWrited"].ToString() == "1");
                foreach (JToken accB in accBlance)
                {
                    JObject jobj = JObject.FromObject(accB);
                    List<string> assistantType = new List<string>();
                    List<string> assistantCode = new List<string>();
                    // Each auxiliary dimension present with a non-zero id adds its category id and
                    // its number, so the two lists stay paired by position.
                    if (jobj.Property("customId") != null && jobj["customId"].ToString() != "0")
                    {
                        assistantType.Add("1");
                        assistantCode.Add(jobj["customNumber"].ToString());
                    }
                    if (jobj.Property("supplierId") != null && jobj["supplierId"].ToString() != "0")
                    {
                        assistantType.Add("5");
                        assistantCode.Add(jobj["supplierNumber"].ToString());
                    }
                    if (jobj.Property("projectId") != null && jobj["projectId"].ToString() != "0")
                    {
                        assistantType.Add("3");
                        assistantCode.Add(jobj["projectNumber"].ToString());
                    }
                    if (jobj.Property("inventoryId") != null && jobj["inventoryId"].ToString() != "0")
                    {
                        assistantType.Add("4");
                        assistantCode.Add(jobj["inventoryNumber"].ToString());
                    }
                    if (jobj.Property("deptId") != null && jobj["deptId"].ToString() != "0")
                    {
                        assistantType.Add("6");
                        assistantCode.Add(jobj["deptNumber"].ToString());
                    }
                    if (jobj.Property("empId") != null && jobj["empId"].ToString() != "0")
                    {
                        assistantType.Add("2");
                        assistantCode.Add(jobj["empNumber"].ToString());
                    }
                    if (jobj.Property("itemClassId") != null && jobj["itemClassId"].ToString() != "0")
                    {
                        assistantType.Add(jobj["itemClassId"].ToString());
                        assistantCode.Add(jobj["itemNumber"].ToString());
                    }
                    // For example a row with customer number C01 and department number D02 gives
                    // assistantType "1,6" and assistantCode "C01,D02".
                    jobj.Add("assistantType", string.Join(",", assistantType));
                    jobj.Add("assistantCode", string.Join(",", assistantCode));
                    // The account number is cut at the first underscore, e.g. 1122_5 becomes 1122;
                    // a number without one is kept whole.
                    jobj["number"] = jobj["number"].ToString().Split('_')[0];
                    jarRes.Add(jobj);
                }
                result = jdb.JArrayToDBTable("GetAssistantBalance", jarRes, ref errMsg);
            }
            catch (Exception ex)
            {
                // result is only set by the table write, so an exception here leaves it false.
                errMsg = ex.Message;
            }
            return result;
        }
        public bool GetDocs(out string errMsg, out List<Docs> docs, string company, string account)
        {
            bool result = false;
            docs = new List<Docs>();
            errMsg = "";
            try
            {
                // A pause of 1000 to 2999 milliseconds runs before the first request and again
                // before each yearly export.
                Random random = new Random();
                // 生成1-3秒的随机延迟时间
                int delayMs = random.Next(1000, 3000);
                Thread.Sleep(delayMs);

                //将月份年份拆分成一年一次导出凭证明细，避免过多数据量超时 
                string kssj = accountJar[0]["kssj"].ToString();
                // Requires GetAccountSet to have run first; with an empty accountJar the index
                // throws and the method returns false.
                string dqsj = accountJar[0]["dqsj"].ToString();
                JArray jar = new JArray();
                // Both periods are turned into the first day of their month, e.g. 202103 becomes
                // 2021-03-01.
                DateTime startDate = DateTime.Parse(kssj.Substring(0, 4) + "-" + kssj.Substring(4, 2) + "-01");
                DateTime endDate = DateTime.Parse(dqsj.Substring(0, 4) + "-" + dqsj.Substring(4, 2) + "-01");
                // Splits the range into twelve-month windows counted from the start month: 202103
                // to 202405 gives 202103-202202, 202203-202302, 202303-202402 and 202403-202405.
                for (DateTime i = startDate; i <= endDate; i = i.AddYears(1))
                {
                    kssj = i.ToString("yyyyMM");
                    dqsj = i.AddMonths(11).ToString("yyyyMM");
                    // The last window is clipped so that it never runs past the latest posted
                    // period.
                    if (i.AddMonths(11) >= endDate)
                        dqsj = endDate.ToString("yyyyMM");
                    // page starts at 0 with total 0, so the loop always makes at least the first
                    // request for a window.
                    int page = 0;
                    int rows = 100;
                    int total = 0;
                    // Requests continue while total is at least page × rows, e.g. a total of 250
                    // with 100 rows fetches pages 1 to 3.
                    while (total >= page * rows)
                    {
                        page += 1;
                        result = ZWY_V6_0_Http.gl_voucher(kssj, dqsj, page, rows, out errMsg);
                        //系统中间还有空余期间没有凭证数据的情况
                        if (!result)
                        {
                            // An empty window does not fail the export: total stays 0, so after
                            // page 1 the condition 0 ≥ 100 is false and the next year is tried.
                            if (errMsg == "暂无查询结果")
                                continue;
                            else
                                return false;
                        }
                        JObject jobj = JObject.Parse(errMsg);
                        // total is refreshed on every page, which is what ends the paging loop.
                        total = int.Parse(jobj["total"].ToString());
                        JArray jrows = (JArray)jobj["rows"];
                        JArray jcells = JArray.Parse(jrows[0]["cell"].ToString());
                        // The value at index 7 of the first row's cells is written as makerName on
                        // every exported row; an empty rows array throws and the method fails.
                        string operatorName = jcells[7].ToString();
                        // The export below holds the whole year, so it is read on the first page only.
                        if (page > 1)
                            continue;
                        // 生成1-3秒的随机延迟时间
                        delayMs = random.Next(1000, 3000);
                        Thread.Sleep(delayMs);
                        // The export returns the window's vouchers as base64 workbook data in
                        // errMsg.
                        result = ZWY_V6_0_Http.gl_voucher_exportPOST(kssj, dqsj, out errMsg);
                        if (result)
                        {
                            DataTable dataSetBase64;
                            //读取导出excel的第一个工作表
                            result = ExcelOpt.ExcelReadBase64("xlsx", errMsg, out dataSetBase64, 0);
                            if (result)
                            {
                                string json = JsonConvert.SerializeObject(dataSetBase64);
                                JArray jarExcel = JArray.Parse(json);
                                foreach (JToken excel in jarExcel)
                                {
                                    JObject excelRow = JObject.FromObject(excel);
                                    List<string> assistantType = new List<string>();
                                    List<string> assistantCode = new List<string>();
                                    // Each filled auxiliary column adds its category id and its
                                    // value as the code, in the order customer, supplier,
                                    // employee, project, department, inventory and then custom.
                                    if (!string.IsNullOrEmpty(excelRow["客户"].ToString()))
                                    {
                                        assistantType.Add("1");
                                        assistantCode.Add(excelRow["客户"].ToString());
                                    }
                                    if (!string.IsNullOrEmpty(excelRow["供应商"].ToString()))
                                    {
                                        assistantType.Add("5");
                                        assistantCode.Add(excelRow["供应商"].ToString());
                                    }
                                    if (!string.IsNullOrEmpty(excelRow["职员"].ToString()))
                                    {
                                        assistantType.Add("2");
                                        assistantCode.Add(excelRow["职员"].ToString());
                                    }
                                    if (!string.IsNullOrEmpty(excelRow["项目"].ToString()))
                                    {
                                        assistantType.Add("3");
                                        assistantCode.Add(excelRow["项目"].ToString());
                                    }
                                    if (!string.IsNullOrEmpty(excelRow["部门"].ToString()))
                                    {
                                        assistantType.Add("6");
                                        assistantCode.Add(excelRow["部门"].ToString());
                                    }
                                    if (!string.IsNullOrEmpty(excelRow["存货"].ToString()))
                                    {
                                        assistantType.Add("4");
                                        assistantCode.Add(excelRow["存货"].ToString());
                                    }
                                    // The custom category name is looked up by value in fz_type to
                                    // get its id; with no match the key is null and string.Join
                                    // writes it as an empty entry, e.g. "1,".
                                    if (!string.IsNullOrEmpty(excelRow["自定义辅助核算类别"].ToString()))
                                    {
                                        //自定义辅助核算类别需要辅助类别定义里的类别id做辅助类别，而不是自定义辅助核算类别下的id
                                        assistantType.Add(fz_type.FirstOrDefault(x => x.Value == excelRow["自定义辅助核算类别"].ToString()).Key);
                                        assistantCode.Add(excelRow["自定义辅助核算编码"].ToString());
                                    }
                                    // The two lists are joined in the same order so that the n-th
                                    // type matches the n-th code.
                                    excelRow.Add("assistantType", string.Join(",", assistantType));
                                    excelRow.Add("assistantCode", string.Join(",", assistantCode));

                                    excelRow.Add("makerName", operatorName);
                                    // Blank quantity and unit price become "0", so numeric columns
                                    // never hold an empty string.
                                    if (string.IsNullOrEmpty(excelRow["数量"].ToString()))
                                    {
                                        excelRow["数量"] = "0";
                                    }
                                    if (string.IsNullOrEmpty(excelRow["单价"].ToString()))
                                    {
                                        excelRow["单价"] = "0";
                                    }
                                    jar.Add(excelRow);
                                }
                            }
                        }
                        // A failed export or workbook read stops the whole method, and rows
                        // already collected for earlier years are not saved.
                        if (!result)
                            return false;
                    }
                }
                // All windows' rows are written in one call, so the GetDocs table is only filled
                // when every year succeeds.
                result = jdb.JArrayToDBTable("GetDocs", jar, ref errMsg);
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                result = false;
            }
            return result;
        }
    }
}
