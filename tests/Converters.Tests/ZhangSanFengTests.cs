/*
 * Feeds JSON shaped like the ZhangSanFeng exports to ConvertZhangSanFeng and checks the Title,
 * Docs, Assistant and balance records it builds. The raw lookups it returns, ATitle for accounts
 * and AAssistant for assistants, are passed back into later conversions. Those conversions resolve
 * assistant ids, assistant types and units through them. Paged calls report through haiyou whether
 * more pages remain.
 */
extern alias zsf;
using System;
using System.Collections.Generic;
using System.Linq;
using ExportAccountBase;
using zsf::ExportAccountZSF;
using Xunit;

namespace Converters.Tests
{
    public class ZhangSanFengTests
    {
        const string G0 = "00000000-0000-0000-0000-000000000000";

        [Fact]
        public void ToAssistantType_reads_the_rows_into_both_lists()
        {
            // One row fills both outputs with the same id and name.
            ConvertZhangSanFeng.ToAssistantType("""{"data":[{"acid":"2","name":"客户"}]}""", out List<AssistantType> types, out List<AAType> aa);
            Assert.Equal(("2", "客户"), (types.Single().type, types[0].name));
            Assert.Equal(("2", "客户"), (aa.Single().acid, aa[0].name));
        }

        /// <summary>
        /// path lists the ancestor codes separated by commas and ends with the account's own code.
        /// GROUP is the group name that each test sets.
        /// </summary>
        const string Titles = """
        {"data":[{"path":"1001","level":1,"unit":"","isQty":false,"assistingCs":[],"deleted":false,"dc":true,"fullName":"现金","groupName":"资产","name":"现金","isLast":false,"fullNumber":"1001"},
                 {"path":"1001,100101","level":2,"unit":"","isQty":true,"assistingCs":[{"acId":"2"},{"acId":"4"}],"deleted":true,"dc":false,"groupName":"GROUP","name":"零钱","isLast":true,"fullNumber":"100101"}]}
        """;

        [Fact]
        public void ToTitle_takes_the_parent_from_the_path_and_fails_on_an_empty_group()
        {
            Assert.True(ConvertZhangSanFeng.ToTitle(out string err, Titles.Replace("GROUP", "资产"), out List<Title> title, out List<ATitle> atitle));
            // dc true gives direction 1, deleted false gives status Y, and isLast false gives N.
            // The row without quantity keeps an empty unit.
            Assert.Equal(("", "1", "Y", "N", "1", "现金", ""), (title[0].pCode, title[0].direction, title[0].status, title[0].last, title[0].level, title[0].fullName, title[0].unit));
            Title t = title[1];
            // The parent is the path segment before the last one, and the acIds join to 2,4. dc
            // false gives -1, deleted true gives N, and the quantity row with an empty unit gets
            // 空.
            Assert.Equal(("1001", "2,4", "-1", "N", "Y", "空", "Y", "100101"), (t.pCode, t.assistantType, t.direction, t.status, t.useQuantity, t.unit, t.last, t.code));
            // atitle keeps both raw rows for the balance conversions.
            Assert.Equal(2, atitle.Count);

            // An empty groupName cannot be mapped to an account type, so the call fails.
            Assert.False(ConvertZhangSanFeng.ToTitle(out err, Titles.Replace("GROUP", ""), out title, out atitle));
            Assert.Equal("未知会计准则，对应科目类型失败", err);
        }

        [Theory]
        [InlineData(1, true)]
        [InlineData(2, false)]
        public void ToDocs_looks_assistants_up_by_id_and_says_whether_pages_remain(int page, bool more)
        {
            // pageCount 2 means page 1 has more to come and page 2 does not.
            string text = """
            {"data":{"pageCount":2,"items":[{"maker":"王","attachments":"1","number":"7","groupName":"记","date":"2023-03-05T00:00:00","voucherEntries":[
              {"entryNo":1,"accountNumber":"1122","debit":"100","credit":"0","summary":"s","inventoryId":"G0","supplierId":"G0","customId":"c-1","projectId":"p-1","deptId":"G0","empId":"e-9"}]}]}}
            """.Replace("G0", G0);
            // Only c-1 and p-1 are listed, and the entry's other ids find no match and add
            // nothing. The list holds p-1 first, yet the result reads 2,4 and C1,P1, following the
            // entry's field order.
            List<AAssistant> assistants = new List<AAssistant> { new AAssistant { aid = "p-1", acid = "4", number = "P1" }, new AAssistant { aid = "c-1", acid = "2", number = "C1" } };
            List<Docs> list = new List<Docs>();
            ConvertZhangSanFeng.ToDocs(text, ref list, page, out bool haiyou, assistants);
            Assert.Equal(more, haiyou);
            // The time part of the date is dropped, rowNum is entryNo, and type is groupName.
            Assert.Equal(("2,4", "C1,P1", "2023-03-05", "1", "1122", "记"), (list.Single().assistantType, list[0].assistantCode, list[0].journalDate, list[0].rowNum, list[0].titleCode, list[0].type));
        }

