/*
 * Runs the ExportAccountYQDZ plug-in end to end against an in-process stub server and checks its
 * results against the stub's book.json. Separate tests feed its ConvertYQDZ converters
 * hand-written JSON. Login needs a captcha: GetCaptcha stores a code in the server session, and
 * ShownCode reads it back through the plug-in's session cookie before Login is called. The plug-in
 * keeps static state that later calls read, such as TitleList and CurrAcc_LastPeriod. For that
 * reason the converter tests set TitleList themselves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using ExportAccountBase;
using ExportAccountYQDZ;
using Newtonsoft.Json.Linq;
using StubServer;
using Xunit;
using Plugin = ExportAccountYQDZ.ExportAccountYQDZ;

// One class: the plug-in keeps its session and lists in static fields, so these run one at a time.
public class YqdzTests
{
    /// <summary>
    /// One stub for the whole class, on a port found free at start-up.
    /// </summary>
    static readonly Stub stub = StubStart.OnFreePort();
    static readonly JObject book = stub.Data("book.json");

    public YqdzTests()
    {
        // Runs before every test, because xUnit builds a new instance for each one.
        ExportAccountYQDZHttp.BaseUrl = stub.BaseUrl + "/yqdz";
    }

    static Dictionary<string, string> Session()
    {
        // Finds the server-side session through the plug-in's YQDZSID cookie, so the plug-in must
        // already have made a request.
        return stub.Session(ExportAccountYQDZHttp.cookies["YQDZSID"].Value);
    }

    // Gets a captcha image and the code drawn in it (as a person reads it; here from the server's session).
    static string ShownCode(Plugin p)
    {
        Assert.True(p.GetCaptcha(out string err, out string image), err);
        // The first four bytes of a PNG file are its signature, so this checks that the base64
        // image really is a PNG.
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, Convert.FromBase64String(image).Take(4));
        return Session()["verCode"];
    }

    /// <summary>
    /// Drops the dash from a period, e.g. "2024-01" becomes "202401".
    /// </summary>
    static string P(JToken yyyyDashMM) => ((string)yyyyDashMM).Replace("-", "");
    /// <summary>
    /// An item's assistant type is the first character of its class's code.
    /// </summary>
    static string Kind(string classId) => ((string)book["itemClasses"].First(k => (string)k["id"] == classId)["code"]).Substring(0, 1);
    static decimal D(JToken t, string f) => (decimal)t[f];

    [Fact]
    public void WholeSequence_ReturnsTheStubsBook()
    {
        Plugin p = new Plugin();
        Assert.True(p.Login(out string err, "demo", "demo123", ShownCode(p)), err);
        Assert.True(p.GetCompanyList(out err, out var companies), err);
        Assert.True(p.GetCompanyAccountList(out err, out var accounts, ""), err);
        // Single also asserts that the book has exactly one set not marked deleted.
        JToken set = book["accountSets"].Single(a => !(bool)a["deleted"]);
        // month is the last two digits of the start period, e.g. "2024-01" gives "01". It is the
        // key used in every balance dictionary below.
        string id = (string)set["id"], month = P(set["startPeriod"]).Substring(4);
        // The deleted set is left out of the account list.
        Assert.Equal(new[] { id }, accounts.Keys);
        Assert.Equal((string)set["name"], accounts[id]);

        Assert.True(p.GetAccountSet(out err, out var sets, "", id), err);
        Assert.Equal(new[] { P(set["startPeriod"]), P(set["currentPeriod"]), (string)set["accountingSystem"] },
            new[] { sets[0].createPeriod, sets[0].currentPeriod, sets[0].systemAccount });
        // GetAccountSet also fills this static from the set's maxPeriod.
        Assert.Equal(P(set["maxPeriod"]), Plugin.CurrAcc_LastPeriod);
        Assert.True(p.GetAssistantType(out err, out var types, "", id), err);

        Assert.True(p.GetTitle(out err, out var titles, "", id), err);
        // Each title is compared as code + name + parent code + type name, with the type resolved
        // through accountTypes. Sorting removes any order dependence.
        Assert.Equal(book["accounts"].Select(a => (string)a["code"] + (string)a["name"] + (string)a["parent"]
                + book["accountTypes"].First(t => (string)t["code"] == (string)a["type"])["name"]).OrderBy(s => s),
            titles.Select(t => t.code + t.name + t.pCode + t.type).OrderBy(s => s));
        // Titles come parent first: account 1002 appears before its first child.
        Assert.True(titles.IndexOf(titles.First(t => t.code == "1002")) < titles.IndexOf(titles.First(t => t.pCode == "1002")));

        Assert.True(p.GetAssistant(out err, out var assistants, "", id), err);
        Assert.Equal(book["items"].Select(i => Kind((string)i["classId"]) + i["code"] + i["name"]).OrderBy(s => s),
            assistants.Select(a => a.assistantType + a.code + a.name).OrderBy(s => s));

        // Every title once, whichever reader gave it; each book balance on its side, with quantity and foreign amount.
        Assert.True(p.GetTitleBalance(out err, out var balances, "", id), err);
        // An exact sorted match means each title appears once, whichever reader produced it.
        Assert.Equal(book["accounts"].Select(a => (string)a["code"]).OrderBy(s => s), balances.Select(b => b.titleCode).OrderBy(s => s));
        JToken[] rows = book["balances"].Where(b => (string)b["accountSet"] == id && (string)b["period"] == (string)set["startPeriod"]).ToArray();
        foreach (JToken b in rows)
        {
            TitleBalance tb = balances.Single(x => x.titleCode == (string)b["account"]);
            // The side is chosen by a non-zero beginDebit. For example, beginDebit 0 and
            // beginCredit 50 means creditOpeningBalance[month] must be 50.
            bool debit = D(b, "beginDebit") != 0;
            Assert.Equal(debit ? D(b, "beginDebit") : D(b, "beginCredit"), decimal.Parse((debit ? tb.debitOpeningBalance : tb.creditOpeningBalance)[month]));
            if (D(b, "qty") != 0) Assert.Equal(D(b, "qty"), decimal.Parse(tb.quantityDebitOpeningBalance[month]));
            // The currency code and foreign amount are joined, e.g. "USD3", so both are checked in
            // one comparison.
            if (D(b, "fcur") != 0) Assert.Equal((string)b["currency"] + D(b, "fcur"), tb.fcurCode + decimal.Parse(tb.fcurDebitOpeningBalance[month]));
        }

        Assert.True(p.GetAssistantBalance(out err, out var assistantBalances, "", id), err);
        // Adding debit and credit assumes one of them is zero. Single over both dictionaries
        // asserts that exactly one side is filled. Unlike the title checks, this comparison
        // depends on order.
        Assert.Equal(rows.Where(b => b["item"] != null).Select(b => b["account"] + Kind((string)b["item"]["classId"]) + b["item"]["code"] + (D(b, "beginDebit") + D(b, "beginCredit"))),
            assistantBalances.Select(a => a.titleCode + a.assistantType + a.assistantCode + decimal.Parse(a.debitOpeningBalance.Concat(a.creditOpeningBalance).Single().Value)));

        Assert.True(p.GetDocs(out err, out var docs, "", id), err);
        // Each book entry becomes period + voucher number + account + amounts + item codes joined
        // by commas. The period is taken from the first seven characters of the voucher date. The
        // order must match too.
        Assert.Equal(book["vouchers"].Where(v => (string)v["accountSet"] == id).SelectMany(v => v["entries"].Select(e =>
                P(((string)v["date"]).Substring(0, 7)) + v["number"] + e["account"] + D(e, "debit") + "/" + D(e, "credit") + string.Join(",", e["items"].Select(i => i["code"])))),
            docs.Select(d => d.period + d.number + d.titleCode + decimal.Parse(d.debitAmount) + "/" + decimal.Parse(d.creditAmount) + d.assistantCode));
    }

    [Fact]
    public void WrongCaptcha_RefusedBeforeThePassword_UnknownAccount()
    {
        Plugin p = new Plugin();
        // Adding one modulo 10000 always gives a different four-digit code, e.g. "9999" becomes
        // "0000".
        string wrong = ((int.Parse(ShownCode(p)) + 1) % 10000).ToString("D4");
        Assert.False(p.Login(out string err, "demo", "demo123", wrong));
        Assert.Equal("验证码错误", err); // the code check's answer: the login was never asked
        // No user in the session shows that the password was never checked.
        Assert.False(Session().ContainsKey("user"));

        // Each login attempt needs a freshly fetched captcha.
        Assert.True(p.Login(out err, "demo", "demo123", ShownCode(p)), err);
        Assert.True(p.GetCompanyAccountList(out err, out var accounts, ""), err);
        // An unknown set id fails with the service's message.
        Assert.False(p.GetAccountSet(out err, out var sets, "", "no-such-set"));
        Assert.Equal("无此账套", err);
    }

    [Fact]
    public void ConvertToTitle_FlattensParentFirst()
    {
        List<Title> titles = new List<Title>();
        ConvertYQDZ.ConvertToTitle("1", JArray.Parse(@"[{code:'1',status:'1',useQuantity:true,children:[
            {code:'11',status:'0',children:[{code:'111',children:[]}]},{code:'12',children:[]}]},{code:'2',children:[]}]"), ref titles);
        ConvertYQDZ.ConvertToTitle("x", JArray.Parse("[{code:'9',children:[]}]"), ref titles);
        // Nodes are flattened depth first, each parent before its children. The second call
        // appends to the same list.
        Assert.Equal(new[] { "1", "11", "111", "12", "2", "9" }, titles.Select(t => t.code));
        // Type "1" is stored as its name, while the unrecognised type "x" stays as given.
        Assert.Equal(new[] { "资产", "资产", "x" }, new[] { titles[0].type, titles[4].type, titles[5].type });
        // status "1" and useQuantity true become "Y"; status "0" and a missing useQuantity become
        // "N".
        Assert.Equal(new[] { "Y", "N", "Y", "N" }, new[] { titles[0].status, titles[1].status, titles[0].useQuantity, titles[1].useQuantity });
    }

    [Fact]
    public void ConvertToTitleBalance_AllTree_SkipsCurrencyAndUnitNodesWithTheirChildren()
    {
        List<TitleBalance> b = new List<TitleBalance>();
        ConvertYQDZ.ConvertToTitleBalance("all", JArray.Parse(@"[{code:'1',fcurCode:'',direction:'1',openingBalance:{openingBalance:5,debitTotal:1},children:[
            {code:'11',fcurCode:'USD',direction:'1',children:[{code:'111',fcurCode:'',direction:'1',children:[]}]},
            {code:'12',fcurCode:'',unit:'箱',direction:'1',children:[]},
            {code:'13',fcurCode:'',direction:'-1',openingBalance:{openingBalance:7},children:[]}]}]"), ref b, "2024", "01");
        // In the "all" tree, a node with a currency code or a unit is dropped together with its
        // children: 11 takes 111 with it, and 12 goes.
        Assert.Equal(new[] { "1", "13" }, b.Select(x => x.titleCode));
        // direction "1" fills the debit side, with debitTotal as the year total; direction "-1"
        // fills the credit side. All values are keyed by the month passed in.
        Assert.Equal(new[] { "5", "1", "7" }, new[] { b[0].debitOpeningBalance["01"], b[0].debitYearTotalAmount["01"], b[1].creditOpeningBalance["01"] });
        Assert.Empty(b[1].debitOpeningBalance);
    }

    [Theory]
    [InlineData("quantity", "箱", "10")]
    [InlineData("quantityWithFcur", "箱", "10")]
    [InlineData("fcur", "", null)]
    [InlineData("other", null, null)]
    public void ConvertToTitleBalance_FlatReaderByType(string type, string unit, string quantity)
    {
        // The row has no currency code, so fcurCode comes from this static title list.
        Plugin.TitleList = new List<Title> { new Title { code = "1405", fcurCode = "USD" } };
        List<TitleBalance> b = new List<TitleBalance>();
        ConvertYQDZ.ConvertToTitleBalance(type, JArray.Parse(
            "[{accountTitleCode:'1405',direction:'-1',unit:'箱',openingBalance:2,openingBalanceQuantity:10,openingBalanceFcur:3}]"), ref b, "2024", "01");
        // An unknown reader type yields no row.
        if (unit == null) { Assert.Empty(b); return; }
        Assert.Equal(new[] { "1405", unit, "USD", "2", "3" }, new[] { b[0].titleCode, b[0].unit, b[0].fcurCode, b[0].creditOpeningBalance["01"], b[0].fcurCreditOpeningBalance["01"] });
        // Quantity is only filled for the quantity types; otherwise the month key is absent.
        Assert.Equal(quantity, b[0].quantityCreditOpeningBalance.GetValueOrDefault("01"));
        Assert.Empty(b[0].debitOpeningBalance);
    }

    [Fact]
    public void ConvertToDoc_OneRowPerEntry()
    {
        ConvertYQDZ.ConvertToDoc(JArray.Parse(@"[
            {accountDocument:{number:1,accountPeriod:'202401',makerName:'甲'},entryDtoList:[
                {assistantCode:'C1',fcurCode:'USD',accountEntry:{accountTitleCode:'1122',debitAmount:5,assistantType:'c'}},
                {accountEntry:{accountTitleCode:'5001',creditAmount:5}}]},
            {accountDocument:{number:2,accountPeriod:'202402'},entryDtoList:[{accountEntry:{accountTitleCode:'1001'}}]}]"), out List<Docs> docs);
        Assert.Equal(new[] { "1122", "5001", "1001" }, docs.Select(d => d.titleCode));
        // Each entry row carries its voucher's number, maker and period. The second voucher has no
        // maker, which adds nothing to the joined string.
        Assert.Equal(new[] { "1甲202401", "1甲202401", "2202402" }, docs.Select(d => d.number + d.makerName + d.period));
        // billNo is an empty string when the JSON has none.
        Assert.Equal(new[] { "C1", "USD", "c", "5", "" }, new[] { docs[0].assistantCode, docs[0].fcurCode, docs[0].assistantType, docs[0].debitAmount, docs[0].billNo });
    }

    [Fact]
    public void ConvertToAssistantBalance_OnlyRowsWithAnAssistantCode()
    {
        Plugin.TitleList = new List<Title>();
        List<AssistantBalance> ab = new List<AssistantBalance>();
        ConvertYQDZ.ConvertToAssistantBalance(JArray.Parse(@"[{accountTitleCode:'1122',assistantCode:'',direction:'1',openingBalance:9},
            {accountTitleCode:'1122',assistantType:'c',assistantCode:'C1',direction:'1',openingBalance:9,debitTotal:4},
            {accountTitleCode:'2202',assistantType:'s',assistantCode:'S1',direction:'-1',openingBalance:8,openingBalanceQuantity:2}]"), ref ab, "2024", "01");
        // The first row's empty assistantCode drops it.
        Assert.Equal(new[] { "cC1", "sS1" }, ab.Select(a => a.assistantType + a.assistantCode));
        Assert.Equal(new[] { "9", "4", "8", "2" }, new[] { ab[0].debitOpeningBalance["01"], ab[0].debitYearTotalAmount["01"], ab[1].creditOpeningBalance["01"], ab[1].quantityCreditOpeningBalance["01"] });
        // A credit-side row leaves the debit dictionary empty.
        Assert.Empty(ab[1].debitOpeningBalance);
    }
}
