/*
 * Drives ZWY_V6_0_Class against an in-process stub server and checks the rows it writes to its
 * SQLite store against the stub's book.json. All tests share one static stub and its book. Each
 * test instance points ZWY_V6_0_Http.BaseUrl at the stub's /zwy routes. Each test then calls Login
 * before any other step and reads the stored tables back through Table. The second test swaps stub
 * routes and puts the standard ones back in finally, so later tests see the normal replies even
 * when an assertion there fails.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using DataDll;
using DataUtils;
using ExportAccountBase;
using ExportAccountSaaS.AccountZWY_V6_0;
using Newtonsoft.Json.Linq;
using StubServer;
using Xunit;

// One class: ZWY_V6_0_Http keeps static state, so these run one at a time.
public class ZwyTests
{
    /// <summary>
    /// Started once for the class on a port found free at start-up. Every test talks to this same
    /// server.
    /// </summary>
    static readonly Stub stub = StubStart.OnFreePort();
    static readonly JObject book = stub.Data("book.json");

    public ZwyTests()
    {
        // xUnit builds a new instance for each test, so the static BaseUrl is reset to the stub
        // before every test body runs.
        ZWY_V6_0_Http.BaseUrl = stub.BaseUrl + "/zwy";
    }

    static List<DataRow> Table(string name)
    {
        string msg;
        // Reads back every row the export stored in the named table. The out message is not
        // checked here.
        DataTable dt = new SQLiteHelper(DataPublic.AppPath + "Data\\ZWY_V6_0_Class.dll", "").ExecuteQuery(CommandType.Text, "select * from " + name, out msg);
        return dt.Rows.Cast<DataRow>().ToList();
    }

    [Fact]
    public void Export_WholeSequence_StoresTheBook()
    {
        // The calls below run in the order the class expects: login first, then the company lists,
        // then each step for customer c1.
        ZWY_V6_0_Class p = new ZWY_V6_0_Class();
        string err;
        Dictionary<string, string> d;
        Assert.True(p.Login(out err, "demo", "demo123"), err);
        Assert.True(p.GetCompanyList(out err, out d), err);
        Assert.True(p.GetCompanyAccountList(out err, out d, ""), err);
        Assert.True(p.GetAccountSet(out err, out _, "", "c1"), err);
        Assert.True(p.GetAssistantType(out err, out _, "", "c1"), err);
        Assert.True(p.GetTitle(out err, out _, "", "c1"), err);
        Assert.True(p.GetAssistant(out err, out _, "", "c1"), err);
        Assert.True(p.GetTitleBalance(out err, out _, "", "c1"), err);
        Assert.True(p.GetAssistantBalance(out err, out _, "", "c1"), err);
        Assert.True(p.GetDocs(out err, out _, "", "c1"), err);

        // only customers with an account book in use; c2 has none
        Assert.Equal(new[] { "c1" }, Table("GetCompanyAccountList").Select(r => r["id"]));
        // Single also asserts that exactly one account set row was stored.
        DataRow set = Table("GetAccountSet").Single();
        Assert.Equal(new object[] { "小企业会计准则（2013年颁）", "202401", "202403" }, new[] { set["kjkm"], set["kssj"], set["dqsj"] });
        // Both sides are sorted, so only the set of names counts, not the order in which they were
        // stored.
        Assert.Equal(book["itemClasses"].Select(c => (string)c["name"]).OrderBy(x => x), Table("GetAssistantType").Select(r => (string)r["name"]).OrderBy(x => x));

        List<DataRow> title = Table("GetTitle");
        Assert.Equal(book["accounts"].Select(a => (string)a["code"]).OrderBy(x => x), title.Select(r => (string)r["number"]).OrderBy(x => x));
        // Single fails if an account code is missing or stored twice, so every lookup through acc
        // also checks uniqueness.
        Func<string, DataRow> acc = code => title.Single(r => (string)r["number"] == code);
        // A sub-account keeps its parent's code: 100202 points to 1002.
        Assert.Equal("1002", acc("100202")["parentId"]);
        // Several currencies on one account are joined with a comma.
        Assert.Equal("RMB,USD", acc("100202")["cur"]);
        Assert.Equal("6,2", acc("5602")["itemClassName"]);   // department, employee
        // An account without item classes stores an empty string, not null.
        Assert.Equal("", acc("1001")["itemClassName"]);

        List<DataRow> items = Table("GetAssistant");
        Assert.Equal(book["items"].Select(i => (string)i["code"]).OrderBy(x => x), items.Select(r => (string)r["number"]).OrderBy(x => x));
        Assert.Equal(new object[] { "4", "箱", "A4" }, new[] { "assistantType", "unit", "spec" }.Select(c => items.Single(r => (string)r["number"] == "G001")[c]));

        // every book balance is in the row of its account and currency, items in their own rows
        List<DataRow> bal = Table("GetTitleBalance"), ibal = Table("GetAssistantBalance");
        foreach (JToken b in book["balances"])
        {
            // isItemWrited "0" picks the account-level row; item balances are checked separately
            // in GetAssistantBalance.
            DataRow r = bal.Single(x => (string)x["number"] == (string)b["account"] && (string)x["fcurCode"] == (string)b["currency"] && (string)x["isItemWrited"] == "0");
            // Comparing debit minus credit lets a balance pass whichever side it is stored on.
            Assert.Equal((decimal)b["beginDebit"] - (decimal)b["beginCredit"], decimal.Parse((string)r["beginDebit"]) - decimal.Parse((string)r["beginCredit"]));
            if (b["item"] != null)
                Assert.Equal((string)b["item"]["code"], ibal.Single(x => (string)x["number"] == (string)b["account"])["assistantCode"]);
        }
        // With the per-balance lookups above, this count shows that no item balance was stored
        // beyond the book's.
        Assert.Equal(book["balances"].Count(b => b["item"] != null), ibal.Count);
        Assert.Equal("120000", bal.Single(x => (string)x["number"] == "1002" && (string)x["fcurCode"] == "RMB")["beginDebit"]);

        // a row per voucher entry; the first listed voucher's maker is stamped on all of them
        List<DataRow> docs = Table("GetDocs");
        Assert.Equal(book["vouchers"].Sum(v => v["entries"].Count()), docs.Count);
        Assert.All(docs, r => Assert.Equal("李会计", r["makerName"]));
        DataRow fee = docs.Single(r => (string)r["科目编码"] == "5602");
        // Read with the comment on 5602 above, 2 is employee and 6 is department, so E001 and D01
        // sit in the same positions as their types.
        Assert.Equal(new object[] { "800", "2,6", "E001,D01" }, new[] { fee["借方金额"], fee["assistantType"], fee["assistantCode"] });
        // The 1405 entry carries quantity 5 and unit price 200.
        Assert.Equal(new object[] { "5", "200" }, new[] { "数量", "单价" }.Select(c => docs.Single(r => (string)r["科目编码"] == "1405")[c]));

        // a period without vouchers is the "no result" reply that GetDocs steps over
        string msg;
        Assert.False(ZWY_V6_0_Http.gl_voucher("202501", "202512", 1, 100, out msg));
        Assert.Equal("暂无查询结果", msg);
    }

    [Fact]
    public void YearOfTwoListPages_EachEntryStoredOnce_ListlessReplyFails()
    {
        ZWY_V6_0_Class p = new ZWY_V6_0_Class();
        string err;
        Assert.True(p.Login(out err, "demo", "demo123"), err);
        Assert.True(p.GetAccountSet(out err, out _, "", "c1"), err);
        Assert.True(p.GetAssistantType(out err, out _, "", "c1"), err);
        // The stub is shared, so the route overrides below must be undone in finally.
        try
        {
            // the list reports 101 vouchers, two pages of 100, each page with its own maker
            stub.Map("/zwy/acct/gl/voucher", c => c.Json(c.Param("page") == "1" || c.Param("page") == "2"
                ? new JObject { { "total", 101 }, { "rows", new JArray(new JObject { { "cell", new JArray(0, 1, 2, 3, 4, 5, 6, "制单" + c.Param("page")) } }) } }
                : new JObject { { "success", false }, { "msg", "暂无查询结果" } }));
            // The two list pages announce 101 vouchers, yet the stored entry rows still equal the
            // book's entry count, so no entry is written twice.
            Assert.True(p.GetDocs(out err, out _, "", "c1"), err);
            Assert.Equal(book["vouchers"].Sum(v => v["entries"].Count()), Table("GetDocs").Count);

            stub.Map("/zwy/acct/gl/account", c => c.Json(new JObject()));
            // An empty JSON object for the account list makes GetTitle fail rather than store
            // nothing.
            Assert.False(p.GetTitle(out err, out _, "", "c1"));
            // The error is the exception's message. Comparing against a fresh exception's default
            // message keeps the check independent of the process's language.
            Assert.Equal(new NullReferenceException().Message, err);
        }
        finally
        {
            // Remaps the standard /zwy routes over the overrides.
            new ZwyRoutes().Map(stub);
        }
    }

    [Fact]
    public void Login_WrongPassword_RefusedWithServiceMessage()
    {
        ZWY_V6_0_Class p = new ZWY_V6_0_Class();
        string err;
        Assert.True(p.Login(out err, "demo", "demo123"), err);
        // A second login with a wrong password returns false and passes the service's own message
        // through err.
        Assert.False(p.Login(out err, "demo", "wrong"));
        Assert.Equal("用户名或密码错误", err);
        // the refused login holds no session, so the next step is refused too
        Assert.False(p.GetCompanyAccountList(out err, out _, ""));
    }
}
