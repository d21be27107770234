/*
 * Exports one user's accounting data from an online bookkeeping service into database tables. It
 * logs in, follows the service's redirect and single-sign-on chain to reach a chosen account set,
 * then pulls settings, assistant-accounting classes and items, the chart of accounts, balances and
 * vouchers. Each JDJDY_Http call returns a success flag and, on success, hands the response body
 * back through its errMsg out parameter, which the caller parses as JSON, page text or base64
 * spreadsheet data. Most Get methods collect rows in a JArray and store them through jdb under a
 * table named after the method, leaving their typed out lists empty. Calls must run in order:
 * Login first, GetCompanyAccountList before GetAccountSet, and GetAssistantType before
 * GetAssistant and GetDocs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using ExportAccountBase;
using System.Data;
using DataDll.DataPack;
using HtmlAgilityPack;
using Newtonsoft.Json;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Newtonsoft.Json.Bson;
using NPOI.HSSF.UserModel;
using System.Security.Cryptography;
using ComonBase;

namespace ExportAccountSaaS.AccountJDJDY
{
    /// <summary>
    /// The instance keeps lists fetched by earlier calls (companyJar, assType, curJar) for later
    /// calls to reuse, so a whole export must run on one instance; accountCompanyJar is static and
    /// shared by all instances.
    /// </summary>
    public class JDJDY_Class : AccountInterface
    {
        /// <summary>
        /// 数据库交互类
        /// </summary>
        SaasSaveDB jdb = new SaasSaveDB("JDJDY_Class");
        /// <summary>
        /// 企业列表
        /// </summary>
        private JArray companyJar = new JArray();
        /// <summary>
        /// 账套列表
        /// </summary>
        private static JArray accountCompanyJar;
        /// <summary>
        /// 辅助类
        /// </summary>
        private JArray assType = new JArray();
        /// <summary>
        /// 科目类型
        /// </summary>
        private Dictionary<String, String> TitleTypedic = new Dictionary<string, string>(){
                { "1","资产"},{ "2","负债"},{ "7","共同"},{ "3","权益"},{ "4","成本"},{ "5","损益"}
        };
        /// <summary>
        /// 币别
        /// </summary>
        private JArray curJar = new JArray();

        /// <summary>
        /// 是否需要验证码
        /// </summary>
        public bool IsNeedCaptcha
        {
            // Login never needs a captcha, so callers can skip GetCaptcha.
            get { return false; }
        }

        /// <summary>
        /// 获取验证码
        /// </summary>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        public bool GetCaptcha(out string errMsg, out string captcha)
        {
            // There is nothing to fetch: both outputs stay empty and success is reported so
            // generic callers can carry on.
            errMsg = "";
            captcha = "";
            return true;
        }

        /// <summary>
        /// 用户登录,后续接口都需要依赖当前登录信息操作的，所以在登陆成功后加入一些通用请求
        /// </summary>
        /// <param name="errMsg"></param>
        /// <param name="userName">账号</param>
        /// <param name="password">密码</param>
        /// <param name="captcha">验证码</param>
        /// <returns></returns>
        public bool Login(out string errMsg, string userName, string password, string captcha = "")
        {
            bool result = false;
            errMsg = "";
            try
            {
                // Each step relies on session state set by the step before it, so the order
                // matters; the first failing step returns false with its own message left in
                // errMsg.
                if (!JDJDY_Http.accountLogin(userName, password, captcha, out errMsg))
                {
                    return false;
                }
                if (!JDJDY_Http.corp_current(out errMsg))
                {
                    return false;
                }
                if (!JDJDY_Http.service5_login(out errMsg))
                {
                    return false;
                }
                // The previous step's response body, still held in errMsg, is passed in as input
                // before errMsg is overwritten with this step's result.
                if (!JDJDY_Http.service5_syncSession(errMsg, out errMsg))
                {
                    return false;
                }
                result = true;
            }
            catch (Exception ex)
            {
                // Any exception becomes a false result with its message in errMsg.
                errMsg = ex.Message;
                result = false;
            }
            return result;
        }

        /// <summary>
        /// 获取企业
        /// </summary>
        /// <param name="errMsg"></param>
        /// <param name="company"></param>
        /// <returns></returns>
        public bool GetCompanyList(out string errMsg, out Dictionary<string, string> company)
        {
            bool result = false;
            errMsg = "";
            company = new Dictionary<string, string>();
            try
            {
                // On success errMsg carries the JSON response body, not an error text.
                result = JDJDY_Http.servicelist_getown(out errMsg);
                if (result)
                {
                    JObject json = JObject.Parse(errMsg);
                    foreach (var item in json["itemList"])
                    {
                        // Only entries whose endDate lies after the current local time are kept;
                        // an endDate that does not parse throws and ends in the catch.
                        if (DateTime.Parse(item["endDate"].ToString()) > DateTime.Now)
                        {
                            // companyJar is an instance field that is not cleared here, so rows
                            // from an earlier call on the same instance remain in it.
                            companyJar.Add(item);
                        }
                    }
                    // Rows go to the GetCompanyList table; the out dictionary is returned empty.
                    result = jdb.JArrayToDBTable("GetCompanyList", companyJar, ref errMsg, null);
                }
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                result = false;
            }
            return result;
        }

        /// <summary>
        /// 获取账套
        /// </summary>
        /// <param name="errMsg"></param>
        /// <param name="account"></param>
        /// <param name="companyId">企业实体Id</param>
        /// <returns></returns>
        public bool GetCompanyAccountList(out string errMsg, out Dictionary<string, string> account, string companyId)
        {
            bool result = false;
            errMsg = "";
            account = new Dictionary<string, string>();
            try
            {
                // Entering the chosen company returns JSON whose url field starts a redirect
                // chain.
                result = JDJDY_Http.service_enter(companyId, out errMsg);
                if (!result) return false;

                JObject json = JObject.Parse(errMsg);

                // 302请求的循环处理
                result = JDJDY_Http.Get302(json["url"].ToString(), out errMsg);
                if (!result) return false;

                result = JDJDY_Http.Get302(errMsg, out errMsg);
                if (!result) return false;

                result = JDJDY_Http.Get302(errMsg, out errMsg);
                if (!result) return false;

                result = JDJDY_Http.Get302("https://vip1-hz.jdy.com" + errMsg, out errMsg);
                if (!result) return false;

                // Only when the last hop lands on a page announcing single sign-on are the two XML
                // form steps replayed; otherwise they are skipped.
                if (errMsg.Contains("Go to SSO...."))
                {
                    // SSO 响应的 xml 处理
                    result = JDJDY_Http.xmlDocument(errMsg, out errMsg);
                    if (!result) return false;

                    // The output of the first XML step is the input of the second.
                    result = JDJDY_Http.xmlDocument(errMsg, out errMsg);
                    if (!result) return false;
                }

                // 金蝶发行的通行证
                result = JDJDY_Http.auth_exchangeToken(out errMsg);
                if (!result) return false;

                json = JObject.Parse(errMsg);
                // The access token is used to list the account sets of the entered company.
                result = JDJDY_Http.bu_do(json["access_token"].ToString(), out errMsg);
                if (!result) return false;

                json = JObject.Parse(errMsg);
                // Kept in the static field so GetAccountSet can later find an entry by acctId;
                // each call replaces the previous list.
                accountCompanyJar = JArray.Parse(json["items"].ToString());

                result = jdb.JArrayToDBTable("GetCompanyAccountList", accountCompanyJar, ref errMsg, null);
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                result = false;
            }
            return result;
        }

        /// <summary>
        /// 获取账套设置
        /// </summary>
        /// <param name="errMsg"></param>
        /// <param name="accountSet"></param>
        /// <param name="companyId">企业实体Id</param>
        /// <param name="accountId"></param>
        /// <returns></returns>
        public bool GetAccountSet(out string errMsg, out List<AccountSet> accountSet, string companyId, string accountId)
        {
            accountSet = new List<AccountSet>();
            errMsg = "";
            bool result = false;
            try
            {
                // Requires GetCompanyAccountList to have filled accountCompanyJar; the matched
                // entry supplies url, buId and dbid for the steps below.
                JToken acct = accountCompanyJar.FirstOrDefault(x => x["acctId"].ToString() == accountId);
                result = JDJDY_Http.right_do(accountId, out errMsg);
                if (!result) return false;

                // 组装切入请求
                string url = acct["url"].ToString();

                // The query is split on '&' and only the companyName value is URL-escaped;
                // splitting that part on the first '=' keeps any later '=' inside the value, e.g.
                // companyName=A B becomes companyName=A%20B.
                string[] url1 = url.Split('&');
                for (int i = 0; i < url1.Length; i++)
                {
                    if (url1[i].Contains("companyName"))
                    {
                        url1[i] = url1[i].Split('=', 2)[0] + "=" + Uri.EscapeDataString(url1[i].Split('=', 2)[1]);
                    }
                }
                url = string.Join("&", url1);
                // buId is appended after the rebuilt query before following the redirect.
                url = url + "&buId=" + acct["buId"].ToString();
                result = JDJDY_Http.Get302("https://vip1-hz.jdy.com" + url, out errMsg);
                if (!result) return false;

                // The page returned for the account's dbid is script text whose lines carry the
                // settings read below.
                result = JDJDY_Http.default_jsp(acct["dbid"].ToString(), out errMsg);

                if (!result) return false;

                // Each setting sits on a line tagged with a marker comment; the value is the text
                // between the first and last double quote on that line, e.g. x = "CHS.QY"; //会计制度
                // yields CHS.QY.
                string[] arr = errMsg.Split("\n");
                var kjkm = arr.FirstOrDefault(x => x.Contains("//会计制度")).ToString();
                kjkm = kjkm.Substring(kjkm.IndexOf("\"") + 1, kjkm.LastIndexOf("\"") - kjkm.IndexOf("\"") - 1);
                var kssj = arr.FirstOrDefault(x => x.Contains("//启用期间")).ToString();
                kssj = kssj.Substring(kssj.IndexOf("\"") + 1, kssj.LastIndexOf("\"") - kssj.IndexOf("\"") - 1);
                var dqsj = arr.FirstOrDefault(x => x.Contains("//最大期间值")).ToString();
                dqsj = dqsj.Substring(dqsj.IndexOf("\"") + 1, dqsj.LastIndexOf("\"") - dqsj.IndexOf("\"") - 1);

                // kjkm is the accounting-system code turned into its display name, kssj the start
                // period and dqsj the highest period, both as read from the page.
                JObject jo = new JObject();
                jo.Add("kjkm", GetSystemAccount(kjkm));
                jo.Add("kssj", kssj);
                jo.Add("dqsj", dqsj);

                // Wrapped as a one-row array because the table writer takes an array.
                JArray jarr = new JArray(jo);

                result = jdb.JArrayToDBTable("GetAccountSet", jarr, ref errMsg, null);

            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                result = false;
            }
            return result;
        }
        /// <summary>
        /// 科目类型获取
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static String GetSystemAccount(String value)
        {
            // Known accounting-system codes are turned into display names; any other code falls
            // through the default and is returned unchanged.
            switch (value)
            {
                case "CHS.XQY_2011":
                    value = "小企业会计准则（2013年颁）"; break;
                case "CHS.NewAcct":
                    value = "新会计准则（2006年颁）"; break;
                case "CHS.XQY":
                    value = "小企业会计制度（2004年颁）"; break;
                case "CHS.QY":
                    value = "企业会计制度（2000年颁）"; break;
                case "CHS.NGO":
                    value = "民间非营利组织会计制度"; break;
                case "CHS.NewAcct_2018":
                    value = "新会计准则（2019年未执行新收入、新金融准则）"; break;
                case "CHS.NewAcct_2019":
                    value = "新会计准则（2019年执行新金融、新收入和新租赁准则）"; break;
                case "CHS.VCEO":
                    value = "村集体经济组织会计制度"; break;
                case "CHS.VCEO_2024":
                    value = "农村集体经济组织会计制度（2024年执行）"; break;
                case "CHS.FCO":
                    value = "农民专业合作社财务会计制度"; break;
                case "CHS.FCO_2023":
                    value = "农民专业合作社会计制度（2023年执行）"; break;
                case "CHS.TU_BASIC":
                    value = "工会会计制度（基层工会）"; break;
                default:
                    break;
            }
            return value;
        }

        /// <summary>
        /// 获取辅助核算类别
        /// </summary>
        /// <param name="errMsg"></param>
        /// <param name="assistantType"></param>
        /// <param name="company"></param>
        /// <param name="account"></param>
        /// <returns></returns>
        public bool GetAssistantType(out string errMsg, out List<AssistantType> assistantType, string company, string account)
        {
            bool result = false;
            errMsg = "";
            assistantType = new List<AssistantType>();
            try
            {
                // 系统预置辅助核算类别
                Dictionary<string, string> typeDic = new Dictionary<string, string>()
                {
                    {"1","客户"},{"5","供应商"},{"2","职员"},{"3","项目"},{"6","部门"},{"4","存货"}
                };
                // The six built-in classes come first, as id/name objects; these ids are the ones
                // GetTitle, GetTitleBalance and GetDocs write for the matching flags and columns.
                JArray jsonArr = new JArray();
                foreach (var item in typeDic)
                {
                    JObject jo = new JObject();
                    jo.Add("id", item.Key);
                    jo.Add("name", item.Value);
                    jsonArr.Add(jo);
                }

                // 获取自定义辅助核算类别
                result = JDJDY_Http.bs_itemClass(out errMsg);
                
                // The raw response is logged whether or not the request succeeded.
                SaasSaveDB.WriteLine("GetAssistantType=>" + errMsg);

                // If the custom-class request fails, false is returned and assType keeps whatever
                // it held before.
                if (result)
                {
                    JObject json = JObject.Parse(errMsg);
                    JArray customTypes = JArray.Parse(json["items"].ToString());
                    // The result holds the built-ins followed by the custom classes; GetAssistant
                    // pages items by each id and GetDocs maps class names back to these ids.
                    jsonArr = new JArray(jsonArr.Union(customTypes));
                    // Cached on the instance for GetAssistant and GetDocs.
                    assType = jsonArr;
                    result = jdb.JArrayToDBTable("GetAssistantType", jsonArr, ref errMsg, null);
                }
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                result = false;
            }
            return result;
        }

        /// <summary>
        /// 获取会计科目
        /// </summary>
        /// <param name="errMsg"></param>
        /// <param name="title"></param>
        /// <param name="company"></param>
        /// <param name="account"></param>
        /// <returns></returns>
        public bool GetTitle(out string errMsg, out List<Title> title, string company, string account)
        {
            bool result = false;
            errMsg = "";
            title = new List<Title>();
            try
            {
                JArray jsonArr = new JArray();
                // The chart of accounts is fetched one TitleTypedic category key at a time, up to
                // 3000 rows per request.
                foreach (var item in TitleTypedic)
                {
                    int page = 1;
                    int pageSize = 3000;
                    bool mark = false;
                    int current = 0;
                    do
                    {
                        // On success errMsg holds JSON with items and totalsize.
                        result = JDJDY_Http.gl_account(item.Key, page, pageSize, out errMsg);
                        if (result)
                        {
                            JObject json = JObject.Parse(errMsg);
                            JArray pageItems = JArray.Parse(json["items"].ToString());
                            foreach (JToken jt in pageItems)
                            {
                                // cur arrives as an array of currency codes and is flattened to a
                                // comma-separated string, e.g. ["RMB","USD"] becomes RMB,USD.
                                JObject titleItem = JObject.FromObject(jt);
                                JArray curArr = JArray.Parse(titleItem["cur"].ToString());
                                titleItem["cur"] = (string.Join(",", curArr.Select(x => x).ToList()));
                                // An account is marked as a leaf (isLast Y) when no row on the
                                // same page has its id as parentId; only the current page is
                                // searched, so a child on a later page is not seen.
                                if (pageItems.Count(x => x["parentId"].ToString() == titleItem["id"].ToString()) == 0)
                                {
                                    titleItem["isLast"] = "Y";
                                }
                                else titleItem["isLast"] = "N";

                                // parentId 0 marks a top-level account; otherwise the parent's id
                                // is replaced by the parent's number, looked up on the same page.
                                if (titleItem["parentId"].ToString() != "0")
                                {
                                    titleItem["parentId"] = pageItems.FirstOrDefault(x => x["id"].ToString() == titleItem["parentId"].ToString())["number"];
                                }
                                // 辅助类型
                                List<string> AssistantType = new List<string>();
                                // Flags are compared to TRUE after upper-casing because a JSON
                                // boolean prints as True; they map to the built-in ids custom 1,
                                // supplier 5, emp 2, project 3, dept 6, inventory 4, and a
                                // non-zero custom class id is added as it stands.
                                if (titleItem["custom"].ToString().ToUpper() == "TRUE")
                                {
                                    AssistantType.Add("1");
                                }
                                if (titleItem["supplier"].ToString().ToUpper() == "TRUE")
                                {
                                    AssistantType.Add("5");
                                }
                                if (titleItem["emp"].ToString().ToUpper() == "TRUE")
                                {
                                    AssistantType.Add("2");
                                }
                                if (titleItem["project"].ToString().ToUpper() == "TRUE")
                                {
                                    AssistantType.Add("3");
                                }
                                if (titleItem["dept"].ToString().ToUpper() == "TRUE")
                                {
                                    AssistantType.Add("6");
                                }
                                if (titleItem["inventory"].ToString().ToUpper() == "TRUE")
                                {
                                    AssistantType.Add("4");
                                }
                                if (titleItem["itemClassId"].ToString() != "0")
                                {
                                    AssistantType.Add(titleItem["itemClassId"].ToString());
                                }
                                if (titleItem["itemClassId1"].ToString() != "0")
                                {
                                    AssistantType.Add(titleItem["itemClassId1"].ToString());
                                }
                                // The ids are joined in flag order, e.g. custom and dept set plus
                                // itemClassId 3001 give 1,6,3001.
                                titleItem.Add("assistantType", string.Join(",", AssistantType));
                                jsonArr.Add(titleItem);
                            }
                            // Paging ends once the running count reaches totalsize: with totalsize
                            // 4500, page 1 brings 3000 (less than 4500, continue) and page 2
                            // brings 1500 (4500 reached, stop).
                            current += pageItems.Count;
                            mark = current < Convert.ToInt32(json["totalsize"]);
                        }
                        // A failed page fails the whole call, so no partial set is stored.
                        if (!result) return false;
                        page += 1;
                    } while (mark);
                }
                // Rows from all categories are written in one table only after every page has
                // succeeded.
                if (result)
                {
                    result = jdb.JArrayToDBTable("GetTitle", jsonArr, ref errMsg, null);
                }
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                result = false;
            }
            return result;
        }

        /// <summary>
        /// 获取辅助核算项目
        /// </summary>
        /// <param name="errMsg"></param>
        /// <param name="assistant"></param>
        /// <param name="company"></param>
        /// <param name="account"></param>
        /// <returns></returns>
        public bool GetAssistant(out string errMsg, out List<Assistant> assistant, string company, string account)
        {
            bool result = false;
            errMsg = "";
            assistant = new List<Assistant>();
            try
            {
                JArray jsonArr = new JArray();
                // Walks the classes cached by GetAssistantType; if that has not run on this
                // instance, assType is empty and an empty table is written.
                foreach (JToken item in assType)
                {
                    int page = 1;
                    int pageSize = 10000;
                    bool mark = false;
                    do
                    {
                        // Fetches the items of one class, up to 10000 per page.
                        result = JDJDY_Http.bs_item(item["id"].ToString(), page, pageSize, out errMsg);
                        if (result)
                        {
                            JObject json = JObject.Parse(errMsg);
                            JArray pageItems = JArray.Parse(json["items"].ToString());
                            foreach (JToken jt in pageItems)
                            {
                                JObject assistantItem = JObject.FromObject(jt);
                                // Each item is tagged with its class id so the flat table keeps
                                // the grouping.
                                assistantItem.Add("assistantType", item["id"].ToString());

                                // spec and unit are added as empty strings when absent so every
                                // row carries the same columns.
                                if (assistantItem["spec"] == null) assistantItem.Add("spec", "");
                                if (assistantItem["unit"] == null) assistantItem.Add("unit", "");
                                jsonArr.Add(assistantItem);
                            }
                            // total is compared with the page number, so it works as a page count:
                            // page 1 of total 3 continues, page 3 of 3 stops.
                            mark = Convert.ToInt32(json["page"]) < Convert.ToInt32(json["total"]);
                        }
                        // A failed page aborts the whole call and nothing is stored.
                        if (!result) return false;
                        page += 1;
                    } while (mark);
                }

                result = jdb.JArrayToDBTable("GetAssistant", jsonArr, ref errMsg, null);
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                result = false;
            }
            return result;
        }


        /// <summary>
        /// 获取科目余额(辅助核算)
        /// </summary>
        /// <param name="errMsg"></param>
        /// <param name="titleBalance"></param>
        /// <param name="company"></param>
        /// <param name="account"></param>
        /// <returns></returns>
        public bool GetTitleBalance(out string errMsg, out List<TitleBalance> titleBalance, string company, string account)
        {
            bool result = false;
            errMsg = "";
            titleBalance = new List<TitleBalance>();
            try
            {
                // The currency list is fetched first and kept in curJar; balances are then queried
                // once per category and currency, e.g. 6 categories and 2 currencies make 12
                // requests.
                result = JDJDY_Http.bs_currency(out errMsg);
                if (!result) return false;
                JObject json = JObject.Parse(errMsg);
                curJar = JArray.Parse(json["items"].ToString());
                JArray jarr = new JArray();
                foreach (var item in TitleTypedic)
                {
                    foreach (var currency in curJar)
                    {
                        // Any failed query returns false at once, so a partial run stores nothing.
                        result = JDJDY_Http.balance_query(item.Key, currency["number"].ToString(), out errMsg);
                        if (result)
                        {
                            JObject balanceJson = JObject.Parse(errMsg);
                            JArray balanceRows = JArray.Parse(balanceJson["items"].ToString());
                            foreach (var row in balanceRows)
                            {
                                JObject balanceItem = JObject.FromObject(row);
                                balanceItem.Add("fcurCode", currency["number"].ToString());     // 插入币别
                                // The type and code lists are filled together, so position n of
                                // assistantType belongs to position n of assistantCode; the type
                                // ids follow the same mapping as GetTitle.
                                List<string> AssistantCode = new List<string>();
                                List<string> AssistantType = new List<string>();
                                if (balanceItem["customNumber"] != null && !string.IsNullOrEmpty(balanceItem["customNumber"].ToString()))
                                {
                                    AssistantType.Add("1");
                                    AssistantCode.Add(balanceItem["customNumber"].ToString());
                                }
                                if (balanceItem["supplierNumber"] != null && !string.IsNullOrEmpty(balanceItem["supplierNumber"].ToString()))
                                {
                                    AssistantType.Add("5");
                                    AssistantCode.Add(balanceItem["supplierNumber"].ToString());
                                }
                                if (balanceItem["empNumber"] != null && !string.IsNullOrEmpty(balanceItem["empNumber"].ToString()))
                                {
                                    AssistantType.Add("2");
                                    AssistantCode.Add(balanceItem["empNumber"].ToString());
                                }
                                if (balanceItem["projectNumber"] != null && !string.IsNullOrEmpty(balanceItem["projectNumber"].ToString()))
                                {
                                    AssistantType.Add("3");
                                    AssistantCode.Add(balanceItem["projectNumber"].ToString());
                                }
                                if (balanceItem["deptNumber"] != null && !string.IsNullOrEmpty(balanceItem["deptNumber"].ToString()))
                                {
                                    AssistantType.Add("6");
                                    AssistantCode.Add(balanceItem["deptNumber"].ToString());
                                }
                                if (balanceItem["inventoryNumber"] != null && !string.IsNullOrEmpty(balanceItem["inventoryNumber"].ToString()))
                                {
                                    AssistantType.Add("4");
                                    AssistantCode.Add(balanceItem["inventoryNumber"].ToString());
                                }

                                // For custom classes the type id is taken from the itemClassId or
                                // itemClassId1 field that sits beside the item number.
                                if (balanceItem["itemNumber"] != null && !string.IsNullOrEmpty(balanceItem["itemNumber"].ToString()))
                                {
                                    AssistantType.Add(balanceItem["itemClassId"].ToString());
                                    AssistantCode.Add(balanceItem["itemNumber"].ToString());
                                }
                                if (balanceItem["itemNumber1"] != null && !string.IsNullOrEmpty(balanceItem["itemNumber1"].ToString()))
                                {
                                    AssistantType.Add(balanceItem["itemClassId1"].ToString());
                                    AssistantCode.Add(balanceItem["itemNumber1"].ToString());
                                }

                                balanceItem.Add("assistantType", string.Join(",", AssistantType));
                                balanceItem.Add("assistantCode", string.Join(",", AssistantCode));
                                string isAssistant = "N";
                                // A number containing an underscore marks an assistant-level row;
                                // only the part before the first underscore is kept, e.g.
                                // 1122_0001 becomes 1122 with isAssistant Y.
                                if (balanceItem["number"].ToString().Contains("_"))
                                {
                                    isAssistant = "Y";
                                }
                                balanceItem.Add("isAssistant", isAssistant);
                                balanceItem["number"] = balanceItem["number"].ToString().Split('_')[0];
                                jarr.Add(balanceItem);
                            }
                        }
                        else
                            return false;

                    }

                }
                // If curJar is empty no query runs, result keeps the currency call's true and an
                // empty table is stored.
                if (result)
                {
                    result = jdb.JArrayToDBTable("GetTitleBalance", jarr, ref errMsg, null);
                }
            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
                result = false;
            }
            return result;
        }

        /// <summary>
        /// 获取辅助核算项目余额
        /// </summary>
        /// <param name="errMsg"></param>
        /// <param name="assistantBalance"></param>
        /// <param name="company"></param>
        /// <param name="account"></param>
        /// <returns></returns>
        public bool GetAssistantBalance(out string errMsg, out List<AssistantBalance> assistantBalance, string company, string account)
        {
            errMsg = "";
            assistantBalance = new List<AssistantBalance>();
            try
            {


            }
            catch (Exception ex)
            {
                errMsg = ex.Message;
            }
            return true;
        }

        /// <summary>
        /// 获取凭证
        /// </summary>
        /// <param name="errMsg"></param>
        /// <param name="docs"></param>
        /// <param name="company"></param>
        /// <param name="account"></param>
        /// <returns></returns>
        public bool GetDocs(out string errMsg, out List<Docs> docs, string company, string account)
        {
            bool result = false;
            errMsg = "";
            docs = new List<Docs>();
            try
            {
                // Returns the periods that hold vouchers; the earliest and latest of them bound
                // the range queried below.
                result = JDJDY_Http.gl_voucher_findUsedVchNO(out errMsg);
                if (!result) return false;

                JObject json = JObject.Parse(errMsg);
                JArray jarr = JArray.Parse(json["items"].ToString());

                // Periods are compared as strings, which follows time order only while they share
                // one fixed-width format.
                string npd = jarr.Max(x => x["yearPeriod"].ToString());
                string cpd = jarr.Min(x => x["yearPeriod"].ToString());

                // Only the first page of 50 rows is requested; it serves to detect an empty range
                // and to read the maker name.
                result = JDJDY_Http.gl_voucher_GET(cpd, npd, 1, 50, out errMsg);
                if (!result)
                {
                    // This message means the range has no vouchers: an empty table is written and
                    // the call still reports success.
                    if (errMsg.Contains("暂无查询结果"))
                    {
                        // 无凭证
                        JArray emptyJar = new JArray();
                        result = jdb.JArrayToDBTable("GetDocs", emptyJar, ref errMsg, null);
                        return true;
                    }
                    return false;
                }

                JObject listJson = JObject.Parse(errMsg);
                JArray listRows = JArray.Parse(listJson["rows"].ToString());
                // Cell 13 of the first row is taken as the maker, and that single name is stamped
                // on every exported row below.
                JArray firstRowCells = JArray.Parse(listRows[0]["cell"].ToString());
                string makename = firstRowCells[13].ToString(); // 获取制单人

                // The full voucher set comes from an export request that returns a base64 xls
                // workbook, which ExcelOpt reads into a DataTable.
                result = JDJDY_Http.gl_voucher_exportImpotMod(cpd, npd, out errMsg);
                if (!result) return false;

                DataTable table;
                result = ExcelOpt.ExcelReadBase64("xls", errMsg, out table, 0, 0);
                if (result)
                {
                    JArray docsJar = new JArray();
                    // Serializing the DataTable gives an array of objects keyed by the sheet's
                    // column headers, so the column names used below must match the export; a
                    // missing column makes ToString throw and ends in the catch.
                    string jstr = Newtonsoft.Json.JsonConvert.SerializeObject(table);
                    JArray excelRows = JArray.Parse(jstr);
                    foreach (var js in excelRows)
                    {
                        JObject j = JObject.FromObject(js);
                        List<string> AssistantType = new List<string>();
                        List<string> AssistantCode = new List<string>();
                        // Built-in classes are read from their own columns and given the same ids
                        // as elsewhere, with type and code lists kept aligned by position.
                        if (!string.IsNullOrEmpty(j["客户"].ToString()))
                        {
                            AssistantType.Add("1");
                            AssistantCode.Add(j["客户"].ToString());
                        }
                        if (!string.IsNullOrEmpty(j["供应商"].ToString()))
                        {
                            AssistantType.Add("5");
                            AssistantCode.Add(j["供应商"].ToString());
                        }
                        if (!string.IsNullOrEmpty(j["职员"].ToString()))
                        {
                            AssistantType.Add("2");
                            AssistantCode.Add(j["职员"].ToString());
                        }
                        if (!string.IsNullOrEmpty(j["项目"].ToString()))
                        {
                            AssistantType.Add("3");
                            AssistantCode.Add(j["项目"].ToString());
                        }
                        if (!string.IsNullOrEmpty(j["部门"].ToString()))
                        {
                            AssistantType.Add("6");
                            AssistantCode.Add(j["部门"].ToString());
                        }
                        if (!string.IsNullOrEmpty(j["存货"].ToString()))
                        {
                            AssistantType.Add("4");
                            AssistantCode.Add(j["存货"].ToString());
                        }
                        // 自定义辅助核算,对应辅助核算类别
                        if (!string.IsNullOrEmpty(j["自定义辅助核算类别"].ToString()))
                        {
                            // Custom classes appear by name, so the id is found by matching the
                            // name in assType; this needs GetAssistantType to have run on this
                            // instance.
                            AssistantType.Add(assType.FirstOrDefault(x => x["name"].ToString() == j["自定义辅助核算类别"].ToString())["id"].ToString());
                            AssistantCode.Add(j["自定义辅助核算编码"].ToString());
                        }
                        if (!string.IsNullOrEmpty(j["自定义辅助核算类别1"].ToString()))
                        {
                            AssistantType.Add(assType.FirstOrDefault(x => x["name"].ToString() == j["自定义辅助核算类别1"].ToString())["id"].ToString());
                            AssistantCode.Add(j["自定义辅助核算编码1"].ToString());
                        }
                        j.Add("assistantType", string.Join(",", AssistantType));
                        j.Add("assistantCode", string.Join(",", AssistantCode));
                        j.Add("makerName", makename);
                        // Blank quantity and price become 0, and thousands separators are stripped
                        // from the numeric columns so they parse as numbers, e.g. 1,234.50 becomes
                        // 1234.50.
                        if (string.IsNullOrEmpty(j["数量"].ToString())) j["数量"] = "0";
                        if (string.IsNullOrEmpty(j["单价"].ToString())) j["单价"] = "0";
                        j["借方金额"] = j["借方金额"].ToString().Replace(",", "");
                        j["贷方金额"] = j["贷方金额"].ToString().Replace(",", "");
                        j["数量"] = j["数量"].ToString().Replace(",", "");
                        j["单价"] = j["单价"].ToString().Replace(",", "");
                        j["原币金额"] = j["原币金额"].ToString().Replace(",", "");
                        j["汇率"] = j["汇率"].ToString().Replace(",", "");
                        docsJar.Add(j);
                    }
                    // All voucher lines from the workbook are written in one table after every row
                    // has been converted.
                    result = jdb.JArrayToDBTable("GetDocs", docsJar, ref errMsg, null);
                }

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
