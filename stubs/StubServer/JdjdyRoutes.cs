// Stand-in, not the real thing: replaces the online bookkeeping service that JDJDY_Class
// (008, through JDJDY_Http) exports from: the account login and session sync, the company service
// list, the hops and SSO pages into a company's account sets, the token and account-set list, the
// account-set page and the account book's data (item classes, accounts, items, currencies,
// balances, vouchers and their xls export). Everything is answered from stubs/book.json under /jdjdy.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using Newtonsoft.Json.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace StubServer
{
    public class JdjdyRoutes : IRoutes
    {
        const string Cookie = "JDJDYSID";

        // The service's numbering of the account types (by the book's type name) and of its built-in
        // item classes (by the book's class code, with the key its accounts and balances use and the
        // column of its voucher export); other classes in the book are the user's own classes.
        static readonly Dictionary<string, string> Types = new Dictionary<string, string>
        {
            { "资产", "1" }, { "负债", "2" }, { "共同", "7" }, { "权益", "3" }, { "成本", "4" }, { "损益", "5" }
        };
        static readonly Dictionary<string, string[]> BuiltIn = new Dictionary<string, string[]>
        {
            { "customer", new[] { "1", "custom", "客户" } }, { "supplier", new[] { "5", "supplier", "供应商" } },
            { "employee", new[] { "2", "emp", "职员" } }, { "project", new[] { "3", "project", "项目" } },
            { "department", new[] { "6", "dept", "部门" } }, { "inventory", new[] { "4", "inventory", "存货" } }
        };

        public void Map(Stub stub)
        {
            stub.Map("/jdjdy/account/login", Login);
            stub.Map("/jdjdy/corp/current", call =>
            {
                JObject u = User(call, out Dictionary<string, string> s);
                if (u == null) return;
                s["corp"] = (string)u["companies"][0];
                call.Json(new JObject { { "success", true }, { "userName", u["name"] }, { "corpId", s["corp"] } });
            });
            stub.Map("/jdjdy/service5/login", call =>
            {
                if (User(call, out Dictionary<string, string> s) == null) return;
                if (!s.ContainsKey("corp")) { Fail(call, "no current corp"); return; }
                s["ticket5"] = Guid.NewGuid().ToString("N");
                call.Json(new JObject { { "success", true }, { "ticket", s["ticket5"] } });
            });
            stub.Map("/jdjdy/service5/syncSession", call =>
            {
                if (User(call, out Dictionary<string, string> s) == null) return;
                if (!s.ContainsKey("ticket5") || call.Param("ticket") != s["ticket5"]) { Fail(call, "bad ticket " + call.Param("ticket")); return; }
                s["synced"] = "1";
                call.Json(new JObject { { "success", true } });
            });
            stub.Map("/jdjdy/servicelist/getown", call =>
            {
                JObject u = User(call, out Dictionary<string, string> s);
                if (u == null) return;
                if (!s.ContainsKey("synced")) { Fail(call, "session not synced"); return; }
                call.Json(new JObject { { "success", true }, { "itemList", new JArray(Companies(call, u).Select(c => new JObject
                    { { "id", c["id"] }, { "name", c["name"] }, { "taxNumber", c["taxNumber"] }, { "endDate", c["serviceEnd"] } })) } });
            });
            stub.Map("/jdjdy/service/enter", call =>
            {
                JObject u = User(call, out Dictionary<string, string> s);
                if (u == null) return;
                JToken c = Companies(call, u).FirstOrDefault(x => (string)x["id"] == call.Param("id"));
                if (c == null || DateTime.Parse((string)c["serviceEnd"]) < DateTime.Today) { Fail(call, "no service of company " + call.Param("id")); return; }
                s["company"] = (string)c["id"];
                call.Json(new JObject { { "success", true }, { "url", call.Stub.BaseUrl + "/jdjdy/passport/go?ticket=" + Next(s) } });
            });
            // The hops into the company: two absolute redirects, one by path only, then the SSO page.
            Hop(stub, "/jdjdy/passport/go", (call, t) => call.Redirect(call.Stub.BaseUrl + "/jdjdy/passport/check?ticket=" + t));
            Hop(stub, "/jdjdy/passport/check", (call, t) => call.Redirect(call.Stub.BaseUrl + "/jdjdy/app/entry?ticket=" + t));
            Hop(stub, "/jdjdy/app/entry", (call, t) => call.Redirect("/jdjdy/app/home?ticket=" + t));
            Hop(stub, "/jdjdy/app/home", (call, t) => call.Text(FormPage(call.Stub.BaseUrl + "/jdjdy/sso/login", "ticket", t)));
            Hop(stub, "/jdjdy/sso/login", (call, t) => call.Text(FormPage("/jdjdy/sso/acs", "assertion", t)), "ticket");
            Hop(stub, "/jdjdy/sso/acs", (call, t) => { call.Session(Cookie)["sso"] = "1"; call.Json(new JObject { { "success", true } }); }, "assertion");
            stub.Map("/jdjdy/auth/exchangeToken", call =>
            {
                if (User(call, out Dictionary<string, string> s) == null) return;
                if (!s.ContainsKey("sso")) { Fail(call, "no sso"); return; }
                s["token"] = Guid.NewGuid().ToString("N");
                call.Json(new JObject { { "access_token", s["token"] }, { "token_type", "bearer" } });
            });
            stub.Map("/jdjdy/bu.do", call =>
            {
                JObject u = User(call, out Dictionary<string, string> s);
                if (u == null) return;
                if (!s.ContainsKey("token") || call.Param("access_token") != s["token"]) { Fail(call, "bad access_token"); return; }
                JObject book = call.Stub.Data("book.json");
                string company = (string)book["companies"].First(c => (string)c["id"] == s["company"])["name"];
                call.Json(new JObject { { "success", true }, { "items", new JArray(Sets(call, s).Select(a => new JObject
                {
                    { "acctId", a["id"] }, { "name", a["name"] }, { "buId", s["company"] }, { "dbid", "db" + a["id"] },
                    { "startPeriod", a["startPeriod"] }, { "url", "/jdjdy/acct/switch?acctId=" + a["id"] + "&companyName=" + company }
                })) } });
            });
            stub.Map("/jdjdy/right.do", call =>
            {
                if (User(call, out Dictionary<string, string> s) == null) return;
                if (!Sets(call, s).Any(a => (string)a["id"] == call.Param("acctId"))) { Fail(call, "no right on account set " + call.Param("acctId")); return; }
                s["right"] = call.Param("acctId");
                call.Json(new JObject { { "success", true } });
            });
            stub.Map("/jdjdy/acct/switch", call =>
            {
                if (User(call, out Dictionary<string, string> s) == null) return;
                if (!s.ContainsKey("right") || call.Param("acctId") != s["right"] || call.Param("buId") != s["company"]) { Fail(call, "cannot switch to " + call.Param("acctId")); return; }
                s["acct"] = s["right"];
                call.Redirect("/jdjdy/default.jsp?dbid=db" + s["acct"]);
            });
            stub.Map("/jdjdy/default.jsp", call =>
            {
                JToken a = AccountSet(call);
                if (a == null) return;
                if (call.Param("dbid") != "db" + a["id"]) { Fail(call, "bad dbid"); return; }
                call.Text("<html><head><title>" + SecurityElement.Escape((string)a["name"]) + "</title><script>\n"
                    + "var acctSystem = \"" + a["accountingSystemCode"] + "\"; //会计制度\n"
                    + "var startPeriod = \"" + a["startPeriod"] + "\"; //启用期间\n"
                    + "var maxPeriod = \"" + a["maxPeriod"] + "\"; //最大期间值\n"
                    + "</script></head><body></body></html>");
            });
            stub.Map("/jdjdy/bs/itemClass", call =>
            {
                if (AccountSet(call) == null) return;
                JObject book = call.Stub.Data("book.json");
                call.Json(new JObject { { "success", true }, { "items", new JArray(book["itemClasses"].Where(c => !BuiltIn.ContainsKey((string)c["code"]))
                    .Select(c => new JObject { { "id", c["id"] }, { "name", c["name"] }, { "number", c["code"] } })) } });
            });
            stub.Map("/jdjdy/gl/account", GlAccount);
            stub.Map("/jdjdy/bs/item", BsItem);
            stub.Map("/jdjdy/bs/currency", call =>
            {
                if (AccountSet(call) == null) return;
                call.Json(new JObject { { "success", true }, { "items", new JArray(call.Stub.Data("book.json")["currencies"].Select(c => new JObject
                    { { "id", c["id"] }, { "number", c["code"] }, { "name", c["name"] }, { "rate", c["rate"] }, { "isBase", c["base"] } })) } });
            });
            stub.Map("/jdjdy/balance/query", Balance);
            stub.Map("/jdjdy/gl/voucher/findUsedVchNO", call =>
            {
                JToken a = AccountSet(call);
                if (a == null) return;
                call.Json(new JObject { { "success", true }, { "items", new JArray(Vouchers(call, a, "", "9999-99").Select(v => new JObject
                    { { "yearPeriod", ((string)v["date"]).Substring(0, 7) }, { "vchNo", v["word"] + "-" + v["number"] } })) } });
            });
            stub.Map("/jdjdy/gl/voucher", VoucherList);
            stub.Map("/jdjdy/gl/voucher/exportImpotMod", Export);
        }

        static void Fail(Call call, string msg, int status = 200)
        {
            call.Json(new JObject { { "success", false }, { "msg", msg } }, status);
        }

        static void Login(Call call)
        {
            JObject book = call.Stub.Data("book.json");
            JToken u = book["users"].FirstOrDefault(x => (string)x["name"] == call.Param("username"));
            if (u == null || (string)u["password"] != call.Param("password"))
            {
                Fail(call, "账号或密码错误");
                return;
            }
            call.NewSession(Cookie)["user"] = (string)u["name"];
            call.Json(new JObject { { "success", true }, { "userName", u["name"] } });
        }

        /// <summary>The logged-in user; without one the call is answered 401 and null returned.</summary>
        static JObject User(Call call, out Dictionary<string, string> s)
        {
            s = call.Session(Cookie);
            if (s == null || !s.ContainsKey("user")) { Fail(call, "未登录", 401); return null; }
            string name = s["user"];
            return (JObject)call.Stub.Data("book.json")["users"].First(x => (string)x["name"] == name);
        }

        static IEnumerable<JToken> Companies(Call call, JObject user)
        {
            JObject book = call.Stub.Data("book.json");
            return user["companies"].Select(id => book["companies"].First(c => (string)c["id"] == (string)id));
        }

        /// <summary>The entered company's account sets that are not deleted.</summary>
        static IEnumerable<JToken> Sets(Call call, Dictionary<string, string> s)
        {
            return call.Stub.Data("book.json")["accountSets"].Where(a => s.ContainsKey("company") && (string)a["companyId"] == s["company"] && !(bool)a["deleted"]);
        }

        /// <summary>The account set switched to; without one the call is refused and null returned.</summary>
        static JToken AccountSet(Call call)
        {
            if (User(call, out Dictionary<string, string> s) == null) return null;
            JToken a = s.ContainsKey("acct") ? Sets(call, s).FirstOrDefault(x => (string)x["id"] == s["acct"]) : null;
            if (a == null) Fail(call, "no account set", 403);
            return a;
        }

        static string Next(Dictionary<string, string> s)
        {
            return s["hop"] = Guid.NewGuid().ToString("N");
        }

        /// <summary>A hop that takes the ticket the last one handed out and hands out the next.</summary>
        static void Hop(Stub stub, string path, Action<Call, string> then, string param = "ticket")
        {
            stub.Map(path, call =>
            {
                if (User(call, out Dictionary<string, string> s) == null) return;
                if (!s.ContainsKey("hop") || call.Param(param) != s["hop"]) { Fail(call, "bad " + param, 403); return; }
                then(call, Next(s));
            });
        }

        static string FormPage(string action, string name, string value)
        {
            return "<html><body onload=\"document.forms[0].submit()\">Go to SSO....<form method=\"post\" action=\"" + SecurityElement.Escape(action)
                + "\"><input type=\"hidden\" name=\"" + name + "\" value=\"" + value + "\"/></form></body></html>";
        }

        static int Int(Call call, string name, int dflt)
        {
            int v;
            return int.TryParse(call.Param(name), out v) && v > 0 ? v : dflt;
        }

        static string TypeOf(JObject book, JToken account)
        {
            string name = (string)book["accountTypes"].First(t => (string)t["code"] == (string)account["type"])["name"];
            return Types[name];
        }

        static JToken Class(JObject book, string id)
        {
            return book["itemClasses"].First(c => (string)c["id"] == id);
        }

        /// <summary>Accounts of one type, paged by page and rows; totalsize counts the type's accounts.</summary>
        static void GlAccount(Call call)
        {
            if (AccountSet(call) == null) return;
            JObject book = call.Stub.Data("book.json");
            List<JToken> all = book["accounts"].Where(a => TypeOf(book, a) == call.Param("type")).ToList();
            int page = Int(call, "page", 1), rows = Int(call, "rows", 20);
            JArray items = new JArray();
            foreach (JToken a in all.Skip((page - 1) * rows).Take(rows))
            {
                JToken parent = book["accounts"].FirstOrDefault(p => (string)p["code"] == (string)a["parent"]);
                JObject o = new JObject { { "id", a["id"] }, { "number", a["code"] }, { "name", a["name"] }, { "parentId", parent == null ? "0" : (string)parent["id"] },
                    { "level", a["level"] }, { "dc", (string)a["direction"] == "借" ? 1 : -1 }, { "cur", a["currencies"] }, { "unit", a["unit"] } };
                List<string> custom = new List<string>();
                foreach (string[] b in BuiltIn.Values) o[b[1]] = false;
                foreach (JToken id in a["itemClasses"])
                {
                    string code = (string)Class(book, (string)id)["code"];
                    if (BuiltIn.ContainsKey(code)) o[BuiltIn[code][1]] = true;
                    else custom.Add((string)id);
                }
                o["itemClassId"] = custom.Count > 0 ? custom[0] : "0";
                o["itemClassId1"] = custom.Count > 1 ? custom[1] : "0";
                items.Add(o);
            }
            call.Json(new JObject { { "success", true }, { "items", items }, { "totalsize", all.Count }, { "page", page } });
        }

        /// <summary>Items of one class, paged; total is the number of pages.</summary>
        static void BsItem(Call call)
        {
            if (AccountSet(call) == null) return;
            JObject book = call.Stub.Data("book.json");
            string id = call.Param("itemClassId");
            JToken cls = book["itemClasses"].FirstOrDefault(c => BuiltIn.ContainsKey((string)c["code"]) ? BuiltIn[(string)c["code"]][0] == id : (string)c["id"] == id);
            List<JToken> all = cls == null ? new List<JToken>() : book["items"].Where(i => (string)i["classId"] == (string)cls["id"]).ToList();
            int page = Int(call, "page", 1), rows = Int(call, "rows", 20);
            JArray items = new JArray();
            foreach (JToken i in all.Skip((page - 1) * rows).Take(rows))
            {
                JObject o = new JObject { { "id", i["id"] }, { "number", i["code"] }, { "name", i["name"] } };
                if (i["taxNumber"] != null) o["taxNumber"] = i["taxNumber"];
                if (i["specification"] != null) o["spec"] = i["specification"];
                if (i["unit"] != null) o["unit"] = i["unit"];
                items.Add(o);
            }
            call.Json(new JObject { { "success", true }, { "items", items }, { "page", page }, { "total", (all.Count + rows - 1) / rows }, { "records", all.Count } });
        }

        /// <summary>
        /// Opening balances (the account set's start period) of one account type in one currency: a
        /// row per account holding a balance itself or below it, summed, and a row per item balance
        /// numbered account_item.
        /// </summary>
        static void Balance(Call call)
        {
            JToken set = AccountSet(call);
            if (set == null) return;
            JObject book = call.Stub.Data("book.json");
            string[] sums = { "beginDebit", "beginCredit", "yearDebit", "yearCredit", "qty", "fcur" };
            List<JToken> bals = book["balances"].Where(b => (string)b["accountSet"] == (string)set["id"] && (string)b["period"] == (string)set["startPeriod"]
                && (string)b["currency"] == call.Param("currency")).ToList();
            JArray items = new JArray();
            foreach (JToken a in book["accounts"].Where(a => TypeOf(book, a) == call.Param("type")))
            {
                List<JToken> mine = bals.Where(b => Under(book, (string)b["account"], (string)a["code"])).ToList();
                if (mine.Count == 0) continue;
                JObject row = new JObject { { "number", a["code"] }, { "name", a["name"] } };
                foreach (string k in sums) row[k] = mine.Sum(b => (decimal)b[k]);
                items.Add(row);
                foreach (JToken b in mine.Where(b => (string)b["account"] == (string)a["code"] && b["item"] != null))
                {
                    JToken cls = Class(book, (string)b["item"]["classId"]);
                    JObject d = new JObject { { "number", a["code"] + "_" + b["item"]["code"] }, { "name", a["name"] } };
                    if (BuiltIn.ContainsKey((string)cls["code"])) d[BuiltIn[(string)cls["code"]][1] + "Number"] = b["item"]["code"];
                    else { d["itemNumber"] = b["item"]["code"]; d["itemClassId"] = cls["id"]; }
                    foreach (string k in sums) d[k] = b[k];
                    items.Add(d);
                }
            }
            call.Json(new JObject { { "success", true }, { "items", items } });
        }

        static bool Under(JObject book, string code, string ancestor)
        {
            for (JToken a = book["accounts"].FirstOrDefault(x => (string)x["code"] == code); a != null; a = book["accounts"].FirstOrDefault(x => (string)x["code"] == (string)a["parent"]))
                if ((string)a["code"] == ancestor) return true;
            return false;
        }

        static List<JToken> Vouchers(Call call, JToken set, string start, string end)
        {
            return call.Stub.Data("book.json")["vouchers"].Where(v => (string)v["accountSet"] == (string)set["id"]
                && string.CompareOrdinal(((string)v["date"]).Substring(0, 7), start) >= 0 && string.CompareOrdinal(((string)v["date"]).Substring(0, 7), end) <= 0)
                .OrderBy(v => (string)v["date"]).ThenBy(v => (int)v["number"]).ToList();
        }

        /// <summary>Vouchers between two periods, paged; cell 13 is the maker.</summary>
        static void VoucherList(Call call)
        {
            JToken set = AccountSet(call);
            if (set == null) return;
            JObject book = call.Stub.Data("book.json");
            List<JToken> all = Vouchers(call, set, call.Param("startPeriod"), call.Param("endPeriod"));
            if (all.Count == 0) { Fail(call, "暂无查询结果"); return; }
            int page = Int(call, "page", 1), rows = Int(call, "rows", 20);
            call.Json(new JObject { { "success", true }, { "page", page }, { "total", (all.Count + rows - 1) / rows }, { "records", all.Count }, { "rows", new JArray(all.Skip((page - 1) * rows).Take(rows).Select(v =>
            {
                JToken e = v["entries"][0];
                return new JObject { { "id", v["id"] }, { "cell", new JArray(v["id"], v["date"], ((string)v["date"]).Substring(0, 7), v["word"], v["number"], v["word"] + "-" + v["number"], v["attachments"],
                    e["summary"], e["account"], book["accounts"].First(a => (string)a["code"] == (string)e["account"])["name"],
                    v["entries"].Sum(x => (decimal)x["debit"]), v["entries"].Sum(x => (decimal)x["credit"]), v["entries"].Count(), v["maker"]) } };
            })) } });
        }

        /// <summary>The entries of the vouchers between two periods as an xls sheet in the import template's columns.</summary>
        static void Export(Call call)
        {
            JToken set = AccountSet(call);
            if (set == null) return;
            JObject book = call.Stub.Data("book.json");
            List<string> head = new List<string> { "日期", "会计期间", "凭证字", "凭证号", "附件数", "分录序号", "摘要", "科目代码", "科目名称", "借方金额", "贷方金额" };
            head.AddRange(BuiltIn.Values.Select(b => b[2]));
            head.AddRange(new[] { "自定义辅助核算类别", "自定义辅助核算编码", "自定义辅助核算类别1", "自定义辅助核算编码1", "数量", "单价", "原币金额", "币别", "汇率" });
            HSSFWorkbook wb = new HSSFWorkbook();
            ISheet sheet = wb.CreateSheet("凭证");
            IRow hr = sheet.CreateRow(0);
            for (int j = 0; j < head.Count; j++) hr.CreateCell(j).SetCellValue(head[j]);
            int r = 0;
            foreach (JToken v in Vouchers(call, set, call.Param("startPeriod"), call.Param("endPeriod")))
            {
                int n = 0;
                foreach (JToken e in v["entries"])
                {
                    Dictionary<string, string> cells = new Dictionary<string, string>
                    {
                        { "日期", (string)v["date"] }, { "会计期间", ((string)v["date"]).Substring(0, 7) }, { "凭证字", (string)v["word"] }, { "凭证号", (string)v["number"] },
                        { "附件数", (string)v["attachments"] }, { "分录序号", (++n).ToString() }, { "摘要", (string)e["summary"] }, { "科目代码", (string)e["account"] },
                        { "科目名称", (string)book["accounts"].First(a => (string)a["code"] == (string)e["account"])["name"] },
                        { "借方金额", Money(e["debit"]) }, { "贷方金额", Money(e["credit"]) }, { "数量", (decimal)e["qty"] == 0 ? "" : (string)e["qty"] },
                        { "单价", (decimal)e["price"] == 0 ? "" : Money(e["price"]) }, { "原币金额", Money(e["fcurAmount"]) }, { "币别", (string)e["currency"] }, { "汇率", (string)e["rate"] }
                    };
                    string suffix = "";
                    foreach (JToken it in e["items"])
                    {
                        JToken cls = Class(book, (string)it["classId"]);
                        if (BuiltIn.ContainsKey((string)cls["code"])) cells[BuiltIn[(string)cls["code"]][2]] = (string)it["code"];
                        else
                        {
                            cells["自定义辅助核算类别" + suffix] = (string)cls["name"];
                            cells["自定义辅助核算编码" + suffix] = (string)it["code"];
                            suffix = "1";
                        }
                    }
                    IRow row = sheet.CreateRow(++r);
                    for (int j = 0; j < head.Count; j++) row.CreateCell(j).SetCellValue(cells.ContainsKey(head[j]) ? cells[head[j]] : "");
                }
            }
            using (MemoryStream ms = new MemoryStream())
            {
                wb.Write(ms);
                call.Bytes(ms.ToArray(), "application/vnd.ms-excel");
            }
        }

        static string Money(JToken v)
        {
            return ((decimal)v).ToString("#,##0.00", CultureInfo.InvariantCulture);
        }
    }
}
