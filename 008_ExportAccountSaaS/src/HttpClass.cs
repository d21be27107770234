/*
 * Sends a POST or GET through ComonBase.HttpHelper and returns the response body in outMsg, either
 * as text or, for file streams, as base64. The caller's cookie collection is replaced by the
 * response's cookies, so reusing the same variable across calls carries a session forward. It
 * returns true only for status 200 or 302.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace ExportAccountSaaS
{
    class HttpClass
    {
        public static Boolean Http(String url, String postDataStr, Dictionary<String, String> header, ref CookieCollection cookie, out String outMsg, String Method = "POST", bool IsFileStream = false, bool allowautoredirect = true)
        {
            outMsg = "";
            try
            {
                HttpWebResponse response;
                switch (Method)
                {
                    case "POST":
                        response = ComonBase.HttpHelper.Post(url, postDataStr, header, cookie, allowautoredirect);
                        break;
                    case "GET":
                        response = ComonBase.HttpHelper.Get(url, header, cookie, allowautoredirect);
                        break;
                    // Any Method other than "POST" or "GET" leaves response null, so reading its
                    // cookies throws and the call returns false with the exception message.
                    default:
                        response = null;
                        break;
                }
                cookie = response.Cookies;
                if (IsFileStream)
                {
                    byte[] body = response.GetResponseBytes();
                    outMsg = Convert.ToBase64String(body);
                }
                else
                {
                    if (response.Headers["Content-Type"] != null)
                        if (response.Headers["Content-Type"].Contains("utf8"))
                        {
                            response.Headers["Content-Type"] = response.Headers["Content-Type"].Replace("utf8", "utf-8");//服务端返回的编码是utf8，而C#的UTF8Encoding对utf8和utf-8对待是不一样的，所以需要这样转下
                        }
                    outMsg = response.GetResponseString();
                    // With redirects turned off, a Location header replaces the body in outMsg, so
                    // the caller receives the redirect target; the 302 check below then reports it
                    // as success.
                    if (!allowautoredirect)
                    {
                        if (response.Headers["Location"] != null)
                        {
                            outMsg = response.Headers["Location"];
                        }
                    }
                }
                // For any other status the body is still left in outMsg, but the result is false.
                if (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.Found)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                outMsg = ex.Message;
            }
            return false;
        }
    }
}
