/*
 * Carries every request of the YQDZ plug-in over HttpWebRequest. Send joins BaseUrl and a path,
 * asks for JSON or PNG, attaches the shared cookies and merges back any cookies the reply sets.
 * Call reads the JSON envelope of the reply. authImageServlet opens the session that
 * checkVerCode2, doLogin2 and then the account-set calls run in. The data calls loop over
 * categories, balance types or periods, stop at the first failed call, and pass each reply's data
 * array to ConvertYQDZ, which fills one shared list.
 */
using ComonBase;
using ExportAccountBase;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;

namespace ExportAccountYQDZ
{
    /// <summary>
    /// 科目类别：code 为服务的类别编码，name 为显示名称
    /// </summary>
    public class TitleType
    {
        public string code;
        public string name;
    }

    /// <summary>
    /// HTTP layer of the plug-in. Every JSON reply is {success, message, data}: a call returns
    /// success, with message in errMsg. The cookies that the service sets (its session) are kept
    /// and sent with every later call; a new captcha starts a new session.
    /// </summary>
    public static class ExportAccountYQDZHttp
    {
        /// <summary>
        /// Address of the service (a setting), without a trailing slash.
        /// </summary>
        public static string BaseUrl { get; set; } = "http://127.0.0.1:5080/yqdz";

        /// <summary>
        /// 科目类别：资产、负债、共同、权益、成本、损益. The titles are asked for one category at a time.
        /// </summary>
        public static List<TitleType> TitleTypeList = new List<TitleType>
        {
            new TitleType { code = "1", name = "资产" },
            new TitleType { code = "2", name = "负债" },
            new TitleType { code = "3", name = "共同" },
            new TitleType { code = "4", name = "权益" },
            new TitleType { code = "5", name = "成本" },
            new TitleType { code = "6", name = "损益" },
        };

        /// <summary>
        /// 余额类型，与 ConvertYQDZ.ConvertToTitleBalance 所读的一致
        /// </summary>
        static readonly string[] BalanceTypes = { "all", "quantity", "quantityWithFcur", "fcur" };

        /// <summary>
        /// Process-wide session state. It is replaced by authImageServlet and grown by Send after
        /// every reply.
        /// </summary>
        internal static CookieCollection cookies = new CookieCollection();

        /// <summary>
        /// HTTP error statuses come back as responses, not exceptions, because GetResponseSwitch
        /// returns them; only failures without any response throw.
        /// </summary>
        static HttpWebResponse Send(string method, string path, string body)
        {
            string url = BaseUrl + path;
            Dictionary<string, string> headers = new Dictionary<string, string> { { "Accept", "application/json, image/png" } };
            HttpWebResponse res;
            // GET ignores body. GET and POST go through HttpHelper with redirects followed
            // automatically.
            if (method == "GET") res = HttpHelper.Get(url, headers, cookies);
            else if (method == "POST") res = HttpHelper.Post(url, body, headers, cookies);
            else
            {
                // Other methods, such as PUT in session_accountSet2_Put, get the same headers and
                // cookies by hand. A null body is written as an empty form with Content-Length 0.
                HttpWebRequest request = url.init();
                request.Method = method;
                request.set_header(headers).setCookies(cookies);
                request.WriteRequestStreamString(body, "UTF-8", false);
                res = request.GetResponseSwitch();
            }
            // Response cookies are filled because init gives each request its own CookieContainer.
            // Adding them here means the next call sends them.
            cookies.Add(res.Cookies);
            return res;
        }

        /// <summary>
        /// The result is the success flag. errMsg and data are filled whatever that flag is.
        /// </summary>
        static bool Call(string method, string path, string body, out string errMsg, out JToken data)
        {
            using (HttpWebResponse res = Send(method, path, body))
            {
                // A body that is not a JSON object, such as an HTML error page, makes
                // JObject.Parse throw.
                JObject reply = JObject.Parse(res.GetResponseString());
                errMsg = ConvertData.ConvertToString(reply, "message");
                data = reply["data"];
                // A JSON true prints as "True" and is lowered to "true". A missing or null success
                // gives "", which counts as false.
                return ConvertData.ConvertToStringBool(reply["success"]) == "true";
            }
        }

        /// <summary>
        /// A null value becomes an empty parameter. For example, "a b&amp;c" becomes "a%20b%26c".
        /// </summary>
        static string Esc(string value)
        {
            return Uri.EscapeDataString(value ?? "");
        }

        /// <summary>
        /// 验证码图片（base64 的 PNG），开始新的会话
        /// </summary>
        public static bool authImageServlet(out string captcha)
        {
            // The collection is emptied before the image is fetched, so the cookie the image
            // request sets is the one sent with the following checkVerCode2 and doLogin2.
            cookies = new CookieCollection();
            using (HttpWebResponse res = Send("GET", "/authImage", null))
            {
                // The body is read and encoded whatever the status is, but only 200 OK counts as
                // success.
                captcha = Convert.ToBase64String(res.GetResponseBytes());
                return res.StatusCode == HttpStatusCode.OK;
            }
        }

        public static bool checkVerCode2(string verCode, out string errMsg)
        {
            JToken data;
            return Call("POST", "/checkVerCode", "verCode=" + Esc(verCode), out errMsg, out data);
        }

        public static bool doLogin2(string userName, string password, out string errMsg)
        {
            JToken data;
            return Call("POST", "/doLogin", "username=" + Esc(userName) + "&password=" + Esc(password), out errMsg, out data);
        }

