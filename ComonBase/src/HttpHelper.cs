/*
 * Sends a single GET or POST. Each call builds a fresh request through init, sets the given
 * headers and cookies, and returns the response even for an error status.
 */
using System.Collections.Generic;
using System.Net;

namespace ComonBase
{
    public class HttpHelper
    {
        /// <summary>
        /// Posts postDataStr as UTF-8. With allowautoredirect false a redirect comes back as the
        /// response, its target in the Location header.
        /// </summary>
        public static HttpWebResponse Post(string Url, string postDataStr, Dictionary<string, string> listRequestHeader, CookieCollection CookiesIn = null, bool allowautoredirect = true)
        {
            HttpWebRequest request = Url.init();
            request.Method = "POST";
            // With true the response is the final page after any redirects.
            request.AllowAutoRedirect = allowautoredirect;
            request = request.set_header(listRequestHeader);
            // A null CookiesIn sends no cookies, but the request still has its own container to
            // collect the ones the server sets.
            if (CookiesIn != null) request.setCookies(CookiesIn);
            request.WriteRequestStreamString(postDataStr, "UTF-8", false);
            return request.GetResponseSwitch();
        }

        public static HttpWebResponse Get(string Url, Dictionary<string, string> listRequestHeader, CookieCollection CookiesIn = null, bool allowautoredirect = true)
        {
            HttpWebRequest request = Url.init();
            request.Method = "GET";
            request.AllowAutoRedirect = allowautoredirect;
            request = request.set_header(listRequestHeader);
            if (CookiesIn != null) request.setCookies(CookiesIn);
            // GET writes no body, so no content type or length is set.
            return request.GetResponseSwitch();
        }
    }
}
