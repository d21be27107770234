/*
 * Feeds fixed JSON shaped like the NingMengYun exports to ConvertNingMengYun and checks the Title,
 * Docs, Assistant and balance records it builds. Both formats are covered: the plain one with
 * upper-case keys, and the Pro one with camelCase keys nested under data. The converter reads
 * currency and assistant lookups from static lists on NingMengYunDz, NingMengYunCw and
 * NingMengYunCwJpro, so each test sets the lists it depends on before converting. Fields are
 * compared as strings, and balance amounts are keyed by the two-digit month of the date passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ExportAccountBase;
using ExportAccountZENTAVEL2;
using Xunit;

namespace Converters.Tests
{
    // The converter reads the plug-ins' static lists, so these tests share them and run in one class.
    public class NingMengYunTests
    {
        /// <summary>
        /// Currency ids in the fcid fields are looked up here: 1 gives USD and 2 gives EUR.
        /// </summary>
        static readonly List<CurrencyInfo> Currencies = new List<CurrencyInfo> { new CurrencyInfo { id = 1, name = "USD" }, new CurrencyInfo { id = 2, name = "EUR" } };

        // The Pro edition names the same fields in camelCase and nests them under data.
        static string Pro(string pascal, string key) =>
            "{\"data\":{\"" + key + "\":" + Regex.Replace(pascal, "\"([A-Z])(\\w*)\":", m => "\"" + m.Groups[1].Value.ToLower() + m.Groups[2].Value + "\":") + "}}";

        [Fact]
        public void ToAssistantType_reads_the_rows_into_both_lists()
        {
            // One row fills both outputs with the same type code and name.
            ConvertNingMengYun.ToAssistantType("""{"rows":[{"AA_TYPE":"c","AA_TYPE_NAME":"客户"}]}""", out List<AssistantType> types, out List<AAType> aa);
            Assert.Equal(("c", "客户"), (types.Single().type, types[0].name));
            Assert.Equal(("c", "客户"), (aa.Single().AA_TYPE, aa[0].AA_TYPE_NAME));
        }

        /// <summary>
        /// Parents are resolved only within a group. Row 20 in g2 names parent 10, which lives in
        /// g1, so its pCode stays empty. TYPE is an unknown account type until a test replaces it.
        /// </summary>
        const string Titles = """
        {"d":{"n":1,"g1":[{"Id":"10","Pid":"0","Co":"1002","AN":"银行存款","AT":"1","Dir":"1","S":"0","Q":"0","IsLeafNode":false,"FCIDS":"","ASCD":""},
                          {"Id":"11","Pid":"10","Co":"100201","AN":"美元户","AT":"1","Dir":"2","S":"1","Q":"1","MU":"个","IsLeafNode":true,"FCIDS":"1,3","ASCD":"c,s"}],
              "g2":[{"Id":"20","Pid":"10","Co":"2202","AN":"应付","AT":"TYPE","Dir":"2","S":"0","FCIDS":"","ASCD":""}]}}
        """;

        [Fact]
        public void ToTitle_resolves_parents_within_a_group_maps_currencies_and_fails_on_unknown_type()
        {
            // The static lists persist between tests. Here only the Dz list holds currencies, and
            // the Cw list is emptied.
            NingMengYunDz.CurrencyInfoList = Currencies;
            NingMengYunCw.CurrencyInfoList = new List<CurrencyInfo>();
            // AT 1 maps to 资产 and 2 to 负债. Dir 2 becomes direction -1, S 1 becomes status N, Q 1
            // turns on quantity, and FCIDS 1,3 gives USD.
            Assert.True(ConvertNingMengYun.ToTitle(out string err, Titles.Replace("TYPE", "2"), out List<Title> title));
            Assert.Equal(new[] { "", "1002", "" }, title.Select(t => t.pCode));
            Assert.Equal(new[] { "资产", "资产", "负债" }, title.Select(t => t.type));
            Title t1 = title[1];
            Assert.Equal(("USD", "Y", "c,s", "-1", "N", "Y", "Y"), (t1.fcurCode, t1.useFcur, t1.assistantType, t1.direction, t1.status, t1.useQuantity, t1.last));
            // With empty FCIDS the title does not use foreign currency, and S 0 gives status Y.
            Assert.Equal(("N", "1", "Y", "N"), (title[0].useFcur, title[0].direction, title[0].status, title[0].last));

            // The unreplaced TYPE fails the whole call with the message, yet all three rows are
            // already in the list.
            Assert.False(ConvertNingMengYun.ToTitle(out err, Titles, out title));
            Assert.Equal(("未知会计准则，对应科目类型失败", 3), (err, title.Count));
        }

        [Fact]
        public void ToTitlePro_reads_camelCase_titles_with_the_Pro_currencies()
        {
            // The Pro parser reads currencies from the CwJpro list, so fcIds 2 maps to EUR.
            NingMengYunCwJpro.CurrencyInfoList = Currencies;
            string text = """
            {"data":{"g":[{"asubId":"1","parentId":"0","asubCode":"1002","asubType":"1","direction":"1","status":"0","fcIds":"","aatypes":""},
                          {"asubId":"2","parentId":"1","asubCode":"100201","asubName":"欧元户","asubType":"1","direction":"2","status":"0","quantityAccounting":"1","fcIds":"2","aatypes":"c","isLeafNode":true}]}}
            """;
            Assert.True(ConvertNingMengYun.ToTitlePro(out string err, text, out List<Title> title));
            // parentId 1 is resolved to the code of asubId 1, so pCode is 1002.
            Assert.Equal(("1002", "EUR", "c", "-1", "Y", "欧元户"), (title[1].pCode, title[1].fcurCode, title[1].assistantType, title[1].direction, title[1].last, title[1].name));
        }

        [Fact]
        public void ToDocs_takes_the_title_assistant_type_before_the_line_one()
        {
            string text = """
            {"vouchers":[{"PREPARED_BY":"王","V_DATE":"2023-03-05","ATTACHMENTS":"","V_NUM":"7","VG_NAME":"记","voucherline":[
              {"ASUB_CODE":"1122","DEBIT":"100","CREDIT":"0","FC_AMOUNT":"15","FC_NAME":"USD","DESCRIPTION":"x","aaDetail":[{"AANum":"C1","AAType":"应收账款"},{"AANum":"P1","AAType":"p"}]},
              {"ASUB_CODE":"2202","DEBIT":"0","CREDIT":"100","aaDetail":[{"AANum":"S1","AAType":"应付账款"}]}]}]}
            """;
            List<Docs> list = new List<Docs>();
            ConvertNingMengYun.ToDocs(text, ref list, new List<Title> { new Title { code = "2202", assistantType = "s,p" } });
            // The first line's type is c, while its codes join both AANum values. The period is
            // the year and month of V_DATE, an empty ATTACHMENTS gives 0, and rowNum counts lines
            // within the voucher.
            Assert.Equal(("c", "C1,P1", "1", "202303", "2023-03-05", "0"), (list[0].assistantType, list[0].assistantCode, list[0].rowNum, list[0].period, list[0].journalDate, list[0].receiptNum));
            // FC_AMOUNT 15 sits on the debit side, matching DEBIT 100, and the credit side shows
            // 0.0.
            Assert.Equal(("15", "0.0", "USD"), (list[0].debitAmountF, list[0].creditAmountF, list[0].fcurCode));
            // The second line takes s,p from title 2202 even though its detail names only one
            // assistant.
            Assert.Equal(("s,p", "S1", "2"), (list[1].assistantType, list[1].assistantCode, list[1].rowNum));
        }

        [Fact]
        public void ToDocsPro_looks_assistants_up_by_id_and_skips_unknown_ones()
        {
            // The aaeId values are what the Pro vouchers' aacode field lists.
            NingMengYunCwJpro.AssistantInfoList = new List<AssistantInfo> { new AssistantInfo { aaeId = "5", aaType = "c", aaNum = "C1" }, new AssistantInfo { aaeId = "6", aaType = "p", aaNum = "P1" } };
            string text = """
            {"data":{"data":[{"approvedBy":"王","vdate":"2023-03-05","vnum":"7","vgName":"记","attachments":2,
              "voucherLines":[{"asubCode":"1122","debit":"10","credit":"0","aacode":"6,9,5"}]}]}}
            """;
            List<Docs> list = new List<Docs>();
            ConvertNingMengYun.ToDocsPro(text, ref list, new List<Title>());
            // aacode 6,9,5 works out as follows: 6 gives p/P1, 9 matches no aaeId and is skipped,
            // and 5 gives c/C1. Types and codes therefore follow the aacode order. The numeric
            // attachments value 2 becomes receiptNum 2.
            Assert.Equal(("p,c", "P1,C1", "1122", "2", "202303"), (list.Single().assistantType, list[0].assistantCode, list[0].titleCode, list[0].receiptNum, list[0].period));
        }

        [Fact]
        public void A_row_that_cannot_be_read_fails_the_conversion_instead_of_leaving_a_partial_list()
        {
            NingMengYunCwJpro.AssistantInfoList = new List<AssistantInfo>();
            List<Docs> docs = new List<Docs>();
            List<TitleBalance> tb = new List<TitleBalance>();
            List<AssistantBalance> ab = new List<AssistantBalance>();
            // An empty V_DATE cannot be parsed, and the exception reaches the caller instead of
            // the row being dropped.
            Assert.Throws<FormatException>(() => ConvertNingMengYun.ToDocs("""{"vouchers":[{"V_DATE":"","voucherline":[{"DEBIT":"1","CREDIT":"0","aaDetail":[]}]}]}""", ref docs, new List<Title>()));
            Assert.Throws<FormatException>(() => ConvertNingMengYun.ToDocsPro("""{"data":{"data":[{"vdate":"","voucherLines":[{"debit":"1","credit":"0"}]}]}}""", ref docs, new List<Title>()));
            // A non-numeric asubLevel throws in the same way.
            Assert.Throws<FormatException>(() => ConvertNingMengYun.ToTitleBalancePro("""{"data":{"items":[{"assistingAccounting":"0","asubLevel":"x"}]}}""", new DateTime(2023, 3, 1), ref tb));
            // With no items array under data, the Pro assistant balance throws
            // NullReferenceException.
            Assert.Throws<NullReferenceException>(() => ConvertNingMengYun.ToAssistantBalancePro("""{"data":{}}""", new DateTime(2023, 3, 1), ref ab, new List<Title>()));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ToAssistant_reads_flat_items(bool pro)
        {
            string rows = """[{"AaType":"i","AaName":"钢材","AaNum":"I1","Unit":"吨"}]""";
            List<Assistant> list = new List<Assistant>();
            // Both forms carry the same row. Pro lowers the first letter of each key and nests the
            // array under data.data, while the plain form renames the keys to upper snake case
            // under rows.
            if (pro) ConvertNingMengYun.ToAssistantPro(Pro(rows, "data"), ref list);
            else ConvertNingMengYun.ToAssistant("{\"rows\":" + rows.Replace("AaType", "AA_TYPE").Replace("AaName", "AA_NAME").Replace("AaNum", "AA_NUM").Replace("Unit", "UNIT") + "}", ref list);
            // Fields missing from the row come out as an empty specification and level 1.
            Assert.Equal(("I1", "钢材", "i", "吨", "", "1"), (list.Single().code, list[0].name, list[0].assistantType, list[0].unit, list[0].specification, list[0].assistantLevel));
        }

        /// <summary>
        /// Rows with AssistingAccounting 0 are account balances. Rows with 2 are assistant
        /// balances, whose AsubCode joins the account code and the assistant codes with
        /// underscores. 1002 is a level-1 row with the child 100201, while 2202 has only the
        /// assistant row 2202_S1 below it.
        /// </summary>
        const string Balances = """
        [{"AssistingAccounting":"0","AsubLevel":"1","AsubCode":"1002","Direction":"1","Initial":"100","Fcid":""},
         {"AssistingAccounting":"0","AsubLevel":"2","AsubCode":"100201","Direction":"2","Initial":"40","InitialQut":"4","Debit":"7","Fcid":"2"},
         {"AssistingAccounting":"2","AsubLevel":"2","AsubCode":"1122_C1_P1","AsubName":"应收账款_客户_项目","Direction":"1","Initial":"30","Fcid":"1"},
         {"AssistingAccounting":"2","AsubLevel":"2","AsubCode":"2202_S1","AsubName":"应付账款_甲","Direction":"2","Initial":"5","Fcid":""},
         {"AssistingAccounting":"0","AsubLevel":"1","AsubCode":"2202","Direction":"2","Initial":"5","Fcid":""}]
        """;

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ToTitleBalance_keeps_leaf_rows_only_and_ToAssistantBalance_takes_the_auxiliary_rows(bool pro)
        {
            // Dz's list is null here while Cw and CwJpro hold the currencies, and both forms still
            // resolve Fcid 1 and 2.
            NingMengYunDz.CurrencyInfoList = null;
            NingMengYunCw.CurrencyInfoList = Currencies;
            NingMengYunCwJpro.CurrencyInfoList = Currencies;
            DateTime dt = new DateTime(2023, 3, 1);
            List<TitleBalance> tb = new List<TitleBalance>();
            List<AssistantBalance> ab = new List<AssistantBalance>();
            List<Title> titles = new List<Title> { new Title { code = "1122", assistantType = "c,p" } };
            if (pro)
            {
                ConvertNingMengYun.ToTitleBalancePro(Pro(Balances, "items"), dt, ref tb);
                ConvertNingMengYun.ToAssistantBalancePro(Pro(Balances, "items"), dt, ref ab, titles);
            }
            else
            {
                ConvertNingMengYun.ToTitleBalance("{\"Items\":" + Balances + "}", dt, ref tb);
                ConvertNingMengYun.ToAssistantBalance("{\"Items\":" + Balances + "}", dt, ref ab, titles);
            }
            // 1002 is dropped because 100201 sits under it. 2202 is kept because its only child is
            // an assistant row.
            Assert.Equal(new[] { "100201", "2202" }, tb.Select(b => b.titleCode));
            // Direction 2 puts Initial 40 and InitialQut 4 on the credit side, with 0 on the debit
            // side. Debit 7 is the debit year total, Fcid 2 gives EUR, and the year comes from dt;
            // all of these sit under key 03.
            Assert.Equal(("0", "40", "4", "7", "EUR", "2023"), (tb[0].debitOpeningBalance["03"], tb[0].creditOpeningBalance["03"],
                tb[0].quantityCreditOpeningBalance["03"], tb[0].debitYearTotalAmount["03"], tb[0].fcurCode, tb[0].year));

            Assert.Equal(new[] { "1122", "2202" }, ab.Select(b => b.titleCode));
            // 1122_C1_P1 splits into title 1122 and the codes C1,P1. Its type c,p comes from the
            // titles list, and direction 1 puts 30 on the debit side.
            Assert.Equal(("c,p", "C1,P1", "30", "USD"), (ab[0].assistantType, ab[0].assistantCode, ab[0].debitOpeningBalance["03"], ab[0].fcurCode));
            // 2202 is not in the titles list, yet it still gets type s. Its direction 2 puts 5 on
            // the credit side and 0 on the debit side.
            Assert.Equal(("s", "S1", "5", "0"), (ab[1].assistantType, ab[1].assistantCode, ab[1].creditOpeningBalance["03"], ab[1].debitOpeningBalance["03"]));
        }
    }
}