        /// <summary>
        /// 客户（账套）列表
        /// </summary>
        public static bool queryCustomer2(out string errMsg, out List<AccountModel> accList)
        {
            JToken data;
            bool b = Call("GET", "/queryCustomer", null, out errMsg, out data);
            // On failure data is not read, and the caller gets an empty list instead of null.
            accList = b ? data.ToObject<List<AccountModel>>() : new List<AccountModel>();
            return b;
        }

        /// <summary>
        /// 选定会话的当前账套，返回其期间
        /// </summary>
        public static bool session_accountSet2_Put(AccountModel mod, out string errMsg, out JToken je)
        {
            // PUT is not GET or POST, so it takes the hand-built branch of Send.
            return Call("PUT", "/session/accountSet", "accountSetId=" + Esc(mod.accountSetId), out errMsg, out je);
        }

        /// <summary>
        /// 会话的当前账套
        /// </summary>
        public static bool session_accountSet2(AccountModel mod, out string errMsg, out JToken je)
        {
            return Call("GET", "/session/accountSet", null, out errMsg, out je);
        }

        /// <summary>
        /// 按编号取账套
        /// </summary>
        public static bool session_accountSet3(AccountModel mod, out string errMsg, out JToken je)
        {
            return Call("GET", "/accountSet?accountSetId=" + Esc(mod.accountSetId), null, out errMsg, out je);
        }

        /// <summary>
        /// 辅助核算项目，每个类别一次
        /// </summary>
        public static bool assistant2(List<AssistantType> assType, AccountModel mod, out string errMsg, out List<Assistant> assistant)
        {
            errMsg = "";
            assistant = new List<Assistant>();
            foreach (AssistantType t in assType)
            {
                JToken data;
                // The first failing type ends the loop. errMsg then holds that call's message, and
                // assistant keeps the items of the earlier types. On success errMsg is the message
                // of the last call.
                if (!Call("GET", "/assistant?accountSetId=" + Esc(mod.accountSetId) + "&type=" + Esc(t.type), null, out errMsg, out data)) return false;
                ConvertYQDZ.ConvertToAssistant(t.type, (JArray)data, ref assistant);
            }
            return true;
        }

        /// <summary>
        /// 科目表（树），每个科目类别一次
        /// </summary>
        public static bool getTitle2(string company, AccountModel mod, out List<Title> title, out string errMsg)
        {
            errMsg = "";
            title = new List<Title>();
            foreach (TitleType t in TitleTypeList)
            {
                JToken data;
                // Makes six calls, one for each code "1" to "6" in TitleTypeList, and each
                // converted category is appended to title.
                if (!Call("GET", "/title?accountSetId=" + Esc(mod.accountSetId) + "&type=" + Esc(t.code), null, out errMsg, out data)) return false;
                ConvertYQDZ.ConvertToTitle(t.code, (JArray)data, ref title);
            }
            return true;
        }

        /// <summary>
        /// 科目期初余额（建账期间），每个余额类型一次
        /// </summary>
        public static bool getTitleYue2(AccountModel mod, out string errMsg, out List<TitleBalance> titleBalance)
        {
            errMsg = "";
            titleBalance = new List<TitleBalance>();
            foreach (string type in BalanceTypes)
            {
                JToken data;
                // Makes four calls, one for each BalanceTypes entry.
                if (!Call("GET", "/titleBalance?accountSetId=" + Esc(mod.accountSetId) + "&period=" + Esc(mod.createPeriod) + "&type=" + type, null, out errMsg, out data)) return false;
                // createPeriod is read as yyyyMM: "202301" gives year "2023" and month "01". A
                // value shorter than six characters makes Substring throw.
                ConvertYQDZ.ConvertToTitleBalance(type, (JArray)data, ref titleBalance, mod.createPeriod.Substring(0, 4), mod.createPeriod.Substring(4, 2));
            }
            return true;
        }

        /// <summary>
        /// 辅助核算期初余额（建账期间）
        /// </summary>
        public static bool getAssistantYue2(AccountModel mod, out string errMsg, out List<AssistantBalance> assistantBalance)
        {
            JToken data;
            assistantBalance = new List<AssistantBalance>();
            if (!Call("GET", "/assistantBalance?accountSetId=" + Esc(mod.accountSetId) + "&period=" + Esc(mod.createPeriod), null, out errMsg, out data)) return false;
            ConvertYQDZ.ConvertToAssistantBalance((JArray)data, ref assistantBalance, mod.createPeriod.Substring(0, 4), mod.createPeriod.Substring(4, 2));
            return true;
        }

        /// <summary>
        /// 凭证：从建账期间到账套的最后期间，每期一次
        /// </summary>
        public static bool accDocs_list_All2(AccountModel mod, AccountSet acc, out string errMsg, out JArray docs)
        {
            errMsg = "";
            docs = new JArray();
            // Both periods must be exact yyyyMM text, or ParseExact throws FormatException.
            DateTime last = DateTime.ParseExact(ExportAccountYQDZ.CurrAcc_LastPeriod, "yyyyMM", CultureInfo.InvariantCulture);
            // The range includes both ends. From "202311" to "202402" it requests 202311, 202312,
            // 202401 and 202402. A start later than last makes no call and returns true with an
            // empty docs.
            for (DateTime p = DateTime.ParseExact(acc.createPeriod, "yyyyMM", CultureInfo.InvariantCulture); p <= last; p = p.AddMonths(1))
            {
                JToken data;
                if (!Call("GET", "/accDocs?accountSetId=" + Esc(mod.accountSetId) + "&period=" + p.ToString("yyyyMM"), null, out errMsg, out data)) return false;
                // Each period's array is flattened into the one docs array, in period order.
                foreach (JToken d in data) docs.Add(d);
            }
            return true;
        }
    }
}
