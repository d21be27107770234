/*
 * Sends HTTP POST and GET requests with HttpWebRequest and returns the response to the caller.
 * Both methods build the request from the URL, set the method, apply the given headers, attach
 * cookies if any, then fetch the response. POST also writes its body as UTF-8 first.
 */
using System.Net;
using System.Security.Cryptography;
using System;
using System.Collections.Generic;

using System.Web;

namespace ExportAccountZENTAVEL2
{
    public class HttpHelper
    {
        public static HttpWebResponse Post(string Url, string postDataStr, Dictionary<string, string> listRequestHeader, CookieCollection CookiesIn = null)
        {
            HttpWebRequest request = Url.init();
            request.Method = "POST";
            request = request.set_header(listRequestHeader);
            if (CookiesIn != null) request.setCookies(CookiesIn);

            // The body has to be written before the response is requested, because HttpWebRequest
            // does not accept body writes once the response has been fetched.
            request.WriteRequestStreamString(postDataStr, "UTF-8", false);
            HttpWebResponse response = request.GetResponseSwitch();
            return response;
        }

        public static HttpWebResponse Get(string Url, Dictionary<string, string> listRequestHeader, CookieCollection CookiesIn = null, Boolean allowautoredirect = true)
        {
            HttpWebRequest request = Url.init();
            // Only GET sets HTTP/1.1 here. POST keeps whatever version the request already has.
            request.ProtocolVersion = HttpVersion.Version11;
            request.Method = "GET";
            // When this is false, a 3xx response comes back to the caller instead of being
            // followed.
            request.AllowAutoRedirect = allowautoredirect;
            request = request.set_header(listRequestHeader);
            if (CookiesIn != null) request.setCookies(CookiesIn);

            HttpWebResponse response = request.GetResponseSwitch();
            return response;
        }
    }
}
