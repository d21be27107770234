// Stand-in, not the real thing: replaces the online bookkeeping service that ZWY_V6_0_Class
// (008, through ZWY_V6_0_Http) exports from: the agency login, its organisation nodes and
// customers, the hops into a customer's account book (account url, auth response, user start,
// default.jsp) and the account book's data (item classes, accounts, items, currencies, balances,
// vouchers and their xlsx export). Everything is answered from stubs/book.json under /zwy.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security;
using System.Text;
using Newtonsoft.Json.Linq;

namespace StubServer
{
    public class ZwyRoutes : IRoutes
    {
        const string LoginCookie = "ZWYSID", AcctCookie = "ZWYACCT";

        // The service's own ids of the built-in item classes and the key its accounts, balances and
        // voucher export name each by; other classes in the book are the user's own classes.
        static readonly Dictionary<string, string[]> BuiltIn = new Dictionary<string, string[]>
        {
            { "customer", new[] { "1", "custom", "客户" } }, { "supplier", new[] { "5", "supplier", "供应商" } },
            { "employee", new[] { "2", "emp", "职员" } }, { "project", new[] { "3", "project", "项目" } },
            { "department", new[] { "6", "dept", "部门" } }, { "inventory", new[] { "4", "inventory", "存货" } }
        };

        public void Map(Stub stub)
        {
            stub.Map("/zwy/guanjia/login", Login);
            stub.Map("/zwy/guanjia/index", call => { JObject u = User(call); if (u != null) call.Text("<html><body>" + SecurityElement.Escape((string)u["name"]) + "</body></html>"); });
            stub.Map("/zwy/acctflow/selfnode", call =>
            {
                JObject u = User(call);
                if (u != null) call.Json(new JArray(((JArray)u["nodes"] ?? new JArray()).Select(n => new JObject { { "id", n["id"] }, { "nodeName", n["nodeName"] } })));
            });
            stub.Map("/zwy/acctflow/nodecustomer", NodeCustomer);
            stub.Map("/zwy/customer/accounturl", AccountUrl);
            stub.Map("/zwy/acct/handleAuthResponse.do", call =>
            {
                Dictionary<string, string> ticket = call.Stub.Session(call.Param("ticket"));
                if (ticket == null || !ticket.ContainsKey("accountSet")) { call.Text("授权无效", "text/plain", 401); return; }
                Dictionary<string, string> s = call.NewSession(AcctCookie);
                s["user"] = ticket["user"];
                s["accountSet"] = ticket["accountSet"];
                ticket.Remove("accountSet");
                call.Redirect(Origin(call) + "/zwy/acct/user/start");
            });
            stub.Map("/zwy/acct/user/start", call =>
            {
                Dictionary<string, string> s = call.Session(AcctCookie);
                if (s == null) { call.Text("未登录", "text/plain", 401); return; }
                s["started"] = "1";
                call.Redirect(Origin(call) + "/zwy/acct/default.jsp");
            });
            stub.Map("/zwy/acct/default.jsp", call =>
            {
                JObject set = AccountSet(call);
                if (set == null) return;
                call.Text("<html><head><script>\n"
                    + "var acctSystem = \"" + set["accountingSystemCode"] + "\";//会计制度\n"
                    + "var startPeriod = \"" + ((string)set["startPeriod"]).Replace("-", "") + "\";//启用期间\n"
                    + "var maxPeriod = \"" + ((string)set["maxPeriod"]).Replace("-", "") + "\";//最大记账日期\n"
                    + "</script></head><body>" + SecurityElement.Escape((string)set["name"]) + "</body></html>");
            });
            stub.Map("/zwy/acct/bs/itemClass", call =>
            {
                if (AccountSet(call) == null) return;
                JArray classes = (JArray)call.Stub.Data("book.json")["itemClasses"];
                call.Json(new JObject { { "items", new JArray(classes.Where(c => !BuiltIn.ContainsKey((string)c["code"])).Select(c => new JObject { { "id", c["id"] }, { "name", c["name"] } })) } });
            });
            stub.Map("/zwy/acct/gl/account", Accounts);
            stub.Map("/zwy/acct/bs/item", Items);
            stub.Map("/zwy/acct/bs/currency", call =>
            {
                if (AccountSet(call) == null) return;
                JArray cur = (JArray)call.Stub.Data("book.json")["currencies"];
                call.Json(new JObject { { "items", new JArray(cur.Select(c => new JObject { { "id", c["id"] }, { "number", c["code"] }, { "name", c["name"] }, { "rate", c["rate"] }, { "isBase", c["base"] } })) } });
            });
            stub.Map("/zwy/acct/balance/query", Balances);
            stub.Map("/zwy/acct/gl/voucher", Vouchers);
            stub.Map("/zwy/acct/gl/voucher/export", Export);
        }

