/*
 * Wraps each service call of the ZWY plug-in in a static method. Each method builds a URL under
 * BaseUrl or takes a full URL, form-encodes its arguments and hands the request to HttpClass.Http
 * together with the shared cookie collection. guanjia_login replaces that collection, so calls
 * made after it carry whatever HttpClass.Http has put into it. The hop methods login_redirect,
 * handleAuthResponse_do, user_start and default_jsp take absolute URLs rather than paths of their
 * own. gl_voucher is the only method that reads the reply body; the others pass it through
 * unchanged.
 */
using System;
using System.Net;
using Newtonsoft.Json.Linq;

namespace ExportAccountSaaS.AccountZWY_V6_0
{
    /// <summary>
    /// The service requests of ZWY_V6_0_Class, each through HttpClass.Http. The session cookies
    /// are kept in cookie from the login on; BaseUrl is the service's address (a setting). Each
    /// returns the reply body, or the redirect target for the hops, in outMsg.
    /// </summary>
    public static class ZWY_V6_0_Http
    {
        /// <summary>
        /// Every path is appended straight to this value, so it carries no trailing slash. The
        /// example host sets it to the server address plus "/zwy" before creating ZWY_V6_0_Class.
        /// </summary>
        public static string BaseUrl = "http://127.0.0.1:5080/zwy";

        /// <summary>
        /// One collection is shared by every method here and passed by ref, so HttpClass.Http can
        /// change it for the calls that follow.
        /// </summary>
        private static CookieCollection cookie = new CookieCollection();

        /// <summary>
        /// 登录：回复是跳转，失败时跳转地址带 errorMsg=提示
        /// </summary>
        public static bool guanjia_login(string userName, string password, string captcha, out string outMsg)
        {
            // A login starts from an empty collection, so cookies from an earlier session are not
            // sent with it.
            cookie = new CookieCollection();
            // Both values are percent-escaped, so a password such as "a&b=c" is sent as
            // "a%26b%3Dc" and cannot split into extra form fields.
            string postData = "username=" + Uri.EscapeDataString(userName) + "&password=" + Uri.EscapeDataString(password);
            return HttpClass.Http(BaseUrl + "/guanjia/login", postData, null, ref cookie, out outMsg, "POST", false, false);
        }

        public static bool login_redirect(string url, out string outMsg)
        {
            // Takes an absolute URL, not a path under BaseUrl, so it can reach any address a reply
            // handed back.
            return HttpClass.Http(url, "", null, ref cookie, out outMsg, "GET");
        }

        public static bool acctflow_selfnode(out string outMsg)
        {
            return HttpClass.Http(BaseUrl + "/acctflow/selfnode", "", null, ref cookie, out outMsg, "GET");
        }

        public static bool acctflow_nodecustomer(string nodeId, int page, int rows, out string outMsg)
        {
            string postData = "nodeId=" + Uri.EscapeDataString(nodeId) + "&page=" + page + "&rows=" + rows;
            return HttpClass.Http(BaseUrl + "/acctflow/nodecustomer", postData, null, ref cookie, out outMsg);
        }

        /// <summary>
        /// 客户账套地址：跳转目标即授权地址
        /// </summary>
        public static bool customer_accounturl(string customerId, out string outMsg)
        {
            // customerId travels in the query string, escaped, with an empty body.
            return HttpClass.Http(BaseUrl + "/customer/accounturl?customerId=" + Uri.EscapeDataString(customerId), "", null, ref cookie, out outMsg, "GET", false, false);
        }

        public static bool handleAuthResponse_do(string url, out string outMsg)
        {
            return HttpClass.Http(url, "", null, ref cookie, out outMsg, "GET", false, false);
        }

        public static bool user_start(string url, out string outMsg)
        {
            return HttpClass.Http(url, "", null, ref cookie, out outMsg, "GET", false, false);
        }

        public static bool default_jsp(string url, out string outMsg)
        {
            return HttpClass.Http(url, "", null, ref cookie, out outMsg, "GET");
        }

        public static bool bs_itemClass(out string outMsg)
        {
            return HttpClass.Http(BaseUrl + "/acct/bs/itemClass", "", null, ref cookie, out outMsg, "GET");
        }

        public static bool gl_account(out string outMsg)
        {
            return HttpClass.Http(BaseUrl + "/acct/gl/account", "", null, ref cookie, out outMsg, "GET");
        }

        public static bool bs_item(string itemClassId, int page, int rows, out string outMsg)
        {
            string postData = "itemClassId=" + Uri.EscapeDataString(itemClassId) + "&page=" + page + "&rows=" + rows;
            return HttpClass.Http(BaseUrl + "/acct/bs/item", postData, null, ref cookie, out outMsg);
        }

        public static bool bs_currency(out string outMsg)
        {
            return HttpClass.Http(BaseUrl + "/acct/bs/currency", "", null, ref cookie, out outMsg, "GET");
        }

        /// <summary>
        /// 科目余额：按科目类别和币别
        /// </summary>
        public static bool balance_query(string classId, string currency, out string outMsg)
        {
            string postData = "classId=" + Uri.EscapeDataString(classId) + "&currency=" + Uri.EscapeDataString(currency);
            return HttpClass.Http(BaseUrl + "/acct/balance/query", postData, null, ref cookie, out outMsg);
        }

        /// <summary>
        /// 凭证列表：期间 yyyyMM；回复 success 为 false 时（如期间内没有凭证）返回 false，outMsg 为其 msg
        /// </summary>
        public static bool gl_voucher(string beginPeriod, string endPeriod, int page, int rows, out string outMsg)
        {
            // Periods are sent as given, for example
            // beginPeriod=202301&endPeriod=202312&page=1&rows=50.
            string postData = "beginPeriod=" + beginPeriod + "&endPeriod=" + endPeriod + "&page=" + page + "&rows=" + rows;
            bool result = HttpClass.Http(BaseUrl + "/acct/gl/voucher", postData, null, ref cookie, out outMsg);
            // The body is read only after a transport success; when HttpClass.Http returns false,
            // its outMsg is passed on as it is.
            if (result)
            {
                // JObject.Parse throws on a body that is not a JSON object, so such a reply ends
                // in an exception rather than in false.
                JObject j = JObject.Parse(outMsg);
                // A JSON boolean false prints as "False" and a string "false" prints as itself,
                // and both become "FALSE" here. A reply without success stays true.
                if (j["success"] != null && j["success"].ToString().ToUpper() == "FALSE")
                {
                    // A missing msg yields "" because null + "" is the empty string.
                    outMsg = j["msg"] + "";
                    return false;
                }
            }
            return result;
        }

        /// <summary>
        /// 凭证导出：回复为 xlsx 文件，outMsg 为其 base64
        /// </summary>
        public static bool gl_voucher_exportPOST(string beginPeriod, string endPeriod, out string outMsg)
        {
            string postData = "beginPeriod=" + beginPeriod + "&endPeriod=" + endPeriod;
            // Uses the same form fields as gl_voucher but without page and rows.
            return HttpClass.Http(BaseUrl + "/acct/gl/voucher/export", postData, null, ref cookie, out outMsg, "POST", true);
        }
    }
}
