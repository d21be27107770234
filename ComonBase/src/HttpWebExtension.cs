using System.Collections.Generic;
using System.IO;
using System.Text;

namespace System.Net
{
    /// <summary>
    /// Builds requests: a URL becomes a request with its own cookie container, so the cookies a
    /// server sets come back in the response's Cookies.
    /// </summary>
    public static class HttpWebResponseExtension
    {
        public static HttpWebRequest init(this string url)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.CookieContainer = new CookieContainer();
            request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            return request;
        }

        /// <summary>
        /// Headers that HttpWebRequest keeps as properties are set through them; the rest go into
        /// Headers as they are. A null dictionary sets nothing.
        /// </summary>
        public static HttpWebRequest set_header(this HttpWebRequest request, Dictionary<string, string> headers)
        {
            if (headers == null) return request;
            foreach (KeyValuePair<string, string> h in headers)
            {
                switch (h.Key.ToLowerInvariant())
                {
                    case "accept": request.Accept = h.Value; break;
                    case "content-type": request.ContentType = h.Value; break;
                    case "referer": request.Referer = h.Value; break;
                    case "user-agent": request.UserAgent = h.Value; break;
                    case "host": request.Host = h.Value; break;
                    case "connection": request.KeepAlive = !"close".Equals(h.Value, StringComparison.OrdinalIgnoreCase); break;
                    case "expect": request.Expect = h.Value; break;
                    case "content-length": break;
                    default: request.Headers[h.Key] = h.Value; break;
                }
            }
            return request;
        }

        public static HttpWebRequest setCookies(this HttpWebRequest request, CookieCollection cookies)
        {
            if (request.CookieContainer == null) request.CookieContainer = new CookieContainer();
            foreach (Cookie c in cookies)
            {
                // A cookie without a domain is taken as the request host's.
                Cookie copy = new Cookie(c.Name, c.Value, string.IsNullOrEmpty(c.Path) ? "/" : c.Path, string.IsNullOrEmpty(c.Domain) ? request.RequestUri.Host : c.Domain);
                request.CookieContainer.Add(copy);
            }
            return request;
        }

        public static byte[] GetResponseBytes(this HttpWebResponse response)
        {
            using (Stream stream = response.GetResponseStream())
            using (MemoryStream ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// The body decoded with the charset that Content-Type names, UTF-8 when it names none or
        /// one that is not known.
        /// </summary>
        public static string GetResponseString(this HttpWebResponse response)
        {
            Encoding encoding = Encoding.UTF8;
            string contentType = response.Headers["Content-Type"] ?? "";
            int i = contentType.IndexOf("charset=", StringComparison.OrdinalIgnoreCase);
            if (i >= 0)
            {
                string charset = contentType.Substring(i + 8).Split(';')[0].Trim().Trim('"');
                try { encoding = Encoding.GetEncoding(charset); }
                catch (ArgumentException) { }
            }
            return encoding.GetString(response.GetResponseBytes());
        }
    }

    public static class HttpWebRequestExtension
    {
        /// <summary>
        /// Writes body in the named encoding as the request's content; with chunked true it is
        /// sent in chunks instead of with a Content-Length.
        /// </summary>
        public static void WriteRequestStreamString(this HttpWebRequest request, string body, string encodingName, bool chunked)
        {
            byte[] data = Encoding.GetEncoding(encodingName).GetBytes(body ?? "");
            if (request.ContentType == null) request.ContentType = "application/x-www-form-urlencoded";
            if (chunked) request.SendChunked = true;
            else request.ContentLength = data.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }
        }

        /// <summary>
        /// The server's response whatever its status: an error status comes back as the response
        /// instead of an exception. Failures without a response (no connection) still throw.
        /// </summary>
        public static HttpWebResponse GetResponseSwitch(this HttpWebRequest request)
        {
            try
            {
                return (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex) when (ex.Response != null)
            {
                return (HttpWebResponse)ex.Response;
            }
        }
    }
}
