/*
 * Feeds JSON shaped like the YiDaiZhang exports to YiDaiZhangConvert and checks the vouchers,
 * titles, monthly balances and assistants it builds. Balances land in per-month dictionaries keyed
 * by the two-digit month of the date passed in. ToTitleBalance2 is called again with a later month
 * and adds to the records already in the list rather than appending new ones. Voucher dates come
 * either as text or as epoch milliseconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ExportAccountBase;
using ExportAccountEDZ;
using Xunit;

namespace Converters.Tests
{
    public class YiDaiZhangTests
    {
        [Fact]
        public void ToDocs_orders_assistants_numbers_rows_per_voucher_and_reads_both_date_forms()
        {
            // The six dimensions are listed in reverse of the order the export keeps.
            string text = """
            {"totalCount":2,"result":[
             {"voucherDate":"2023-03-05","period":"3","voucherNo":"7","voucherType":"记","writtenPerson":"王","accessoryNo":"1","details":[
              {"glAccount":{"code":"1122"},"basePostedDr":"100","basePostedCr":"0","comments":"s","assistantAccounts":{
               "projectId":{"id":6,"no":"P6"},"employeeId":{"id":4,"no":"E4"},"vendorId":{"id":2,"no":"V2"},
               "custId":{"id":1,"no":"C1"},"departmentId":{"id":3,"no":"D3"},"productId":{"id":5,"no":"I5"}}},
              {"glAccount":{"code":"1002"},"basePostedDr":"0","basePostedCr":"100","assistantAccounts":{"custId":{"id":0,"no":"C0"}}}]},
             {"voucherDate":1700000000000,"period":"11","voucherNo":"8","details":[{"glAccount":{"code":"1001"}}]}]}
            """;
            List<Docs> list = new List<Docs>();
            YiDaiZhangConvert.ToDocs(text, ref list);

            // rowNum restarts at 1 for each voucher: two lines in voucher 7, then one line in
            // voucher 8.
            Assert.Equal(new[] { "1", "2", "1" }, list.Select(d => d.rowNum));
            // The dimensions map product to 005, department to 003, customer to 001, vendor to
            // 002, employee to 004 and project to 006. They come out in that order, not in the
            // JSON order.
            Assert.Equal("005,003,001,002,004,006", list[0].assistantType);
            Assert.Equal("I5,D3,C1,V2,E4,P6", list[0].assistantCode);
            // The second line's only assistant has id 0, and it adds neither a type nor a code.
            Assert.Equal(("", ""), (list[1].assistantType, list[1].assistantCode));
            Assert.Equal(("1122", "100", "7", "王"), (list[0].titleCode, list[0].debitAmount, list[0].number, list[0].makerName));
            Assert.Equal("2023-03-05", list[0].journalDate);
            // 1700000000000 ms is 2023-11-14 22:13:20 UTC, read as UTC+8 wall time.
            Assert.Equal("2023-11-15", list[2].journalDate);
        }

        /// <summary>
        /// A parent is the account whose treePath equals the child's path with its last segment
        /// removed. So 220201 at x^y^ gets 2202 at x^, even though x is no code. SUB is an unknown
        /// subTypeCode until a test replaces it.
        /// </summary>
        const string Titles = """
        [{"glAccountId":"a1","glAccountCode":"1001","glAccountName":"现金","treePath":"1001^","treeLevel":1,"subTypeCode":"zichan","drCrDirection":"1","isLeaf":false,"assistantTypes":[],"isAssistantAccount":"false"},
         {"glAccountId":"a2","glAccountCode":"100101","treePath":"1001^100101^","treeLevel":2,"subTypeCode":"zichan","isLeaf":true,"assistantTypes":[{"assistantAccountTypeNo":"001"},{"assistantAccountTypeNo":"003"}],"isAssistantAccount":"true"},
         {"glAccountId":"a3","glAccountCode":"2202","treePath":"x^","treeLevel":1,"subTypeCode":"fuzhai","assistantTypes":[],"isAssistantAccount":"false"},
         {"glAccountId":"a4","glAccountCode":"220201","treePath":"x^y^","treeLevel":2,"subTypeCode":"SUB","assistantTypes":[],"isAssistantAccount":"false"}]
        """;

        [Fact]
        public void ToTitle_finds_parents_from_treePath_and_fails_on_unknown_subTypeCode()
        {
            Assert.True(YiDaiZhangConvert.ToTitle(out string err, Titles.Replace("SUB", "fuzhai"), out List<Title> title, out List<string> assist));
            // Top-level rows get a null pCode rather than an empty string.
            Assert.Equal(new[] { null, "1001", null, "2202" }, title.Select(t => t.pCode));
            Assert.Equal(new[] { "资产", "资产", "负债", "负债" }, title.Select(t => t.type));
            // isLeaf false gives N and true gives Y.
            Assert.Equal(new[] { "N", "Y" }, title.Take(2).Select(t => t.last));
            Assert.Equal("001,003", title[1].assistantType);
            // assist collects the glAccountId of each row whose isAssistantAccount is true.
            Assert.Equal(new[] { "a2" }, assist);

            // A JSON boolean flag, and a top account without treePath ahead of a lookup by path.
            Assert.True(YiDaiZhangConvert.ToTitle(out err, Titles.Replace("SUB", "fuzhai").Replace("\"true\"", "true").Replace("\"treePath\":\"1001^\",", ""), out title, out assist));
            // The boolean true is read the same way as the string, and 2202 still finds its parent
            // 2202 for row 220201.
            Assert.Equal(("a2", "2202"), (assist.Single(), title[3].pCode));

            // An unknown subTypeCode makes the call return false with the message, though all four
            // rows are already in title.
            Assert.False(YiDaiZhangConvert.ToTitle(out err, Titles, out title, out assist));
            Assert.Equal("未知会计准则，对应科目类型失败", err);
            Assert.Equal(4, title.Count);
        }

        /// <summary>
        /// baseEndingBalance and endingQty fill the month's opening slots on the side given by
        /// drCrDirection: 1 for debit, -1 for credit. basePostedDr/Cr and postedDrQty/CrQty fill
        /// the year totals.
        /// </summary>
        const string Balances = """
        [{"glAccountCode":"1001","drCrDirection":"1","baseEndingBalance":"500","endingQty":"5","basePostedDr":"70","basePostedCr":"30","postedDrQty":"2","postedCrQty":"1","measuringUnit":"个"},
         {"glAccountCode":"2202","drCrDirection":"-1","baseEndingBalance":"80","endingQty":"0","basePostedDr":"0","basePostedCr":"80","postedDrQty":"0","postedCrQty":"0"}]
        """;

        [Fact]
        public void ToTitleBalance_puts_the_balance_on_its_side_and_ToTitleBalance2_merges_a_later_month()
        {
            List<TitleBalance> list = new List<TitleBalance>();
            YiDaiZhangConvert.ToTitleBalance(Balances, new DateTime(2023, 3, 1), ref list);
            // For March, 500 and quantity 5 go to debit with credit 0, 70 and 2 are the debit year
            // totals, and the unit is measuringUnit.
            Assert.Equal(("500", "0", "5", "70", "2", "个"), (list[0].debitOpeningBalance["03"], list[0].creditOpeningBalance["03"],
                list[0].quantityDebitOpeningBalance["03"], list[0].debitYearTotalAmount["03"], list[0].quantityDebitYearTotalAmount["03"], list[0].unit));
            Assert.Equal(("0", "80", "80"), (list[1].debitOpeningBalance["03"], list[1].creditOpeningBalance["03"], list[1].creditYearTotalAmount["03"]));

            // The April data changes 500 to 650 and postedDrQty 2 to 9. It merges into the same
            // two records under key 04.
            YiDaiZhangConvert.ToTitleBalance2(Balances.Replace("500", "650").Replace("\"2\"", "\"9\""), new DateTime(2023, 4, 1), ref list);
            Assert.Equal(2, list.Count);
            // The March values stay alongside April's.
            Assert.Equal(("500", "650"), (list[0].debitOpeningBalance["03"], list[0].debitOpeningBalance["04"]));
            Assert.Equal(("5", "9"), (list[0].quantityDebitOpeningBalance["04"], list[0].quantityDebitYearTotalAmount["04"]));
            Assert.Equal(("70", "30", "1", "80", "80"), (list[0].debitYearTotalAmount["04"], list[0].creditYearTotalAmount["04"],
                list[0].quantityCreditYearTotalAmount["04"], list[1].creditOpeningBalance["04"], list[1].creditYearTotalAmount["04"]));
        }

        [Fact]
        public void ToTitleBalance2_merges_a_later_month_into_the_record_it_added()
        {
            // The row carries both the Initial-style fields and the baseEndingBalance-style
            // fields.
            string row = """
            [{"glAccountCode":"1001","AsubCode":"1001 现金","drCrDirection":"1","Initial":"5","InitialFC":"0","InitialQut":"0","Debit":"1","DebitQut":"0","DebitFC":"0",
              "Credit":"0","CreditQut":"0","CreditFC":"0","baseEndingBalance":"6","endingQty":"0","basePostedDr":"1","basePostedCr":"0","postedDrQty":"0","postedCrQty":"0"}]
            """;
            List<TitleBalance> list = new List<TitleBalance>();
            YiDaiZhangConvert.ToTitleBalance2(row, new DateTime(2023, 3, 1), ref list);
            YiDaiZhangConvert.ToTitleBalance2(row, new DateTime(2023, 4, 1), ref list);
            // March reads 5, which only Initial holds, and April gives 6 in the same record. The
            // second call therefore finds the record the first call added instead of appending a
            // new one.
            Assert.Equal(("1001", "5", "6"), (list.Single().titleCode, list[0].debitOpeningBalance["03"], list[0].debitOpeningBalance["04"]));
        }

        [Fact]
        public void ToAssistantBalance_takes_the_code_from_the_last_row_and_skips_it()
        {
            // The last element holds the account code for all the rows before it and is not a
            // balance itself.
            string text = """
            {"data":[{"drCrDirection":"-1","baseEndingBalance":"40","basePostedDr":"5","relationDetail":{"a":{"type":"001","no":"C1"},"b":{"type":"006","no":"P1"}}},
                     {"drCrDirection":"1","baseEndingBalance":"10"},
                     {"glAccountCode":"1122","drCrDirection":"1","baseEndingBalance":"50"}]}
            """;
            List<AssistantBalance> list = new List<AssistantBalance>();
            YiDaiZhangConvert.ToAssistantBalance(text, new DateTime(2023, 3, 1), ref list);
            // Three elements give two balances, because the last element, which carries the code,
            // is skipped.
            Assert.Equal(2, list.Count);
            Assert.All(list, b => Assert.Equal("1122", b.titleCode));
            // drCrDirection -1 puts 40 on the credit side, and basePostedDr 5 is the debit year
            // total. The relationDetail entries join into 001,006 and C1,P1.
            Assert.Equal(("001,006", "C1,P1", "0", "40", "5"), (list[0].assistantType, list[0].assistantCode,
                list[0].debitOpeningBalance["03"], list[0].creditOpeningBalance["03"], list[0].debitYearTotalAmount["03"]));
            // Without relationDetail the code is empty, and direction 1 puts 10 on the debit side.
            Assert.Equal(("", "10"), (list[1].assistantCode, list[1].debitOpeningBalance["03"]));
        }

        [Fact]
        public void ToAssistant_reads_the_items_of_the_named_type()
        {
            List<Assistant> list = new List<Assistant>();
            // Only the array under the requested key 005 is read, and the 001 items are ignored.
            // The key becomes each item's assistantType.
            YiDaiZhangConvert.ToAssistant("""{"resultObj":{"005":[{"no":"I1","name":"钢材","specNo":"S","measureUnit":"吨"}],"001":[{"no":"C1"}]}}""", "005", ref list);
            Assert.Equal(("I1", "钢材", "005", "S", "吨"), (list.Single().code, list[0].name, list[0].assistantType, list[0].specification, list[0].unit));
        }
    }
}
