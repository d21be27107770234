// Stand-in server, not the real thing: it replaces the online bookkeeping services that the
// plug-ins export from and the upgrade-control server that AppUpgradeFrm asks, none of which can
// be reached here. Each service's routes live in a file of their own (an IRoutes class, found at
// start); they answer from the data files in stubs/. It listens on 127.0.0.1 only.
//   dotnet run --project stubs/StubServer -- 5080
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StubServer
{
    /// <summary>One service's routes; every implementation is created and mapped at start.</summary>
    public interface IRoutes
    {
        void Map(Stub stub);
    }

    public class Stub
    {
        public readonly string DataDir;
        public readonly string BaseUrl;
        readonly Dictionary<string, Action<Call>> routes = new Dictionary<string, Action<Call>>(StringComparer.OrdinalIgnoreCase);
        readonly ConcurrentDictionary<string, Dictionary<string, string>> sessions = new ConcurrentDictionary<string, Dictionary<string, string>>();

        public Stub(string dataDir, string baseUrl)
        {
            DataDir = dataDir;
            BaseUrl = baseUrl;
        }

        /// <summary>The named data file of stubs/, read anew at each call so edits show at once.</summary>
        public JObject Data(string fileName)
        {
            return JObject.Parse(File.ReadAllText(Path.Combine(DataDir, fileName), Encoding.UTF8));
        }

        /// <summary>Maps an exact path (no query) for every method.</summary>
        public void Map(string path, Action<Call> handler)
        {
            routes[path] = handler;
        }

        public Dictionary<string, string> Session(string id)
        {
            Dictionary<string, string> s;
            return id != null && sessions.TryGetValue(id, out s) ? s : null;
        }

        public string NewSession()
        {
            string id = Guid.NewGuid().ToString("N");
            sessions[id] = new Dictionary<string, string>();
            return id;
        }

        public void Handle(HttpListenerContext ctx)
        {
            Call call = new Call(this, ctx);
            try
            {
                Action<Call> handler;
                if (routes.TryGetValue(ctx.Request.Url.AbsolutePath, out handler)) handler(call);
                else call.Text("no route " + ctx.Request.Url.AbsolutePath, "text/plain", 404);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                try { call.Text(ex.Message, "text/plain", 500); } catch (Exception) { }
            }
            finally
            {
                try { ctx.Response.Close(); } catch (Exception) { }
            }
        }

        /// <summary>
        /// Maps every service's routes and serves them on 127.0.0.1:port in the background; tests
        /// start it in their own process this way.
        /// </summary>
        public static Stub Start(int port, string dataDir)
        {
            Stub stub = new Stub(dataDir, "http://127.0.0.1:" + port);
            foreach (Type t in typeof(Stub).Assembly.GetTypes().Where(t => typeof(IRoutes).IsAssignableFrom(t) && !t.IsInterface))
            {
                ((IRoutes)Activator.CreateInstance(t)).Map(stub);
            }
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(stub.BaseUrl + "/");
            listener.Start();
            Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext ctx = listener.GetContext();
                    Task.Run(() => stub.Handle(ctx));
                }
            });
            return stub;
        }

        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
            string dataDir = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "data");
            Stub stub = Start(port, dataDir);
            Console.WriteLine("stub server on " + stub.BaseUrl + ", data in " + dataDir);
            Thread.Sleep(Timeout.Infinite);
        }
    }

    /// <summary>One request and its reply.</summary>
    public class Call
    {
        public readonly Stub Stub;
        public readonly HttpListenerRequest Req;
        public readonly HttpListenerResponse Res;
        public readonly string Body;
        public readonly NameValueCollection Query;
        public readonly NameValueCollection Form;
        JToken json;

        public Call(Stub stub, HttpListenerContext ctx)
        {
            Stub = stub;
            Req = ctx.Request;
            Res = ctx.Response;
            using (StreamReader sr = new StreamReader(Req.InputStream, Encoding.UTF8)) Body = sr.ReadToEnd();
            Query = HttpUtility.ParseQueryString(Req.Url.Query);
            Form = (Req.ContentType ?? "").Contains("form-urlencoded") ? HttpUtility.ParseQueryString(Body) : new NameValueCollection();
        }

        /// <summary>The body as JSON, or null when it is not JSON.</summary>
        public JToken BodyJson
        {
            get
            {
                if (json == null && (Body.TrimStart().StartsWith("{") || Body.TrimStart().StartsWith("[")))
                {
                    try { json = JToken.Parse(Body); } catch (JsonException) { }
                }
                return json;
            }
        }

        /// <summary>A parameter from the query, the form or a JSON body, in that order; "" when absent.</summary>
        public string Param(string name)
        {
            string v = Query[name] ?? Form[name];
            if (v == null && BodyJson is JObject) v = (string)BodyJson[name];
            return v ?? "";
        }

        public string Cookie(string name)
        {
            Cookie c = Req.Cookies[name];
            return c == null ? null : c.Value;
        }

        public void SetCookie(string name, string value)
        {
            Res.AppendHeader("Set-Cookie", name + "=" + value + "; Path=/");
        }

        /// <summary>The session that the named cookie points at, or null.</summary>
        public Dictionary<string, string> Session(string cookieName)
        {
            return Stub.Session(Cookie(cookieName));
        }

        /// <summary>Starts a session and hands its id to the client in the named cookie.</summary>
        public Dictionary<string, string> NewSession(string cookieName)
        {
            string id = Stub.NewSession();
            SetCookie(cookieName, id);
            return Stub.Session(id);
        }

        public void Bytes(byte[] data, string contentType, int status = 200)
        {
            Res.StatusCode = status;
            Res.ContentType = contentType;
            Res.ContentLength64 = data.Length;
            Res.OutputStream.Write(data, 0, data.Length);
        }

        public void Text(string text, string contentType = "text/html; charset=utf-8", int status = 200)
        {
            Bytes(Encoding.UTF8.GetBytes(text), contentType.Contains("charset") ? contentType : contentType + "; charset=utf-8", status);
        }

        public void Json(JToken value, int status = 200)
        {
            Text(value.ToString(Formatting.None), "application/json; charset=utf-8", status);
        }

        public void Redirect(string location, int status = 302)
        {
            Res.StatusCode = status;
            Res.RedirectLocation = location;
            Res.ContentLength64 = 0;
        }
    }
}
