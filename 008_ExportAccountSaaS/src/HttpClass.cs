using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace ExportAccountSaaS
{
    class HttpClass
    {
        /// <summary>
        /// The redirect target, a base64 body or an exception message is returned in outMsg. The
        /// method returns true only for status 200 or 302.
        /// </summary>
        public static Boolean Http(String url, String postDataStr, Dictionary<String, String> header, ref CookieCollection cookie, out String outMsg, String Method = "POST", bool IsFileStream = false, bool allowautoredirect = true)
        {
            Boolean success = false;
            outMsg = "";
            try
            {
                HttpWebResponse Tmpresponse;
                switch (Method)
                {
                    case "POST":
                        // HttpHelper decides how the body and the cookie collection are sent.
                        Tmpresponse = ComonBase.HttpHelper.Post(url, postDataStr, header, cookie, allowautoredirect);
                        break;
                    case "GET":
                        Tmpresponse = ComonBase.HttpHelper.Get(url, header, cookie, allowautoredirect);
                        break;
                    default:
                        // Any method other than POST or GET leaves the response null, so the next
                        // line throws and the error text ends up in outMsg.
                        Tmpresponse = null;
                        break;
                }
                cookie = Tmpresponse.Cookies;
                if (IsFileStream)
                {
                    byte[] postData = Tmpresponse.GetResponseBytes();
                    outMsg = Convert.ToBase64String(postData);
                }
                else
                {
                    if (Tmpresponse.Headers["Content-Type"] != null)
                        if (Tmpresponse.Headers["Content-Type"].Contains("utf8"))
                        {
                            // The charset label is normalized before the body is decoded from it.
                            Tmpresponse.Headers["Content-Type"] = Tmpresponse.Headers["Content-Type"].Replace("utf8", "utf-8");//服务端返回的编码是utf8，而C#的UTF8Encoding对utf8和utf-8对待是不一样的，所以需要这样转下
                        }
                    outMsg = Tmpresponse.GetResponseString();
                    if (!allowautoredirect)
                    {
                        // With redirects turned off, the Location header replaces the body, so the
                        // caller receives the redirect target.
                        if (Tmpresponse.Headers["Location"] != null)
                        {
                            outMsg = Tmpresponse.Headers["Location"];
                        }
                    }
                }
                if (Tmpresponse.StatusCode == HttpStatusCode.OK || Tmpresponse.StatusCode == HttpStatusCode.Found)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                outMsg = ex.Message;
            }
            return success;
        }
    }
}
