using System;
using System.Data;
using System.IO;
using System.Linq;
using DataDll.DataPack;
using ExportAccountBRAMEREX;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace BRAMEREX.Tests
{
    // TestData holds the sample export (tab-separated GB2312 text, CRLF, no header row; KMYE quoted):
    // sample_book_2023_1.zip has the .TXT files of 2023 (start month 03), sample_years.zip holds
    // book_2022.zip (start month 01) and book_2023.zip.
    // Every import writes the same store, so every test that goes through the plug-in sits in this
    // one class and they run one after another.
    public class AccountBRAMEREXTests
    {
        // Login splits the whole path on "_", so the sample is named relative to the working folder.
        static string Sample(string name) => Path.GetRelativePath(Directory.GetCurrentDirectory(), Path.Combine(AppContext.BaseDirectory, "TestData", name));

        static DataRow[] Rows(string table) => new SaasSaveDB("AccountBRAMEREX").sqliteHelper.ExecuteQuery(CommandType.Text, "select * from " + table + " order by a0", out string msg).Select();

        static string[] Rows(string table, params string[] cols) => Rows(table).Select(r => string.Join("|", cols.Select(c => r[c]))).ToArray();

        // The host's order (shared/jobs.md); every step must return true.
        static void Import(string path)
        {
            var p = new AccountBRAMEREX();
            string e;
            Assert.True(p.Login(out e, path, "x"), e);
            Assert.True(p.GetCompanyList(out e, out _), e);
            Assert.True(p.GetCompanyAccountList(out e, out _, ""), e);
            Assert.True(p.GetAccountSet(out e, out _, "", ""), e);
            Assert.True(p.GetAssistantType(out e, out _, "", ""), e);
            Assert.True(p.GetTitle(out e, out _, "", ""), e);
            Assert.True(p.GetAssistant(out e, out _, "", ""), e);
            Assert.True(p.GetTitleBalance(out e, out _, "", ""), e);
            Assert.True(p.GetAssistantBalance(out e, out _, "", ""), e);
            Assert.True(p.GetDocs(out e, out _, "", ""), e);
        }

        [Fact]
        public void Imports_one_year_into_the_store()
        {
            Import(Sample("sample_book_2023_1.zip"));
            Assert.Equal(new[] { "2023" }, Rows("GetCompanyAccountList", "a8"));
            Assert.Equal(new[] { "202303" }, Rows("GetAccountSet", "a8"));
            Assert.Equal(new[] { "c|客户", "d|部门", "e|员工", "i|存货", "p|项目", "s|供应商" }, Rows("GetAssistantType", "a0", "a1"));
            // Levels 4-2-2 give the parent code; "单位" takes its letter from the auxiliary balance
            // (1122) or else from a voucher (2202); USD comes from the voucher of 100201.
            Assert.Equal(new[] { "1001||Y||", "1002||N||", "100201|1002|Y||USD", "1122||Y|c|", "1221||Y|e|", "1405||Y|i|",
                "2202||Y|s|", "2221||N||", "222101|2221|N||", "22210101|222101|Y||", "4001||Y||", "6001||Y||", "6602||Y|d|" },
                Rows("GetTitle", "a0", "pCode", "last", "a4", "fcurCode"));
            Assert.Equal(new[] { "c001|c||", "d01|d||", "e001|e||", "i001|i|500g|件", "p001|p||", "s001|s||" },
                Rows("GetAssistant", "a0", "a2", "specification", "unit"));
            // Only month 03 (the month of KMYE's first row); year totals from QCLJ or "0".
            Assert.Equal(new[] { "1001|03|2023||1|20000|18000", "100201|03|2023||1|0|0", "1122|03|2023||1|5000|4000",
                "1405|03|2023|件|1|0|0", "2202|03|2023||-1|0|0", "4001|03|2023||-1|0|0" },
                Rows("GetTitleBalance", "a0", "a15", "year", "unit", "kmfx", "debitYearTotalAmount", "creditYearTotalAmount"));
            Assert.Equal(new[] { "1122|c001|2023|5000|4000" }, Rows("GetAssistantBalance", "a0", "a2", "year", "debitYearTotalAmount", "creditYearTotalAmount"));
            Assert.Equal(8, Rows("GetDocs").Length);
        }

        [Fact]
        public void Imports_the_first_year_and_the_vouchers_of_every_year_from_a_zip_of_yearly_zips()
        {
            Import(Sample("sample_years.zip"));
            Assert.Equal(new[] { "202201" }, Rows("GetAccountSet", "a8"));
            Assert.Equal(new[] { "1001|2022", "4001|2022" }, Rows("GetTitleBalance", "a0", "year"));
            Assert.Equal(new[] { "2022", "2023" }, Rows("GetDocs", "a0").Select(d => d.Substring(0, 4)).Distinct());
            Assert.Equal(10, Rows("GetDocs").Length);
            // 2202 has no voucher in 2022: its supplier letter comes from a 2023 voucher.
            Assert.Equal(new[] { "2202|s" }, Rows("GetTitle", "a0", "a4").Where(t => t.StartsWith("2202")));
        }

        // The sample without the dropped files, with an empty file in place of `empty` and `lower`
        // named in lower case.
        static string Variant(string sample, string drop, string empty, string lower = "")
        {
            string path = Sample("broken_book_2023_1.zip");
            using (var zin = new ZipFile(Sample(sample)))
            using (var zout = new ZipOutputStream(File.Create(path)))
            {
                foreach (ZipEntry e in zin)
                {
                    if (drop.Contains(e.Name)) continue;
                    zout.PutNextEntry(new ZipEntry(e.Name == lower ? e.Name.ToLower() : e.Name));
                    if (e.Name != empty) zin.GetInputStream(e).CopyTo(zout);
                }
            }
            return path;
        }

        [Fact]
        public void Each_instance_keeps_its_own_upload_whose_file_names_may_be_in_lower_case()
        {
            var a = new AccountBRAMEREX();
            string e;
            Assert.True(a.Login(out e, Variant("sample_book_2023_1.zip", "", "", "KMYE.TXT"), "x"), e);
            Assert.True(new AccountBRAMEREX().Login(out e, Sample("sample_years.zip"), "x"), e);
            Assert.True(a.GetCompanyAccountList(out e, out _, "") && a.GetAccountSet(out e, out _, "", ""), e);
            Assert.Equal(new[] { "202303" }, Rows("GetAccountSet", "a8"));
        }

        [Theory]
        [InlineData("", "", "", "请先上传数据")]
        [InlineData("sample_book_2023_1.zip", "BMXX.TXT WLDW.TXT", "", "文件中缺少BMXX、WLDW")]
        [InlineData("sample_book_2023_1.zip", "", "KMYE.TXT", "上传数据中2023期初数据和凭证数据为空")]
        [InlineData("sample_years.zip", "", "book_2023.zip", "EOF in header")]
        public void Harmless_mistakes_come_back_in_errMsg(string sample, string drop, string empty, string message)
        {
            string path = sample == "" ? "" : Variant(sample, drop, empty);
            var p = new AccountBRAMEREX();
            string err;
            bool ok = p.Login(out err, path, "x") && p.GetCompanyAccountList(out err, out _, "") && p.GetAccountSet(out err, out _, "", "")
                && p.GetDocs(out err, out _, "", "");
            Assert.False(ok);
            Assert.Equal(message, err);
        }
    }
}
