// Stand-in for the online bookkeeping service that the ExportAccountYQDZ plug-in (009) exports
// from, not the real thing: a captcha image whose code it chose and keeps in the session, the
// code check, the login, the customer (account set) list, the account-set calls, titles as trees,
// balances, assistants and vouchers, all under /yqdz and computed from stubs/book.json.
// Replies are {success, message, data}; periods are yyyyMM; direction "1" is debit, "-1" credit.
// Assistant kinds are named by the first letter of the item class's code (c s e d p i).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace StubServer
{
    public class YqdzRoutes : IRoutes
    {
        const string CookieName = "YQDZSID";
        static readonly Random random = new Random();

        public void Map(Stub stub)
        {
            stub.Map("/yqdz/authImage", c =>
            {
                string code = random.Next(10000).ToString("D4");
                c.NewSession(CookieName)["verCode"] = code;
                c.Bytes(CaptchaPng(code), "image/png");
            });
            stub.Map("/yqdz/checkVerCode", c =>
            {
                Dictionary<string, string> s = c.Session(CookieName);
                if (s == null || !s.ContainsKey("verCode")) { Fail(c, "验证码已失效"); return; }
                if (s["verCode"] != c.Param("verCode").Trim()) { Fail(c, "验证码错误"); return; }
                s["verified"] = "1";
                Ok(c, null);
            });
            stub.Map("/yqdz/doLogin", c =>
            {
                Dictionary<string, string> s = c.Session(CookieName);
                if (s == null || !s.ContainsKey("verified")) { Fail(c, "请先校验验证码"); return; }
                JToken user = c.Stub.Data("book.json")["users"].FirstOrDefault(u => (string)u["name"] == c.Param("username") && (string)u["password"] == c.Param("password"));
                if (user == null) { Fail(c, "用户名或密码错误"); return; }
                s["user"] = (string)user["name"];
                Ok(c, null);
            });
            stub.Map("/yqdz/queryCustomer", c =>
            {
                JObject book = c.Stub.Data("book.json");
                if (User(c, book) == null) return;
                Ok(c, new JArray(Sets(c, book).Select(a => new JObject
                {
                    ["accountSetId"] = a["id"],
                    ["accountStatus"] = (bool)a["deleted"] ? "0" : "1",
                    ["customerId"] = a["companyId"],
                    ["customerName"] = a["name"],
                    ["customerFullName"] = book["companies"].First(co => (string)co["id"] == (string)a["companyId"])["name"],
                    ["createPeriod"] = Period(a["startPeriod"]),
                    ["period"] = Period(a["currentPeriod"]),
                })));
            });
            stub.Map("/yqdz/session/accountSet", c =>
            {
                JObject book = c.Stub.Data("book.json");
                if (User(c, book) == null) return;
                if (c.Req.HttpMethod == "PUT")
                {
                    JToken a = Set(c, book, c.Param("accountSetId"));
                    if (a == null) return;
                    c.Session(CookieName)["accountSetId"] = (string)a["id"];
                    Ok(c, new JObject { ["createPeriod"] = Period(a["startPeriod"]), ["currentPeriod"] = Period(a["currentPeriod"]), ["lastPeriod"] = Period(a["maxPeriod"]) });
                }
                else
                {
                    string id;
                    c.Session(CookieName).TryGetValue("accountSetId", out id);
                    JToken a = Set(c, book, id);
                    if (a != null) Ok(c, Detail(a));
                }
            });
            stub.Map("/yqdz/accountSet", c => Answer(c, (book, a) => Detail(a)));
            stub.Map("/yqdz/assistant", c => Answer(c, (book, a) => new JArray(
                book["items"].Where(i => Kind(book, (string)i["classId"]) == c.Param("type")).Select(i =>
                {
                    JObject o = new JObject { ["code"] = i["code"], ["name"] = i["name"], ["fullName"] = i["name"], ["remark"] = "" };
                    if (i["taxNumber"] != null) o["taxpayerNum"] = i["taxNumber"];
                    if (i["unit"] != null) o["unit"] = i["unit"];
                    if (i["specification"] != null) o["specification"] = i["specification"];
                    return o;
                }))));
            stub.Map("/yqdz/title", c => Answer(c, (book, a) => new JArray(
                book["accounts"].Where(t => (string)t["parent"] == "" && (string)t["type"] == c.Param("type")).Select(t => TitleNode(book, t, "")))));
            stub.Map("/yqdz/titleBalance", c => Answer(c, (book, a) =>
            {
                string type = c.Param("type");
                List<JToken> rows = Balances(c, book, a);
                if (type == "all")
                    return new JArray(book["accounts"].Where(t => (string)t["parent"] == "").Select(t => BalanceNode(book, rows, t)));
                // Flat rows for titles kept in quantity, foreign currency, or both.
                bool q = type.StartsWith("quantity"), f = type != "quantity";
                return new JArray(book["accounts"].Where(t => ((string)t["unit"] != "") == q && (Fcur(book, t) != "") == f)
                    .Select(t => BalanceRow(book, rows.Where(b => ((string)b["account"]).StartsWith((string)t["code"])), t)));
            }));
            stub.Map("/yqdz/assistantBalance", c => Answer(c, (book, a) =>
            {
                // Per title with assistants: its total row (no assistant code), then a row per assistant.
                List<JToken> rows = Balances(c, book, a);
                JArray arr = new JArray();
                foreach (JToken t in book["accounts"].Where(t => t["itemClasses"].Any()))
                {
                    List<JToken> own = rows.Where(b => (string)b["account"] == (string)t["code"]).ToList();
                    JObject total = BalanceRow(book, own, t);
                    total["assistantType"] = string.Join(",", t["itemClasses"].Select(k => Kind(book, (string)k)));
                    total["assistantCode"] = "";
                    arr.Add(total);
                    foreach (JToken b in own.Where(b => b["item"] != null))
                    {
                        JObject row = BalanceRow(book, new[] { b }, t);
                        row["assistantType"] = Kind(book, (string)b["item"]["classId"]);
                        row["assistantCode"] = b["item"]["code"];
                        arr.Add(row);
                    }
                }
                return arr;
            }));
            stub.Map("/yqdz/accDocs", c => Answer(c, (book, a) => new JArray(
                book["vouchers"].Where(v => (string)v["accountSet"] == (string)a["id"] && Period(((string)v["date"]).Substring(0, 7)) == c.Param("period")).Select(v => new JObject
                {
                    ["accountDocument"] = new JObject
                    {
                        ["accountPeriod"] = c.Param("period"), ["journalDate"] = v["date"], ["type"] = v["word"],
                        ["number"] = v["number"], ["receiptNum"] = v["attachments"], ["makerName"] = v["maker"],
                    },
                    ["entryDtoList"] = new JArray(v["entries"].Select((e, n) =>
                    {
                        bool debit = (decimal)e["debit"] != 0;
                        return new JObject
                        {
                            ["assistantCode"] = string.Join(",", e["items"].Select(i => (string)i["code"])),
                            ["fcurCode"] = Base(book, (string)e["currency"]) ? "" : (string)e["currency"],
                            ["accountEntry"] = new JObject
                            {
                                ["rowNum"] = n + 1, ["summary"] = e["summary"], ["accountTitleCode"] = e["account"],
                                ["assistantType"] = string.Join(",", e["items"].Select(i => Kind(book, (string)i["classId"]))),
                                ["debitAmount"] = e["debit"], ["creditAmount"] = e["credit"],
                                ["debitAmountQ"] = debit ? e["qty"] : 0, ["creditAmountQ"] = debit ? 0 : e["qty"],
                                ["debitAmountF"] = debit ? e["fcurAmount"] : 0, ["creditAmountF"] = debit ? 0 : e["fcurAmount"],
                                ["unitPrice"] = e["price"], ["exchangeRate"] = e["rate"],
                            },
                        };
                    })),
                }))));
        }

        static void Ok(Call c, JToken data)
        {
            c.Json(new JObject { ["success"] = true, ["message"] = "", ["data"] = data });
        }

        static void Fail(Call c, string message)
        {
            c.Json(new JObject { ["success"] = false, ["message"] = message, ["data"] = null });
        }

        /// <summary>The logged-in user's book entry, or null after a "not logged in" reply.</summary>
        static JToken User(Call c, JObject book)
        {
            Dictionary<string, string> s = c.Session(CookieName);
            string name;
            JToken user = s != null && s.TryGetValue("user", out name) ? book["users"].FirstOrDefault(u => (string)u["name"] == name) : null;
            if (user == null) Fail(c, "未登录");
            return user;
        }

        static IEnumerable<JToken> Sets(Call c, JObject book)
        {
            JToken user = book["users"].First(u => (string)u["name"] == c.Session(CookieName)["user"]);
            return book["accountSets"].Where(a => user["companies"].Any(co => (string)co == (string)a["companyId"]));
        }

        /// <summary>The user's account set of that id, or null after a "no such set" reply.</summary>
        static JToken Set(Call c, JObject book, string id)
        {
            JToken a = Sets(c, book).FirstOrDefault(s => (string)s["id"] == id);
            if (a == null) Fail(c, "无此账套");
            return a;
        }

        /// <summary>Answers a call on the account set named by accountSetId for a logged-in user.</summary>
        static void Answer(Call c, Func<JObject, JToken, JToken> reply)
        {
            JObject book = c.Stub.Data("book.json");
            if (User(c, book) == null) return;
            JToken a = Set(c, book, c.Param("accountSetId"));
            if (a != null) Ok(c, reply(book, a));
        }

        static JObject Detail(JToken a)
        {
            return new JObject
            {
                ["customerName"] = a["name"], ["createPeriod"] = Period(a["startPeriod"]), ["currentPeriod"] = Period(a["currentPeriod"]),
                ["lastPeriod"] = Period(a["maxPeriod"]), ["remark"] = a["remark"] ?? "", ["systemAccountName"] = a["accountingSystem"],
            };
        }

        static string Period(JToken yyyyDashMM)
        {
            return ((string)yyyyDashMM).Replace("-", "");
        }

        static string Kind(JObject book, string classId)
        {
            return ((string)book["itemClasses"].First(k => (string)k["id"] == classId)["code"]).Substring(0, 1);
        }

        static bool Base(JObject book, string currency)
        {
            return book["currencies"].Any(x => (string)x["code"] == currency && (bool)x["base"]);
        }

        static string Fcur(JObject book, JToken title)
        {
            return title["currencies"].Select(x => (string)x).FirstOrDefault(x => !Base(book, x)) ?? "";
        }

        static string Direction(JToken title)
        {
            return (string)title["direction"] == "借" ? "1" : "-1";
        }

        static JObject TitleNode(JObject book, JToken t, string parentFullName)
        {
            string fullName = parentFullName == "" ? (string)t["name"] : parentFullName + "_" + t["name"];
            JToken[] children = book["accounts"].Where(x => (string)x["parent"] == (string)t["code"]).ToArray();
            return new JObject
            {
                ["code"] = t["code"], ["name"] = t["name"], ["fullName"] = fullName, ["pCode"] = t["parent"], ["level"] = t["level"],
                ["direction"] = Direction(t), ["status"] = "1", ["remark"] = "",
                ["assistantType"] = string.Join(",", t["itemClasses"].Select(k => Kind(book, (string)k))),
                ["fcurCode"] = Fcur(book, t), ["useFcur"] = Fcur(book, t) != "",
                ["unit"] = t["unit"], ["useQuantity"] = (string)t["unit"] != "", ["last"] = children.Length == 0,
                ["children"] = new JArray(children.Select(x => TitleNode(book, x, fullName))),
            };
        }

        /// <summary>The book's balance rows of the set for the period asked.</summary>
        static List<JToken> Balances(Call c, JObject book, JToken a)
        {
            return book["balances"].Where(b => (string)b["accountSet"] == (string)a["id"] && Period(b["period"]) == c.Param("period")).ToList();
        }

        static decimal Sum(IEnumerable<JToken> rows, string field)
        {
            return rows.Sum(b => (decimal)b[field]);
        }

        /// <summary>
        /// A flat balance row of the title over the given book rows, signed by its direction; the
        /// quantity only for a title with a unit, the foreign amount only for one in a foreign currency.
        /// </summary>
        static JObject BalanceRow(JObject book, IEnumerable<JToken> rows, JToken t)
        {
            int sign = Direction(t) == "1" ? 1 : -1;
            JObject row = new JObject
            {
                ["accountTitleCode"] = t["code"], ["direction"] = Direction(t), ["unit"] = t["unit"],
                ["openingBalance"] = sign * (Sum(rows, "beginDebit") - Sum(rows, "beginCredit")),
                ["debitTotal"] = Sum(rows, "yearDebit"), ["creditTotal"] = Sum(rows, "yearCredit"),
            };
            if ((string)t["unit"] != "") row["openingBalanceQuantity"] = sign * Sum(rows, "qty");
            if (Fcur(book, t) != "") row["openingBalanceFcur"] = sign * Sum(rows, "fcur");
            return row;
        }

        /// <summary>A node of the "all" balance tree: the title's own fields, its amounts under openingBalance, its children.</summary>
        static JObject BalanceNode(JObject book, List<JToken> rows, JToken t)
        {
            JObject row = BalanceRow(book, rows.Where(b => ((string)b["account"]).StartsWith((string)t["code"])), t);
            return new JObject
            {
                ["code"] = t["code"], ["name"] = t["name"], ["direction"] = row["direction"], ["unit"] = t["unit"], ["fcurCode"] = Fcur(book, t),
                ["openingBalance"] = new JObject { ["openingBalance"] = row["openingBalance"], ["debitTotal"] = row["debitTotal"], ["creditTotal"] = row["creditTotal"] },
                ["children"] = new JArray(book["accounts"].Where(x => (string)x["parent"] == (string)t["code"]).Select(x => BalanceNode(book, rows, x))),
            };
        }

        /// <summary>The code drawn as a grayscale PNG: a 3x5 digit font, each cell a 7-pixel block.</summary>
        static byte[] CaptchaPng(string code)
        {
            string[] font = { "111101101101111", "010110010010111", "111001111100111", "111001111001111", "101101111001001",
                              "111100111001111", "111100111101111", "111001001001001", "111101111101111", "111101111001111" };
            const int cell = 7, margin = 10;
            int w = margin * 2 + code.Length * 4 * cell - cell, h = margin * 2 + 5 * cell;
            byte[] raw = new byte[(w + 1) * h];
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    int cx = (x - margin) / cell, cy = (y - margin) / cell, d = cx / 4;
                    bool ink = x >= margin && y >= margin && cy < 5 && d < code.Length && cx % 4 < 3
                        && font[code[d] - '0'][cy * 3 + cx % 4] == '1';
                    raw[y * (w + 1) + 1 + x] = (byte)(ink ? 30 : 235);
                }
            }
            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            Chunk(png, "IHDR", new byte[] { (byte)(w >> 24), (byte)(w >> 16), (byte)(w >> 8), (byte)w, (byte)(h >> 24), (byte)(h >> 16), (byte)(h >> 8), (byte)h, 8, 0, 0, 0, 0 });
            MemoryStream z = new MemoryStream();
            using (ZLibStream zs = new ZLibStream(z, CompressionLevel.Optimal, true)) zs.Write(raw, 0, raw.Length);
            Chunk(png, "IDAT", z.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            byte[] body = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            uint crc = 0xFFFFFFFF;
            foreach (byte b in body)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320 & (uint)-(int)(crc & 1));
            }
            crc = ~crc;
            byte[] len = { (byte)(data.Length >> 24), (byte)(data.Length >> 16), (byte)(data.Length >> 8), (byte)data.Length };
            byte[] end = { (byte)(crc >> 24), (byte)(crc >> 16), (byte)(crc >> 8), (byte)crc };
            s.Write(len, 0, 4);
            s.Write(body, 0, body.Length);
            s.Write(end, 0, 4);
        }
    }
}
