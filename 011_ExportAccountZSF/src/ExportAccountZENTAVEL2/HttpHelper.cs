/*
 * Sends HTTP POST and GET requests through shared helper extensions. Each call builds the request
 * from the URL, sets the method and applies the header dictionary. Cookies are attached only when
 * a collection is passed. The call returns whatever response GetResponseSwitch produces.
 */
using System.Collections.Generic;
using System.Net;

namespace ExportAccountZENTAVEL2
{
    public class HttpHelper
    {
        public static HttpWebResponse Post(string Url,string postDataStr, Dictionary<string, string> listRequestHeader, CookieCollection CookiesIn = null)
        {
            HttpWebRequest request = HttpWebResponseExtension.init(Url);
            request.Method = "POST";
            // set_header returns the request, and that returned object replaces the local one
            // before any other step uses it.
            request = HttpWebResponseExtension.set_header(request, listRequestHeader);
            if (CookiesIn != null)
                HttpWebResponseExtension.setCookies(request, CookiesIn);
            // The body is written with the UTF-8 argument before the response is requested,
            // because an HttpWebRequest's stream has to be filled before the response is fetched.
            HttpWebRequestExtension.WriteRequestStreamString(request, postDataStr, "UTF-8", false);
            return HttpWebRequestExtension.GetResponseSwitch(request);
        }
        public static HttpWebResponse Get(string Url, Dictionary<string, string> listRequestHeader, CookieCollection CookiesIn = null)
        {
            HttpWebRequest request = HttpWebResponseExtension.init(Url);
            request.Method = "GET";
            request = HttpWebResponseExtension.set_header(request, listRequestHeader);
            if (CookiesIn != null)
                HttpWebResponseExtension.setCookies(request, CookiesIn);
            return HttpWebRequestExtension.GetResponseSwitch(request);
        }
    }
}