        static string Origin(Call call)
        {
            return call.Req.Url.GetLeftPart(UriPartial.Authority);
        }

        /// <summary>The logged-in user of the agency session, or null after answering 401.</summary>
        static JObject User(Call call)
        {
            Dictionary<string, string> s = call.Session(LoginCookie);
            JObject u = s == null ? null : (JObject)call.Stub.Data("book.json")["users"].FirstOrDefault(x => (string)x["name"] == s["user"]);
            if (u == null) call.Text("未登录", "text/plain", 401);
            return u;
        }

        /// <summary>The account set of the started account-book session, or null after answering 401.</summary>
        static JObject AccountSet(Call call)
        {
            Dictionary<string, string> s = call.Session(AcctCookie);
            if (s == null || !s.ContainsKey("started")) { call.Text("未登录", "text/plain", 401); return null; }
            return (JObject)call.Stub.Data("book.json")["accountSets"].First(x => (string)x["id"] == s["accountSet"]);
        }

        static void Login(Call call)
        {
            JToken u = call.Stub.Data("book.json")["users"].FirstOrDefault(x => (string)x["name"] == call.Param("username"));
            if (u == null || (string)u["password"] != call.Param("password"))
            {
                call.Redirect(Origin(call) + "/zwy/guanjia/login.html?errorMsg=" + Uri.EscapeDataString("用户名或密码错误"));
                return;
            }
            call.NewSession(LoginCookie)["user"] = (string)u["name"];
            call.Redirect(Origin(call) + "/zwy/guanjia/index");
        }

        /// <summary>The customers (companies) of one node of the user, paged; isCreateAccount when one of its account sets is in use.</summary>
        static void NodeCustomer(Call call)
        {
            JObject u = User(call);
            if (u == null) return;
            JToken node = ((JArray)u["nodes"] ?? new JArray()).FirstOrDefault(n => (string)n["id"] == call.Param("nodeId"));
            if (node == null) { call.Text("节点不存在", "text/plain", 404); return; }
            JObject book = call.Stub.Data("book.json");
            List<JToken> all = node["companies"].Select(id => book["companies"].First(c => (string)c["id"] == (string)id)).ToList();
            int page = int.Parse(call.Param("page")), rows = int.Parse(call.Param("rows"));
            JArray items = new JArray(all.Skip((page - 1) * rows).Take(rows).Select(c => new JObject
            {
                { "id", c["id"] }, { "customerName", c["name"] }, { "taxNo", c["taxNumber"] },
                { "isCreateAccount", book["accountSets"].Any(a => (string)a["companyId"] == (string)c["id"] && !(bool)a["deleted"]) }
            }));
            call.Json(new JObject { { "items", items }, { "total", all.Count }, { "page", page }, { "lastPage", page * rows >= all.Count } });
        }

        /// <summary>Sends the browser to the auth address of the customer's account book with a one-time ticket.</summary>
        static void AccountUrl(Call call)
        {
            JObject u = User(call);
            if (u == null) return;
            string customer = call.Param("customerId");
            JToken set = call.Stub.Data("book.json")["accountSets"].FirstOrDefault(a => (string)a["companyId"] == customer && !(bool)a["deleted"]);
            if (set == null || !u["companies"].Any(c => (string)c == customer)) { call.Text("客户未建账", "text/plain", 404); return; }
            string ticket = call.Stub.NewSession();
            call.Stub.Session(ticket)["user"] = (string)u["name"];
            call.Stub.Session(ticket)["accountSet"] = (string)set["id"];
            call.Redirect(Origin(call) + "/zwy/acct/handleAuthResponse.do?ticket=" + ticket);
        }