        [Fact]
        public void ToDocs_fails_on_an_entry_it_cannot_read_instead_of_ending_the_paging()
        {
            List<Docs> list = new List<Docs>();
            // An entry with no fields throws instead of being read as the end of the data.
            Assert.Throws<NullReferenceException>(() => ConvertZhangSanFeng.ToDocs("""{"data":{"pageCount":2,"items":[{"date":"2023-03-05","voucherEntries":[{"entryNo":1}]}]}}""",
                ref list, 1, out _, new List<AAssistant>()));
        }

        [Fact]
        public void ToAssistant_counts_items_over_pages_and_marks_empty_stock_units()
        {
            string page1 = """{"data":{"itemCount":3,"items":[{"aid":"a1","acid":"5","number":"I1","name":"钢材","unit":""},{"aid":"a2","acid":"5","number":"I2","unit":"吨"}]}}""";
            string page2 = """{"data":{"itemCount":3,"items":[{"aid":"a3","acid":"5","number":"I3"}]}}""";
            List<Assistant> list = new List<Assistant>();
            List<AAssistant> found = new List<AAssistant>();
            // size is the running count of items read across pages. haiyou stays true while size
            // is below itemCount 3.
            int size = 0;
            // With the last argument true, I1's empty unit comes out as 空.
            ConvertZhangSanFeng.ToAssistant(page1, ref list, ref found, ref size, out bool haiyou, true);
            Assert.Equal((2, true), (size, haiyou));
            Assert.Equal(new[] { "空", "吨" }, list.Select(a => a.unit));
            Assert.Equal(("I1", "钢材", "5"), (list[0].code, list[0].name, list[0].assistantType));
            // The second call, with false, leaves I3's missing unit empty and brings size to 3, so
            // no page remains.
            ConvertZhangSanFeng.ToAssistant(page2, ref list, ref found, ref size, out haiyou, false);
            Assert.Equal((3, false, ""), (size, haiyou, list[2].unit));
            // found gathers the raw records of every page, in order.
            Assert.Equal(new[] { "a1", "a2", "a3" }, found.Select(a => a.aid));
        }

        [Fact]
        public void ToTitleBalance_and_ToAssistantBalance_split_the_rows_by_itemDetail()
        {
            // Rows with itemDetail false become title balances, and rows with true become
            // assistant balances. startYear and startPeriod give the year and the month key 03.
            string text = """
            {"data":{"startYear":2023,"startPeriod":3,"initialBalances":[
              {"itemDetail":false,"realFullNumber":"1001","dc":true,"beginBalance":100,"beginQTY":2,"ytdDebit":7,"ytdCredit":1},
              {"itemDetail":true,"realFullNumber":"1122","fullNumber":"1122_C1_P1","dc":false,"beginBalance":20,"inventoryId":"i-1"}]}}
            """;
            List<ATitle> titles = new List<ATitle> { new ATitle { fullNumber = "1001", unit = "元" }, new ATitle { fullNumber = "1122", assistingCs = new List<AssistingC> { new AssistingC { acId = "2" }, new AssistingC { acId = "4" } } } };
            List<AAssistant> assistants = new List<AAssistant> { new AAssistant { aid = "i-1", unit = "" } };
            List<TitleBalance> tb = new List<TitleBalance>();
            List<AssistantBalance> ab = new List<AssistantBalance>();
            // The unit for 1001 comes from its ATitle, and the assistant types for 1122 come from
            // its assistingCs.
            ConvertZhangSanFeng.ToTitleBalance(text, ref tb, titles);
            ConvertZhangSanFeng.ToAssistantBalance(text, ref ab, titles, assistants);

            TitleBalance t = tb.Single();
            // dc true puts 100 and quantity 2 on the debit side, with credit 0. ytdDebit and
            // ytdCredit are the year totals.
            Assert.Equal(("1001", "2023", "元", "100", "0", "2", "7", "1"), (t.titleCode, t.year, t.unit, t.debitOpeningBalance["03"], t.creditOpeningBalance["03"],
                t.quantityDebitOpeningBalance["03"], t.debitYearTotalAmount["03"], t.creditYearTotalAmount["03"]));
            AssistantBalance a = ab.Single();
            // fullNumber 1122_C1_P1 gives the codes C1,P1, and dc false puts 20 on the credit
            // side. Assistant i-1 has an empty unit, and the row's unit shows as 空.
            Assert.Equal(("1122", "2,4", "C1,P1", "空", "0", "20"), (a.titleCode, a.assistantType, a.assistantCode, a.unit, a.debitOpeningBalance["03"], a.creditOpeningBalance["03"]));
        }
    }
}
