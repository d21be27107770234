/*
 * Drives JDJDY_Class against a stub HTTP server that serves the book.json fixture. After each call
 * it reads back what was stored in the SaasSaveDB store named JDJDY_Class and compares it with the
 * fixture. The whole-sequence test checks companies, account sets, classes, accounts, items,
 * balances and voucher entries. The other tests swap single stub routes so the service refuses or
 * omits data, then restore the default routes. Class ids differ between the fixture and the store,
 * so they are matched through class names.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using DataDll.DataPack;
using ExportAccountSaaS.AccountJDJDY;
using Newtonsoft.Json.Linq;
using StubServer;
using Xunit;

// JDJDY_Http and JDJDY_Class keep static state, so the tests of this class run one by one.
public class JdjdyTests
{
    /// <summary>
    /// One stub serves every test, on a port chosen free at start-up.
    /// </summary>
    static readonly Stub stub = StubStart.OnFreePort();
    static readonly JObject book = stub.Data("book.json");

    public JdjdyTests()
    {
        // Each test instance points the static base URL back at the stub's /jdjdy routes.
        JDJDY_Http.BaseUrl = stub.BaseUrl + "/jdjdy";
    }

    static List<DataRow> Table(string name)
    {
        string msg;
        return new SaasSaveDB("JDJDY_Class").sqliteHelper.ExecuteQuery(CommandType.Text, "select * from " + name, out msg).Rows.Cast<DataRow>().ToList();
    }

    static string Set(IEnumerable<string> values)
    {
        // Gives an order-insensitive form of a value list: empty values are dropped and the rest
        // sorted ordinally and comma-joined, so "b","","a" gives "a,b".
        return string.Join(",", values.Where(v => v != "").OrderBy(v => v, StringComparer.Ordinal));
    }

    static decimal Num(object v)
    {
        // Stored amounts are text; parsing them as decimals makes "5" and "5.00" compare equal.
        return decimal.Parse((string)v, NumberStyles.Float, CultureInfo.InvariantCulture);
    }

    [Fact]
    public void Export_WholeSequence_StoresTheBook()
    {
        JDJDY_Class p = new JDJDY_Class();
        string err;
        Dictionary<string, string> d;
        // Each call returns false on failure with the reason in err, which Assert.True then shows
        // as its message.
        Assert.True(p.Login(out err, "demo", "demo123"), err);
        Assert.True(p.GetCompanyList(out err, out d), err);
        Assert.True(p.GetCompanyAccountList(out err, out d, "c1"), err);
        Assert.True(p.GetAccountSet(out err, out _, "c1", "a1"), err);
        Assert.True(p.GetAssistantType(out err, out _, "c1", "a1"), err);
        Assert.True(p.GetTitle(out err, out _, "c1", "a1"), err);
        Assert.True(p.GetAssistant(out err, out _, "c1", "a1"), err);
        Assert.True(p.GetTitleBalance(out err, out _, "c1", "a1"), err);
        Assert.True(p.GetAssistantBalance(out err, out _, "c1", "a1"), err);
        Assert.True(p.GetDocs(out err, out _, "c1", "a1"), err);

        // the expired service (c2) is dropped; the deleted account set (a2) is not offered
        JToken user = book["users"].Single(u => (string)u["name"] == "demo");
        // Expected companies are those listed for the demo user whose serviceEnd is still after
        // now.
        Assert.Equal(book["companies"].Where(c => user["companies"].Any(x => (string)x == (string)c["id"]) && DateTime.Parse((string)c["serviceEnd"]) > DateTime.Now).Select(c => (string)c["id"]),
            Table("GetCompanyList").Select(r => (string)r["id"]));
        // Expected account sets are those of c1 not marked deleted, in fixture order.
        Assert.Equal(book["accountSets"].Where(a => (string)a["companyId"] == "c1" && !(bool)a["deleted"]).Select(a => (string)a["id"]), Table("GetCompanyAccountList").Select(r => (string)r["acctId"]));
        JToken a1 = book["accountSets"].Single(a => (string)a["id"] == "a1");
        DataRow set = Table("GetAccountSet").Single();
        // kjkm only has to start with the fixture's accounting system text.
        Assert.StartsWith((string)a1["accountingSystem"], (string)set["kjkm"]);
        Assert.Equal(new object[] { a1["startPeriod"].ToString(), a1["maxPeriod"].ToString() }, new[] { set["kssj"], set["dqsj"] });

        // the plug-in's class ids, by name
        Dictionary<string, string> cls = Table("GetAssistantType").ToDictionary(r => (string)r["name"], r => (string)r["id"]);
        Assert.Equal(Set(book["itemClasses"].Select(c => (string)c["name"])), Set(cls.Keys));
        // Maps a fixture class id to the stored id by going through the class name.
        Func<JToken, string> clsId = id => cls[(string)book["itemClasses"].Single(c => (string)c["id"] == (string)id)["name"]];

        List<DataRow> title = Table("GetTitle");
        Assert.Equal(book["accounts"].Count(), title.Count);
        foreach (JToken a in book["accounts"])
        {
            DataRow r = title.Single(x => (string)x["number"] == (string)a["code"]);
            Assert.Equal((string)a["name"], r["name"]);
            // A top-level account, whose parent is empty, is stored with parentId "0".
            Assert.Equal((string)a["parent"] == "" ? "0" : (string)a["parent"], r["parentId"]);
            // isLast is N when any account names this one as its parent, and Y otherwise.
            Assert.Equal(book["accounts"].Any(c => (string)c["parent"] == (string)a["code"]) ? "N" : "Y", r["isLast"]);
            Assert.Equal(string.Join(",", a["currencies"]), r["cur"]);
            Assert.Equal(Set(a["itemClasses"].Select(clsId)), Set(((string)r["assistantType"]).Split(',')));
        }

        List<DataRow> items = Table("GetAssistant");
        Assert.Equal(book["items"].Count(), items.Count);
        foreach (JToken i in book["items"])
        {
            DataRow r = items.Single(x => (string)x["number"] == (string)i["code"]);
            // A missing unit or specification is stored as an empty string.
            Assert.Equal(new object[] { i["name"].ToString(), clsId(i["classId"]), (string)i["unit"] ?? "", (string)i["specification"] ?? "" }, new[] { r["name"], r["assistantType"], r["unit"], r["spec"] });
        }

        // each opening balance, per currency; an item balance is the account's row marked Y
        List<DataRow> bal = Table("GetTitleBalance");
        // Only a1's balances at its start period are expected in the store.
        foreach (JToken b in book["balances"].Where(b => (string)b["accountSet"] == "a1" && (string)b["period"] == (string)a1["startPeriod"]))
        {
            // A row is identified by account, currency, item flag and item code; an account-level
            // balance has isAssistant N and an empty assistantCode.
            DataRow r = bal.Single(x => (string)x["number"] == (string)b["account"] && (string)x["fcurCode"] == (string)b["currency"]
                && (string)x["isAssistant"] == (b["item"] == null ? "N" : "Y") && (string)x["assistantCode"] == (string)(b["item"]?["code"] ?? ""));
            Assert.Equal(b["item"] == null ? "" : clsId(b["item"]["classId"]), r["assistantType"]);
            Assert.Equal(new[] { (decimal)b["beginDebit"], (decimal)b["beginCredit"], (decimal)b["fcur"] }, new[] { "beginDebit", "beginCredit", "fcur" }.Select(c => Num(r[c])));
        }

        // a row per entry; the first voucher's maker stands for all
        List<JToken> vouchers = book["vouchers"].Where(v => (string)v["accountSet"] == "a1").OrderBy(v => (string)v["date"]).ToList();
        List<DataRow> docs = Table("GetDocs");
        // There is one stored row per voucher entry, summed over all of a1's vouchers.
        Assert.Equal(vouchers.Sum(v => v["entries"].Count()), docs.Count);
        foreach (JToken v in vouchers)
            foreach (JToken e in v["entries"])
            {
                // Each entry is found by its date, voucher number, summary and account code
                // columns.
                DataRow r = docs.Single(x => (string)x["日期"] == (string)v["date"] && (string)x["凭证号"] == (string)v["number"] && (string)x["摘要"] == (string)e["summary"] && (string)x["科目代码"] == (string)e["account"]);
                // The debit, credit and quantity columns are compared as decimals.
                Assert.Equal(new[] { (decimal)e["debit"], (decimal)e["credit"], (decimal)e["qty"] }, new[] { "借方金额", "贷方金额", "数量" }.Select(c => Num(r[c])));
                Assert.Equal(Set(e["items"].Select(i => (string)i["code"])), Set(((string)r["assistantCode"]).Split(',')));
                Assert.Equal(Set(e["items"].Select(i => clsId(i["classId"]))), Set(((string)r["assistantType"]).Split(',')));
                // Vouchers are sorted by their date text, so vouchers[0] is the earliest voucher
                // and its maker is expected on every row.
                Assert.Equal((string)vouchers[0]["maker"], r["makerName"]);
            }
    }

    [Fact]
    public void RefusedOrListlessReply_CallFailsWithItsMessage()
    {
        JDJDY_Class p = new JDJDY_Class();
        string err;
        Assert.True(p.Login(out err, "demo", "demo123"), err);
        Assert.True(p.GetCompanyAccountList(out err, out _, "c1"), err);
        Assert.True(p.GetAccountSet(out err, out _, "c1", "a1"), err);
        Assert.True(p.GetAssistantType(out err, out _, "c1", "a1"), err);
        // busy is a refusal that carries a message; bare reports success but has no list or page
        // fields.
        JObject busy = new JObject { { "success", false }, { "msg", "busy" } }, bare = new JObject { { "success", true } };
        try
        {
            // the first account type and item class refused, the others answered empty
            stub.Map("/jdjdy/gl/account", c => c.Json(c.Param("type") == "1" ? busy : new JObject { { "success", true }, { "items", new JArray() }, { "totalsize", 0 } }));
            stub.Map("/jdjdy/bs/item", c => c.Json(c.Param("itemClassId") == "1" ? busy : new JObject { { "success", true }, { "items", new JArray() }, { "page", 1 }, { "total", 1 } }));
            // One refused request fails the whole call, with the service's msg as err.
            Assert.False(p.GetTitle(out err, out _, "c1", "a1"));
            Assert.Equal("busy", err);
            Assert.False(p.GetAssistant(out err, out _, "c1", "a1"));
            Assert.Equal("busy", err);

            // a reply without the page markers or the list
            foreach (string path in new[] { "default.jsp", "bs/itemClass", "gl/account", "bs/item" }) stub.Map("/jdjdy/" + path, c => c.Json(bare));
            Func<bool>[] calls = { () => p.GetAccountSet(out err, out _, "c1", "a1"), () => p.GetAssistantType(out err, out _, "c1", "a1"),
                () => p.GetTitle(out err, out _, "c1", "a1"), () => p.GetAssistant(out err, out _, "c1", "a1") };
            foreach (Func<bool> call in calls)
            {
                Assert.False(call());
                // The missing fields lead to a null dereference, and err carries that exception's
                // standard message.
                Assert.Equal(new NullReferenceException().Message, err);
            }
        }
        finally
        {
            // Routes are re-mapped to the defaults even when an assert fails, because the stub is
            // shared by all tests.
            new JdjdyRoutes().Map(stub);
        }
    }

    [Fact]
    public void Login_WrongPassword_RefusedWithTheServiceMessage()
    {
        bool next = false;
        // Records whether any request reaches this route after the login attempt.
        stub.Map("/jdjdy/corp/current", c => { next = true; c.Json(new JObject()); });
        try
        {
            string err;
            Assert.False(new JDJDY_Class().Login(out err, "demo", "wrong"));
            Assert.Equal("账号或密码错误", err);
            // After a refused login, no request is made to corp/current.
            Assert.False(next);
        }
        finally
        {
            new JdjdyRoutes().Map(stub);
        }
    }
}
