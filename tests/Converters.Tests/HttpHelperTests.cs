/*
 * Runs the Post and Get helpers from the main converter assembly and from the zsf-aliased copy
 * against a loopback HttpListener that echoes what it receives. Listen picks a free port, serves
 * requests on a background task and hands the base URL to the test body. When that body returns,
 * the listener is disposed and the serving loop ends. Each reply is checked for the method, body,
 * header and cookie that were sent, and for the cookie the server sets.
 */
extern alias zsf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;
using Zsf = zsf::ExportAccountZENTAVEL2.HttpHelper;

namespace Converters.Tests
{
    public class HttpHelperTests
    {
        // Answers every request with what it received: method, body, header X-T and cookie k;
        // /r redirects to /x.
        static void Listen(Action<string> run)
        {
            // Binding to port 0 lets the OS choose a free port. The probe is then stopped so that
            // HttpListener can take the same port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            using HttpListener listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext c;
                    // GetContext throws once the listener is stopped or disposed, and that ends
                    // the task instead of leaving it looping.
                    try { c = listener.GetContext(); } catch { return; }
                    // The body is read as UTF-8, so the 账 in the assertion matches only if the
                    // helper sends UTF-8.
                    string body = new StreamReader(c.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    // The Set-Cookie and echo lines below still run for /r, so a redirect reply
                    // also carries the echo body.
                    if (c.Request.Url.AbsolutePath == "/r") { c.Response.StatusCode = 302; c.Response.RedirectLocation = url + "x"; }
                    c.Response.AppendHeader("Set-Cookie", "s=1; path=/");
                    byte[] b = Encoding.UTF8.GetBytes(c.Request.HttpMethod + "|" + body + "|" + c.Request.Headers["X-T"] + "|" + c.Request.Cookies["k"]?.Value);
                    c.Response.ContentType = "text/plain; charset=utf-8";
                    c.Response.OutputStream.Write(b, 0, b.Length);
                    c.Response.Close();
                }
            });
            run(url);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Post_and_Get_send_body_headers_and_cookies_and_return_the_reply(bool copyIn011)
        {
            Dictionary<string, string> headers = new Dictionary<string, string> { { "X-T", "h" }, { "Content-Type", "application/x-www-form-urlencoded" } };
            CookieCollection cookies = new CookieCollection { new Cookie("k", "v") };
            Listen(url =>
            {
                // copyIn011 chooses the zsf-aliased copy; otherwise the main assembly's helper is
                // called with the same arguments.
                HttpWebResponse post = copyIn011 ? Zsf.Post(url + "p", "a=账", headers, cookies) : ExportAccountZENTAVEL2.HttpHelper.Post(url + "p", "a=账", headers, cookies);
                Assert.Equal("POST|a=账|h|v", post.GetResponseString());
                // The response cookie s can be read only if the helper attached a cookie container
                // to the request.
                Assert.Equal("1", post.Cookies["s"]?.Value);

                HttpWebResponse get = copyIn011 ? Zsf.Get(url + "g", headers, cookies) : ExportAccountZENTAVEL2.HttpHelper.Get(url + "g", headers, cookies);
                // A GET sends no body, so the echo has an empty middle field.
                Assert.Equal("GET||h|v", get.GetResponseString());
                if (copyIn011) return;
                // Null headers and cookies are accepted. The false argument makes the 302 come
                // back as it is, with its Location header, instead of being followed to /x.
                HttpWebResponse redirect = ExportAccountZENTAVEL2.HttpHelper.Get(url + "r", null, null, false);
                Assert.Equal((HttpStatusCode.Found, url + "x"), (redirect.StatusCode, redirect.Headers["Location"]));
            });
        }
    }
}
