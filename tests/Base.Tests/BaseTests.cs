/*
 * Unit tests for shared helpers: balance models, JSON token conversion, MD5 hex output, string and
 * DateTime extensions, and HttpHelper. The HttpHelper tests run against an HttpListener echo
 * server that each test starts on its own free loopback port.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using ComonBase;
using ExportAccountBase;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Base.Tests
{
    public class BaseTests
    {
        [Fact]
        public void TitleBalance_month_maps_start_empty_and_can_be_added_to()
        {
            TitleBalance tb = new TitleBalance();
            // GetFields finds every public field of type Dictionary<string, string>, and the test
            // expects 24 of them, each starting empty.
            var maps = typeof(TitleBalance).GetFields().Where(f => f.FieldType == typeof(Dictionary<string, string>)).ToList();
            Assert.Equal(24, maps.Count);
            Assert.All(maps, f => Assert.Empty((Dictionary<string, string>)f.GetValue(tb)));
            tb.debitOpeningBalance.Add("01", "5");
            // An entry added to one object's map does not show up in a new AssistantBalance.
            Assert.Empty(new AssistantBalance().debitOpeningBalance);
        }

        [Fact]
        public void ConvertData_reads_null_missing_and_present_tokens()
        {
            JObject o = JObject.Parse("{\"a\":\"x\",\"n\":null,\"b\":true,\"num\":1.5}");
            // A null token, a JSON null and a missing property all give "". A number comes back as
            // its text, "1.5".
            Assert.Equal("", ConvertData.ConvertToString((JToken)null));
            Assert.Equal("", ConvertData.ConvertToString(o["n"]));
            Assert.Equal("", ConvertData.ConvertToString(o["missing"]));
            Assert.Equal("x", ConvertData.ConvertToString(o["a"]));
            Assert.Equal("1.5", ConvertData.ConvertToString(o["num"]));
            Assert.Equal("x", ConvertData.ConvertToString(o, "a"));
            Assert.Equal("", ConvertData.ConvertToString(o, "missing"));
            Assert.Equal("", ConvertData.ConvertToString(null, "a"));
            // A boolean token comes back in lower case, "true".
            Assert.Equal("true", ConvertData.ConvertToStringBool(o["b"]));
            Assert.Equal("", ConvertData.ConvertToStringBool(o["missing"]));
        }

        [Fact]
        public void MD5Extension_gives_the_known_hex_digest()
        {
            using (MD5 md5 = MD5.Create())
            {
                // The lowercase hex MD5 of "abc". The byte-array and stream overloads must agree.
                Assert.Equal("900150983cd24fb0d6963f7d28e17f72", md5.ComputeHashHex(Encoding.ASCII.GetBytes("abc")));
                Assert.Equal("900150983cd24fb0d6963f7d28e17f72", md5.ComputeHashHex(new MemoryStream(Encoding.ASCII.GetBytes("abc"))));
            }
        }

        /// <summary>
        /// Substring(tou, wei) returns "" when either marker is missing. An empty start marker
        /// reads from the beginning, and an empty end marker reads to the end. In "x]a[b]c" the
        /// first "]" comes before "[" and is skipped, because the end marker is searched after the
        /// start.
        /// </summary>
        [Theory]
        [InlineData("a[b]c", "[", "]", "b")]
        [InlineData("a[b]c", "{", "]", "")]
        [InlineData("a[b]c", "[", "}", "")]
        [InlineData("a[b]c", "", "[", "a")]
        [InlineData("a[b]c", "]", "", "c")]
        [InlineData("x]a[b]c", "[", "]", "b")]
        public void Substring_between_markers(string s, string tou, string wei, string expected)
        {
            Assert.Equal(expected, s.Substring(tou, wei));
        }

        [Fact]
        public void String_and_DateTime_extensions_keep_their_documented_cases()
        {
            // TrimEnter drops spaces, CR and LF anywhere in the string, so " a\r\nb \n" gives
            // "ab". Null stays null.
            Assert.Equal("ab", " a\r\nb \n".TrimEnter());
            Assert.Null(((string)null).TrimEnter());
            Assert.Equal(new[] { "a", "b", "c" }, StringExtension.Split("a.b|c", "[.|]"));
            Assert.Equal("北京市", "国家税务总局北京市电子税务局".jing_hua());
            Assert.Equal("平台", "综合服务平台".jing_hua());
            // 1970-01-02 gives 86400 seconds from the epoch. For milliseconds, 08:00 gives 0 with
            // the flag set and 28800000 (eight hours) without it.
            Assert.Equal("86400", new DateTime(1970, 1, 2).ToTimeStampSecond());
            Assert.Equal("0", new DateTime(1970, 1, 1, 8, 0, 0).ToTimeStampMillisecond(true));
            Assert.Equal("28800000", new DateTime(1970, 1, 1, 8, 0, 0).ToTimeStampMillisecond());
        }

        /// <summary>
        /// A listener on 127.0.0.1 that echoes what it got and sets a cookie; /redirect answers 302.
        /// </summary>
        static string StartEcho()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string prefix = "http://127.0.0.1:" + port + "/";
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            // The echo server runs on a background task for the rest of the test run. It sets the
            // status before writing the body.
            Task.Run(() =>
            {
                while (true)
                {
                    HttpListenerContext ctx = listener.GetContext();
                    string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                    if (ctx.Request.Url.AbsolutePath == "/redirect")
                    {
                        ctx.Response.StatusCode = 302;
                        ctx.Response.RedirectLocation = prefix + "target";
                    }
                    else if (ctx.Request.Url.AbsolutePath == "/missing")
                    {
                        ctx.Response.StatusCode = 404;
                    }
                    // Every reply sets sid=s<port>, 302 and 404 included, so a cookie can be
                    // traced to its server.
                    ctx.Response.AppendHeader("Set-Cookie", "sid=s" + port + "; Path=/");
                    Cookie c = ctx.Request.Cookies["token"];
                    byte[] reply = Encoding.UTF8.GetBytes(ctx.Request.HttpMethod + " " + ctx.Request.Url.AbsolutePath + "|" + ctx.Request.Headers["X-Test"] + "|" + ctx.Request.ContentType + "|" + (c == null ? "" : c.Value) + "|" + body);
                    ctx.Response.ContentType = "text/plain; charset=utf-8";
                    ctx.Response.OutputStream.Write(reply, 0, reply.Length);
                    ctx.Response.Close();
                }
            });
            return prefix;
        }

        [Fact]
        public void HttpHelper_sends_headers_cookies_and_body_and_returns_set_cookies()
        {
            string url = StartEcho();
            CookieCollection cookies = new CookieCollection { new Cookie("token", "t1") };
            Dictionary<string, string> headers = new Dictionary<string, string> { { "X-Test", "h" }, { "Content-Type", "application/json" } };

            // Passing Content-Type in the headers dictionary makes it the request's content type,
            // and the body round-trips in UTF-8.
            HttpWebResponse post = HttpHelper.Post(url + "save", "{\"a\":\"中\"}", headers, cookies);
            Assert.Equal("POST /save|h|application/json|t1|{\"a\":\"中\"}", post.GetResponseString());
            Assert.Equal("s" + new Uri(url).Port, post.Cookies["sid"].Value);

            // Sends the cookies received from the POST back again. Only the method, path and
            // header are checked.
            HttpWebResponse get = HttpHelper.Get(url + "read", headers, post.Cookies);
            Assert.StartsWith("GET /read|h|", get.GetResponseString());
        }

        [Fact]
        public void HttpHelper_returns_a_redirect_unfollowed_and_error_statuses_without_throwing()
        {
            string url = StartEcho();
            // With false the 302 is returned as it is, Location header included.
            HttpWebResponse kept = HttpHelper.Get(url + "redirect", null, null, false);
            Assert.Equal(HttpStatusCode.Found, kept.StatusCode);
            Assert.Equal(url + "target", kept.Headers["Location"]);

            // Followed with true, the redirect reaches /target as a GET even though the first
            // request was a POST.
            HttpWebResponse followed = HttpHelper.Post(url + "redirect", "", null, null, true);
            Assert.StartsWith("GET /target", followed.GetResponseString());

            // A 404 comes back as a response with its status, not as an exception.
            HttpWebResponse missing = HttpHelper.Get(url + "missing", null);
            Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
        }
    }
}
