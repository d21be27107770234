/*
 * Wraps each step of a web service's login and data export as a static call that sends through
 * HttpClass.Http and returns success plus a message. Every request goes through Send: ToService
 * first moves the address onto the host of BaseUrl, and afterwards Send updates the shared cookies
 * and turns a JSON reply with success=false into a failure. The session is built up across calls:
 * accountLogin clears the cookies, later calls reuse the cookies earlier replies set, and
 * service5_syncSession expects the body that service5_login returned. The fields are static, so
 * every caller in the process shares one session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using HtmlAgilityPack;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ExportAccountSaaS.AccountJDJDY
{
    /// <summary>
    /// JDJDY_Class 的接口请求。每个方法返回是否成功，out 串为响应体（Get302 为跳转地址，导出为 base64）；
    /// 服务端回 success=false 时返回 false，out 串为其 msg。会话 cookie 在各请求间保留，登录时重置。
    /// </summary>
    public static class JDJDY_Http
    {
        /// <summary>服务地址（设置项），如 http://127.0.0.1:5080/jdjdy</summary>
        public static string BaseUrl { get; set; } = "http://127.0.0.1:5080/jdjdy";

        /// <summary>
        /// Send replaces this with the collection HttpClass.Http hands back through ref whenever
        /// that is not null, so cookies set by one reply go out with the next request.
        /// </summary>
        private static CookieCollection cookies = new CookieCollection();

        /// <summary>
        /// The same header set goes out with every request, file exports included.
        /// </summary>
        private static readonly Dictionary<string, string> header = new Dictionary<string, string>()
        {
            { "Accept", "application/json, text/html, */*" }
        };

        /// <summary>
        /// 绝对地址换到设置项的主机上（JDJDY_Class 拼进 URL 的固定地址也在此换掉），站内路径补上该主机。
        /// </summary>
        private static string ToService(string url)
        {
            // An absolute http or https address already on BaseUrl's scheme and host:port is
            // returned unchanged. One on another host keeps its path and query but moves to
            // BaseUrl's origin. "/x" becomes the origin plus /x, while "x" becomes BaseUrl + "/x".
            Uri baseUri = new Uri(BaseUrl);
            string origin = baseUri.GetLeftPart(UriPartial.Authority);
            Uri u;
            // Only http and https count as absolute here. Any other result, such as a file URI
            // made from a path starting with '/', falls through to the path rules.
            if (Uri.TryCreate(url, UriKind.Absolute, out u) && (u.Scheme == "http" || u.Scheme == "https"))
                return u.Authority == baseUri.Authority && u.Scheme == baseUri.Scheme ? url : origin + u.PathAndQuery;
            return url.StartsWith("/") ? origin + url : BaseUrl + "/" + url;
        }

        private static bool Send(string url, string postData, string method, out string outMsg, bool isFile = false, bool allowautoredirect = true)
        {
            CookieCollection c = cookies;
            bool ok = HttpClass.Http(ToService(url), postData, header, ref c, out outMsg, method, isFile, allowautoredirect);
            if (c != null) cookies = c;
            // File downloads skip the JSON check, and so do successful no-redirect requests, whose
            // outMsg may be a Location. A failed no-redirect request still goes through the check.
            if (isFile || !allowautoredirect && ok) return ok;
            // JSON 应答里 success=false 视为失败，out 串改为服务端的提示
            try
            {
                // A body that is not a JSON object, such as an HTML page, throws JsonException
                // here, and the transport result is kept.
                JObject jo = JObject.Parse(outMsg);
                // Only a boolean false counts. A missing success, or the string "false", leaves ok
                // as it was.
                if (jo["success"] != null && jo["success"].Type == JTokenType.Boolean && !(bool)jo["success"])
                {
                    outMsg = jo["msg"] != null ? jo["msg"].ToString() : outMsg;
                    return false;
                }
            }
            catch (JsonException) { }
            return ok;
        }

        private static string Form(params string[] nameValues)
        {
            List<string> parts = new List<string>();
            // Reads its arguments as name, value pairs. A trailing name without a value is
            // dropped, and a null value is sent as "". Both parts are escaped, e.g. Form("a b",
            // "1&2") gives "a%20b=1%262".
            for (int i = 0; i + 1 < nameValues.Length; i += 2)
                parts.Add(Uri.EscapeDataString(nameValues[i]) + "=" + Uri.EscapeDataString(nameValues[i + 1] ?? ""));
            return string.Join("&", parts);
        }

        /// <summary>账号登录，重置会话</summary>
        public static bool accountLogin(string userName, string password, string captcha, out string outMsg)
        {
            // The collection is replaced before sending, so no cookie from an earlier session goes
            // out with the login.
            cookies = new CookieCollection();
            return Send(BaseUrl + "/account/login", Form("username", userName, "password", password, "captcha", captcha), "POST", out outMsg);
        }

        /// <summary>当前企业</summary>
        public static bool corp_current(out string outMsg)
        {
            return Send(BaseUrl + "/corp/current", "", "GET", out outMsg);
        }

        /// <summary>服务登录，响应体交给 service5_syncSession</summary>
        public static bool service5_login(out string outMsg)
        {
            return Send(BaseUrl + "/service5/login", "", "POST", out outMsg);
        }

        /// <summary>以 service5_login 的应答同步会话</summary>
        public static bool service5_syncSession(string loginBody, out string outMsg)
        {
            string ticket = "";
            // ticket stays "" when loginBody is not JSON or has no ticket, and the request is sent
            // anyway.
            try { ticket = JObject.Parse(loginBody)["ticket"]?.ToString() ?? ""; }
            catch (JsonException) { }
            return Send(BaseUrl + "/service5/syncSession", Form("ticket", ticket), "POST", out outMsg);
        }

        /// <summary>本人的企业服务列表（itemList，含 endDate）</summary>
        public static bool servicelist_getown(out string outMsg)
        {
            return Send(BaseUrl + "/servicelist/getown", "", "GET", out outMsg);
        }

        /// <summary>进入企业服务，应答含跳转起点 url</summary>
        public static bool service_enter(string companyId, out string outMsg)
        {
            return Send(BaseUrl + "/service/enter", Form("id", companyId), "POST", out outMsg);
        }

        /// <summary>不自动跳转的 GET：302 时 out 为 Location，否则为响应体</summary>
        public static bool Get302(string url, out string outMsg)
        {
            // A successful result returns before the JSON check in Send, so a Location string is
            // never parsed as JSON.
            return Send(url, "", "GET", out outMsg, false, false);
        }

        /// <summary>SSO 页：取页中表单的 action 与各输入项，提交后返回下一页</summary>
        public static bool xmlDocument(string body, out string outMsg)
        {
            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(body);
            // Only the first form on the page is used. With no form, the page itself comes back in
            // outMsg with false.
            HtmlNode form = doc.DocumentNode.SelectSingleNode("//form");
            if (form == null)
            {
                outMsg = body;
                return false;
            }
            List<string> fields = new List<string>();
            // Inputs without a name are skipped. Values are de-entitized here and escaped again by
            // Form, so &amp; in the page is sent as %26.
            foreach (HtmlNode input in form.SelectNodes(".//input[@name]") ?? Enumerable.Empty<HtmlNode>())
            {
                fields.Add(input.GetAttributeValue("name", ""));
                fields.Add(HtmlEntity.DeEntitize(input.GetAttributeValue("value", "")));
            }
            // A form without a method attribute is posted. Upper-casing makes "get" and "GET" both
            // count as GET.
            string method = form.GetAttributeValue("method", "POST").ToUpperInvariant();
            // An empty action passes an empty URL to Send, which ToService turns into BaseUrl +
            // "/".
            string action = HtmlEntity.DeEntitize(form.GetAttributeValue("action", ""));
            if (method == "GET")
                return Send(action + (action.Contains("?") ? "&" : "?") + Form(fields.ToArray()), "", "GET", out outMsg);
            return Send(action, Form(fields.ToArray()), "POST", out outMsg);
        }

        /// <summary>换取 access_token</summary>
        public static bool auth_exchangeToken(out string outMsg)
        {
            return Send(BaseUrl + "/auth/exchangeToken", "", "POST", out outMsg);
        }

        /// <summary>企业下的账套（items：acctId、url、buId、dbid）</summary>
        public static bool bu_do(string accessToken, out string outMsg)
        {
            // The token is sent in the query string, escaped by Form.
            return Send(BaseUrl + "/bu.do?" + Form("access_token", accessToken), "", "GET", out outMsg);
        }

        /// <summary>账套权限检查</summary>
        public static bool right_do(string accountId, out string outMsg)
        {
            return Send(BaseUrl + "/right.do", Form("acctId", accountId), "POST", out outMsg);
        }

        /// <summary>账套首页（脚本行带 //会计制度、//启用期间、//最大期间值）</summary>
        public static bool default_jsp(string dbid, out string outMsg)
        {
            return Send(BaseUrl + "/default.jsp?" + Form("dbid", dbid), "", "GET", out outMsg);
        }

        /// <summary>自定义辅助核算类别</summary>
        public static bool bs_itemClass(out string outMsg)
        {
            return Send(BaseUrl + "/bs/itemClass", "", "GET", out outMsg);
        }

        /// <summary>按科目类型分页取科目（items、totalsize）</summary>
        public static bool gl_account(string type, int page, int pageSize, out string outMsg)
        {
            // page and rows go into the query as decimal text, and rows carries pageSize.
            return Send(BaseUrl + "/gl/account?" + Form("type", type, "page", page.ToString(), "rows", pageSize.ToString()), "", "GET", out outMsg);
        }

        /// <summary>按辅助类别分页取辅助项目（items、page、total 为页数）</summary>
        public static bool bs_item(string itemClassId, int page, int pageSize, out string outMsg)
        {
            return Send(BaseUrl + "/bs/item?" + Form("itemClassId", itemClassId, "page", page.ToString(), "rows", pageSize.ToString()), "", "GET", out outMsg);
        }

        /// <summary>币别</summary>
        public static bool bs_currency(out string outMsg)
        {
            return Send(BaseUrl + "/bs/currency", "", "GET", out outMsg);
        }

        /// <summary>按科目类型和币别查期初余额</summary>
        public static bool balance_query(string type, string currency, out string outMsg)
        {
            return Send(BaseUrl + "/balance/query", Form("type", type, "currency", currency), "POST", out outMsg);
        }

        /// <summary>已用凭证号（items 含 yearPeriod）</summary>
        public static bool gl_voucher_findUsedVchNO(out string outMsg)
        {
            return Send(BaseUrl + "/gl/voucher/findUsedVchNO", "", "GET", out outMsg);
        }

        /// <summary>凭证列表（rows[].cell）</summary>
        public static bool gl_voucher_GET(string startPeriod, string endPeriod, int page, int rows, out string outMsg)
        {
            // startPeriod and endPeriod are sent exactly as given; page and rows step through the
            // list.
            return Send(BaseUrl + "/gl/voucher?" + Form("startPeriod", startPeriod, "endPeriod", endPeriod, "page", page.ToString(), "rows", rows.ToString()), "", "GET", out outMsg);
        }

        /// <summary>凭证按引入模板导出，out 为 xls 的 base64</summary>
        public static bool gl_voucher_exportImpotMod(string startPeriod, string endPeriod, out string outMsg)
        {
            // isFile true makes Send return HttpClass.Http's result as it is, without the
            // success=false check.
            return Send(BaseUrl + "/gl/voucher/exportImpotMod?" + Form("startPeriod", startPeriod, "endPeriod", endPeriod), "", "GET", out outMsg, true);
        }
    }
}