        static void Accounts(Call call)
        {
            if (AccountSet(call) == null) return;
            JObject book = call.Stub.Data("book.json");
            JArray accounts = (JArray)book["accounts"];
            JArray items = new JArray();
            foreach (JToken a in accounts)
            {
                List<JToken> classes = a["itemClasses"].Select(id => book["itemClasses"].First(c => (string)c["id"] == (string)id)).ToList();
                JToken own = classes.FirstOrDefault(c => !BuiltIn.ContainsKey((string)c["code"]));
                JToken parent = accounts.FirstOrDefault(p => (string)p["code"] == (string)a["parent"]);
                JObject o = new JObject
                {
                    { "id", a["id"] }, { "number", a["code"] }, { "name", a["name"] }, { "classId", a["type"] },
                    { "level", a["level"] }, { "parentId", parent == null ? "0" : (string)parent["id"] }, { "dc", a["direction"] },
                    { "cur", a["currencies"] }, { "unit", a["unit"] }, { "isItem", classes.Count > 0 },
                    { "itemClassId", own == null ? "0" : (string)own["id"] }, { "itemClassName", own == null ? " " : (string)own["name"] }
                };
                foreach (KeyValuePair<string, string[]> b in BuiltIn) o[b.Value[1]] = classes.Any(c => (string)c["code"] == b.Key);
                items.Add(o);
            }
            call.Json(new JObject { { "items", items } });
        }

        /// <summary>The items of one class, by the service's class id, paged.</summary>
        static void Items(Call call)
        {
            if (AccountSet(call) == null) return;
            JObject book = call.Stub.Data("book.json");
            string type = call.Param("itemClassId");
            JToken cls = book["itemClasses"].FirstOrDefault(c => BuiltIn.ContainsKey((string)c["code"]) ? BuiltIn[(string)c["code"]][0] == type : (string)c["id"] == type);
            List<JToken> all = cls == null ? new List<JToken>() : book["items"].Where(i => (string)i["classId"] == (string)cls["id"]).ToList();
            int page = int.Parse(call.Param("page")), rows = int.Parse(call.Param("rows"));
            JArray items = new JArray();
            foreach (JToken i in all.Skip((page - 1) * rows).Take(rows))
            {
                JObject o = new JObject { { "id", i["id"] }, { "number", i["code"] }, { "name", i["name"] } };
                if (i["taxNumber"] != null) o["taxNo"] = i["taxNumber"];
                if (i["unit"] != null) o["unit"] = i["unit"];
                if (i["specification"] != null) o["spec"] = i["specification"];
                items.Add(o);
            }
            call.Json(new JObject { { "items", items }, { "total", all.Count } });
        }

        /// <summary>
        /// Opening balances (the account set's start period) of the accounts of one class in one
        /// currency: a row per account with a balance in it or under it, then a row per item
        /// (isItemWrited "1", number "account_item").
        /// </summary>
        static void Balances(Call call)
        {
            JObject set = AccountSet(call);
            if (set == null) return;
            JObject book = call.Stub.Data("book.json");
            string cur = call.Param("currency");
            List<JToken> bal = book["balances"].Where(b => (string)b["accountSet"] == (string)set["id"] && (string)b["period"] == (string)set["startPeriod"] && (string)b["currency"] == cur).ToList();
            string[] sums = { "beginDebit", "beginCredit", "yearDebit", "yearCredit", "qty", "fcur" };
            JArray items = new JArray();
            foreach (JToken a in book["accounts"].Where(x => (string)x["type"] == call.Param("classId")).OrderBy(x => (string)x["code"]))
            {
                string code = (string)a["code"];
                List<JToken> under = bal.Where(b => ((string)b["account"]).StartsWith(code)).ToList();
                if (under.Count == 0) continue;
                items.Add(Row(code, (string)a["name"], cur, sums, under, "0"));
                foreach (JToken b in under.Where(x => (string)x["account"] == code && x["item"] != null))
                {
                    JToken item = book["items"].First(i => (string)i["classId"] == (string)b["item"]["classId"] && (string)i["code"] == (string)b["item"]["code"]);
                    JToken cls = book["itemClasses"].First(c => (string)c["id"] == (string)item["classId"]);
                    JObject row = Row(code + "_" + item["code"], a["name"] + "_" + item["name"], cur, sums, new List<JToken> { b }, "1");
                    string key = BuiltIn.ContainsKey((string)cls["code"]) ? BuiltIn[(string)cls["code"]][1] : null;
                    if (key == null) { row["itemClassId"] = cls["id"]; row["itemNumber"] = item["code"]; }
                    else { row[key + "Id"] = item["id"]; row[key + "Number"] = item["code"]; }
                    items.Add(row);
                }
            }
            call.Json(new JObject { { "items", items } });
        }

        static JObject Row(string number, string name, string cur, string[] sums, List<JToken> bal, string isItem)
        {
            JObject row = new JObject { { "number", number }, { "name", name }, { "currency", cur }, { "isItemWrited", isItem } };
            foreach (string s in sums) row[s] = bal.Sum(b => (decimal)b[s]);
            foreach (string k in BuiltIn.Values.Select(v => v[1])) { row[k + "Id"] = "0"; row[k + "Number"] = ""; }
            row["itemClassId"] = "0";
            row["itemNumber"] = "";
            return row;
        }

        /// <summary>The vouchers of the account set between two yyyyMM periods, in date and number order.</summary>
        static List<JToken> PeriodVouchers(Call call, JObject set)
        {
            string begin = call.Param("beginPeriod"), end = call.Param("endPeriod");
            return call.Stub.Data("book.json")["vouchers"].Where(v => (string)v["accountSet"] == (string)set["id"])
                .Where(v => string.Compare(((string)v["date"]).Replace("-", "").Substring(0, 6), begin) >= 0 && string.Compare(((string)v["date"]).Replace("-", "").Substring(0, 6), end) <= 0)
                .OrderBy(v => (string)v["date"]).ThenBy(v => (int)v["number"]).ToList();
        }

        /// <summary>One page of the voucher list, a row per voucher whose cell 7 is its maker; an empty page is "no result".</summary>
        static void Vouchers(Call call)
        {
            JObject set = AccountSet(call);
            if (set == null) return;
            List<JToken> all = PeriodVouchers(call, set);
            int page = int.Parse(call.Param("page")), rows = int.Parse(call.Param("rows"));
            List<JToken> slice = all.Skip((page - 1) * rows).Take(rows).ToList();
            if (slice.Count == 0) { call.Json(new JObject { { "success", false }, { "msg", "暂无查询结果" } }); return; }
            JArray list = new JArray(slice.Select(v => new JObject
            {
                { "id", v["id"] },
                { "cell", new JArray(v["id"], v["date"], v["word"], v["number"], v["entries"][0]["summary"], v["entries"].Sum(e => (decimal)e["debit"]), v["entries"].Sum(e => (decimal)e["credit"]), v["maker"]) }
            }));
            call.Json(new JObject { { "total", all.Count }, { "page", page }, { "rows", list } });
        }

        /// <summary>All entries of the vouchers between the two periods as an xlsx sheet, a row per entry.</summary>
        static void Export(Call call)
        {
            JObject set = AccountSet(call);
            if (set == null) return;
            JObject book = call.Stub.Data("book.json");
            List<string> head = new List<string> { "日期", "凭证字", "凭证号", "附件数", "分录号", "摘要", "科目编码", "科目名称", "借方金额", "贷方金额", "币别", "汇率", "原币金额", "数量", "单价" };
            head.AddRange(BuiltIn.Values.Select(v => v[2]));
            head.Add("自定义辅助核算类别");
            head.Add("自定义辅助核算编码");
            List<string[]> sheet = new List<string[]> { head.ToArray() };
            foreach (JToken v in PeriodVouchers(call, set))
            {
                int n = 0;
                foreach (JToken e in v["entries"])
                {
                    string[] r = new string[head.Count];
                    JToken acc = book["accounts"].First(a => (string)a["code"] == (string)e["account"]);
                    string[] vals = { (string)v["date"], (string)v["word"], (string)v["number"], (string)v["attachments"], (++n).ToString(), (string)e["summary"], (string)e["account"], (string)acc["name"],
                        (string)e["debit"], (string)e["credit"], (string)e["currency"], (string)e["rate"], (string)e["fcurAmount"], (decimal)e["qty"] == 0 ? "" : (string)e["qty"], (decimal)e["price"] == 0 ? "" : (string)e["price"] };
                    vals.CopyTo(r, 0);
                    foreach (JToken it in e["items"])
                    {
                        string code = (string)book["itemClasses"].First(c => (string)c["id"] == (string)it["classId"])["code"];
                        if (BuiltIn.ContainsKey(code)) r[head.IndexOf(BuiltIn[code][2])] = (string)it["code"];
                        else
                        {
                            r[head.Count - 2] = (string)book["itemClasses"].First(c => (string)c["id"] == (string)it["classId"])["name"];
                            r[head.Count - 1] = (string)it["code"];
                        }
                    }
                    sheet.Add(r);
                }
            }
            call.Bytes(Xlsx(sheet), "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet");
        }

        /// <summary>A one-sheet xlsx workbook of text cells.</summary>
        static byte[] Xlsx(List<string[]> rows)
        {
            const string ns = "http://schemas.openxmlformats.org/", rel = ns + "officeDocument/2006/relationships";
            StringBuilder sb = new StringBuilder("<worksheet xmlns=\"" + ns + "spreadsheetml/2006/main\"><sheetData>");
            for (int i = 0; i < rows.Count; i++)
            {
                sb.Append("<row r=\"" + (i + 1) + "\">");
                for (int j = 0; j < rows[i].Length; j++)
                {
                    string col = (j >= 26 ? ((char)('A' + j / 26 - 1)).ToString() : "") + (char)('A' + j % 26);
                    if (!string.IsNullOrEmpty(rows[i][j])) sb.Append("<c r=\"" + col + (i + 1) + "\" t=\"inlineStr\"><is><t>" + SecurityElement.Escape(rows[i][j]) + "</t></is></c>");
                }
                sb.Append("</row>");
            }
            sb.Append("</sheetData></worksheet>");
            Dictionary<string, string> parts = new Dictionary<string, string>
            {
                { "[Content_Types].xml", "<Types xmlns=\"" + ns + "package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/>"
                    + "<Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/><Override PartName=\"/xl/worksheets/sheet1.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/></Types>" },
                { "_rels/.rels", "<Relationships xmlns=\"" + ns + "package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"" + rel + "/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>" },
                { "xl/workbook.xml", "<workbook xmlns=\"" + ns + "spreadsheetml/2006/main\" xmlns:r=\"" + rel + "\"><sheets><sheet name=\"凭证\" sheetId=\"1\" r:id=\"rId1\"/></sheets></workbook>" },
                { "xl/_rels/workbook.xml.rels", "<Relationships xmlns=\"" + ns + "package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"" + rel + "/worksheet\" Target=\"worksheets/sheet1.xml\"/></Relationships>" },
                { "xl/worksheets/sheet1.xml", sb.ToString() }
            };
            using (MemoryStream ms = new MemoryStream())
            {
                using (ZipArchive zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
                {
                    foreach (KeyValuePair<string, string> p in parts)
                    {
                        using (StreamWriter w = new StreamWriter(zip.CreateEntry(p.Key).Open(), new UTF8Encoding(false))) w.Write("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>" + p.Value);
                    }
                }
                return ms.ToArray();
            }
        }
    }
}
