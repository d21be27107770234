/*
 * Tests the Excel template import and the Excel readers against workbooks built in memory with
 * NPOI, in both xlsx and xls form. ExcelTemplate_Http.ExcelRead turns each sheet into a DataTable.
 * Check then runs the validation steps in import order, passing the code levels from the setup
 * sheet to the account check and the setup's year-month to the voucher check. These steps also
 * rewrite values in the tables. Rule tests change cells in a valid template and expect the first
 * broken rule's message, and ExcelOpt and NPOIOPCReader are read directly.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using ExportAccountSaaS;
using ExportAccountSaaS.AccountExcelTemplate;
using NPOI.HSSF.UserModel;
using NPOI.OpenXml4Net.OPC;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;

public class ExcelTests
{
    /// <summary>A cell line of n columns: head's "|"-separated cells from column 0, then the given columns.</summary>
    static string Row(int n, string head, params (int col, string v)[] more)
    {
        // Unset columns stay null, which string.Join writes as empty cells.
        string[] c = new string[n];
        head.Split('|').CopyTo(c, 0);
        // Each extra pair overwrites one column by index. On the balance sheet, columns 12 to 14
        // are the opening debit quantity, original amount and home amount, so (14, "5000") fills
        // the opening debit home amount.
        foreach (var m in more) c[m.col] = m.v;
        return string.Join("|", c);
    }

    /// <summary>
    /// On the balance sheet a title row is followed by a two-row caption, where each group name
    /// over three blank-headed cells combines with the second row into names such as 期初借方_本币金额. On
    /// the auxiliary sheet the blank row ends reading, so 丙公司 is never read. The voucher sheet has
    /// a title, a blank row and a header, then two lines of one voucher; the first has a short
    /// date, an empty type and entry number 2.
    /// </summary>
    static readonly (string name, string[] rows)[] Template =
    {
        ("账套设置", new[] { "项目|值", "*客户名称|示例公司", "税号|", "*建账年月|2024年1月", "科目编码设置|4-2-2" }),
        ("科目余额表", new[] { "科目余额表",
            "*科目编码|*科目名称|*科目类别|*科目方向|数量核算|外币核算|客户编码|供应商编码|部门编码|员工编码|项目编码|存货编码|期初借方|||期初贷方|||借方本年累计|||贷方本年累计||",
            new string('|', 12) + string.Join("|", Enumerable.Repeat("数量|原币金额|本币金额", 4)),
            Row(24, "1002|银行存款|资产|借", (14, "5000")), Row(24, "100201|工商银行|资产|借", (14, "5000")),
            Row(24, "1122|应收账款|资产|借", (6, "001"), (14, "3000")), Row(24, "6001|主营业务收入|损益|贷") }),
        ("辅助核算", new[] { "辅助核算", "*辅助核算类型|*辅助编码|*辅助名称|税号|计量单位", "客户|001|甲公司||", "供应商|002|乙公司|91110000MA0000001A|", "", "客户|003|丙公司||" }),
        ("凭证", new[] { "凭证", "",
            "*记账日期|凭证类型|*凭证号|分录序号|*摘要|*科目编码|*科目名称|*科目类别|*科目方向|计量单位|外币币种|客户编码|供应商编码|部门编码|员工编码|项目编码|存货编码|*借方金额|*贷方金额|数量|原币金额|附单据数|制单人",
            Row(23, "2024-1-15||1|2|销售|1122|应收账款|资产|借", (11, "001"), (17, "1000"), (19, "4"), (21, "1"), (22, "张三")),
            Row(23, "2024-01-15|记|1||销售|6001|主营业务收入|损益|贷", (18, "1000")) })
    };

    /// <summary>
    /// Assistant type ids by name, passed to the auxiliary check; the 1122 account, which has a
    /// customer code, ends up with type 1.
    /// </summary>
    static readonly Dictionary<string, string> Types = new Dictionary<string, string> { { "1", "客户" }, { "2", "供应商" }, { "3", "存货" } };

    static byte[] Book(bool xlsx, params (string name, string[] rows)[] sheets)
    {
        // The same sheet text builds either an xlsx or an xls workbook.
        IWorkbook wb = xlsx ? new XSSFWorkbook() : new HSSFWorkbook();
        foreach (var s in sheets)
        {
            ISheet sheet = wb.CreateSheet(s.name);
            for (int i = 0; i < s.rows.Length; i++)
            {
                IRow r = sheet.CreateRow(i);
                string[] cells = s.rows[i].Split('|');
                for (int j = 0; j < cells.Length; j++)
                    if (cells[j].StartsWith("=")) r.CreateCell(j).SetCellFormula(cells[j].Substring(1));
                    else r.CreateCell(j).SetCellValue(cells[j]);
            }
        }
        using (MemoryStream ms = new MemoryStream())
        {
            wb.Write(ms, true);
            return ms.ToArray();
        }
    }

    static string File_(string ext, byte[] data)
    {
        string f = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ext);
        File.WriteAllBytes(f, data);
        return f;
    }

    /// <summary>
    /// One xlsx copy of the valid template, read afresh by every rule test.
    /// </summary>
    static readonly string TemplateXlsx = File_(".xlsx", Book(true, Template));

    /// <summary>The template rules in turn, as the import runs them; "" when all pass, else the first message.</summary>
    static string Check(Dictionary<string, DataTable> d, out DataTable title)
    {
        string err;
        Dictionary<int, int> levels;
        title = null;
        // JYMB runs first and fails when a template sheet is missing.
        if (!ExcelTemplate_Http.JYMB(d, out err)) return err;
        DataTable zt = d["账套设置"], ye = d["科目余额表"], fz = d["辅助核算"], pz = d["凭证"];
        // JYZTSZ rewrites the setup sheet and yields the code levels (from 4-2-2 here) that JYKJKM
        // needs.
        if (!ExcelTemplate_Http.JYZTSZ(ref zt, out err, out levels)) return err;
        if (!ExcelTemplate_Http.JYFZHS(Types, fz, out err)) return err;
        // JYKJKM checks accounts across the balance, auxiliary and voucher sheets, and builds the
        // account table returned in title.
        if (!ExcelTemplate_Http.JYKJKM(levels, fz, ref ye, ref pz, out title, out err)) return err;
        if (!ExcelTemplate_Http.JYKMYE(ref ye, out err)) return err;
        // Row 2, column 1 of the setup sheet is the start year-month, already rewritten by JYZTSZ
        // from 2024年1月 to 202401.
        if (!ExcelTemplate_Http.JYPZ(zt.Rows[2][1] + "", ref pz, out err)) return err;
        return "";
    }

    [Theory]
    [InlineData(".xlsx")]
    [InlineData(".xls")]
    public void Template_ReadAndValidated(string ext)
    {
        string f = File_(ext, Book(ext == ".xlsx", Template));
        Dictionary<string, DataTable> d;
        Assert.True(ExcelTemplate_Http.ExcelRead(f, out d));
        DataTable ye = d["科目余额表"], pz = d["凭证"];
        // a credit line whose debit cell holds 0 prices from the credit amount
        pz.Rows[1]["*借方金额"] = "0";
        pz.Rows[1]["数量"] = "8";
        // two-row caption of the balance sheet; data after it; a blank row ends a sheet
        Assert.Equal("5000", ye.Rows[0]["期初借方_本币金额"]);
        Assert.Contains("贷方本年累计_本币金额", ye.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
        // Four accounts: both caption rows are read as headers, not data.
        Assert.Equal(4, ye.Rows.Count);
        // Only two auxiliary rows, because the blank line stops the sheet before 丙公司.
        Assert.Equal(2, d["辅助核算"].Rows.Count);

        DataTable title;
        Assert.Equal("", Check(d, out title));
        Assert.Equal("202401", d["账套设置"].Rows[2][1]);
        // 1002 has the child 100201, so it is the only account that is not a leaf.
        Assert.Equal(new[] { "N", "Y", "Y", "Y" }, title.Rows.Cast<DataRow>().Select(r => (string)r["是否叶子"]));
        Assert.Equal("1", title.Rows[2]["辅助核算类型"]);
        // After the checks, the first line's date is padded to 2024-01-15 and its empty type
        // becomes 记. Its entry number is renumbered from 2 to 1, and its unit price is 1000 / 4 =
        // 250.
        Assert.Equal(new object[] { "2024-01-15", "记", "1", "250" }, new[] { "*记账日期", "凭证类型", "分录序号", "单价" }.Select(c => pz.Rows[0][c] + ""));
        Assert.Equal("2", pz.Rows[1]["分录序号"] + "");
        Assert.Equal("125", pz.Rows[1]["单价"] + "");

        string txt = Path.ChangeExtension(f, ".txt");
        File.Move(f, txt);
        // An unknown extension is refused even though the content is a valid workbook.
        Assert.False(ExcelTemplate_Http.ExcelRead(txt, out d));
        File.Delete(txt);
    }

    [Theory]
    [InlineData("凭证", -1, "", "", "请上传模板文件")]
    [InlineData("账套设置", 2, "值", "2024-01", "账套设置表建账年月不合法")]
    [InlineData("账套设置", 3, "值", "4-0-2", "账套设置表科目编码设置不合法")]
    [InlineData("辅助核算", 0, "*辅助编码", "A01", "辅助核算表第3行辅助编码不合法")]
    [InlineData("辅助核算", 1, "税号", "123", "辅助核算表第4行税号必须为15、18、20位长度的数字或字母组合")]
    [InlineData("科目余额表", 2, "*科目编码", "11220", "科目余额表第6行编码不符合科目编码规则设置")]
    [InlineData("科目余额表", 1, "*科目编码|*科目名称|外币核算", "1002|现金|USD", "科目余额表第4行存在相同科目编码不通科目名称的情况")]
    [InlineData("凭证", 0, "客户编码", "009", "凭证表第4行客户编码不存在")]
    [InlineData("凭证", 0, "*科目名称", "应收款", "1122科目余额表第6行与凭证表第4行科目名称不一致")]
    [InlineData("凭证", 1, "*科目编码|*科目名称|*科目类别|*科目方向", "1002|银行存款|资产|借", "凭证表中第5行为非末级科目")]
    [InlineData("科目余额表", 0, "期初贷方_本币金额", "100", "科目余额表第4行同时存在借方数据和贷方数据")]
    [InlineData("科目余额表", 0, "期初借方_本币金额", "123.456", "科目余额表第4行期初借方_本币金额超长")]
    [InlineData("科目余额表", 0, "期初借方_数量", "-1", "科目余额表第4行数量，原币金额和本币金额需同正同负")]
    [InlineData("凭证", 0, "*记账日期", "2023-12-31", "凭证表第4行记账日期处于建账年月之前")]
    [InlineData("凭证", 1, "*借方金额", "5", "凭证表第5行同时存在借方金额、贷方金额")]
    [InlineData("凭证", 1, "*贷方金额", "900", "凭证表中【2024-01-15】【1】借贷不平衡")]
    [InlineData("凭证", 0, "制单人", "", "凭证表第4行制单人不能为空")]
    public void Template_RuleBroken_FirstMessage(string sheet, int row, string cols, string values, string expected)
    {
        Dictionary<string, DataTable> d;
        Assert.True(ExcelTemplate_Http.ExcelRead(TemplateXlsx, out d));
        // A negative row means the sheet is removed rather than edited.
        if (row < 0) d.Remove(sheet);
        else
        {
            string[] c = cols.Split('|'), v = values.Split('|');
            for (int i = 0; i < c.Length; i++) d[sheet].Rows[row][c[i]] = v[i];
        }
        Assert.Equal(expected, Check(d, out _));
    }

    [Theory]
    [InlineData("xlsx", false)]
    [InlineData("xls", false)]
    [InlineData("xlsx", true)]
    [InlineData("xls", true)]
    public void ExcelReadBase64_FirstSheetUntilBlankKey(string suffix, bool plain)
    {
        string b64 = Convert.ToBase64String(Book(suffix == "xlsx", ("明细", new[] { "日期|科目|金额", "2024-01-01|1001|5", "2024-01-02||6", "|1002|7", "2024-01-03|1003|8" }), ("其他", new[] { "x" })));
        DataTable dt = null;
        Func<string, string, int, bool> read = (s, b, judge) => plain ? ExcelOpt.ExcelReadBase64_(s, b, out dt, 0, judge) : ExcelOpt.ExcelReadBase64(s, b, out dt, 0, judge);
        // judge is the column whose empty cell ends reading. With column 0, the row with no date
        // stops reading after two rows, so the later 1003 row and the second sheet are never read.
        Assert.True(read(suffix, b64, 0));
        Assert.Equal(new[] { "日期", "科目", "金额" }, dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
        Assert.Equal(new[] { "1001|5", "|6" }, dt.Rows.Cast<DataRow>().Select(r => r["科目"] + "|" + r["金额"]));
        Assert.True(read(suffix, b64, 1));
        // With column 1, the second data row's empty account stops reading after one row.
        Assert.Single(dt.Rows);
        // not a workbook, or a suffix it does not know
        Assert.False(read(suffix, Convert.ToBase64String(new byte[] { 80, 75, 3, 4, 1, 2, 3 }), 0));
        Assert.False(read("csv", b64, 0));
    }

    [Fact]
    public void FormulaCell_ReadAsItsValue()
    {
        byte[] b = Book(true, ("S", new[] { "a|b", "xy|=LEN(A2)" }));
        DataTable dt;
        Assert.True(ExcelOpt.ExcelReadBase64("xlsx", Convert.ToBase64String(b), out dt));
        // The formula LEN(A2) over "xy" is read as its result, 2, by all three readers.
        Assert.Equal("2", dt.Rows[0]["b"]);
        Assert.True(ExcelOpt.ExcelReadBase64_("xlsx", Convert.ToBase64String(b), out dt));
        Assert.Equal("2", dt.Rows[0]["b"]);
        Dictionary<string, DataTable> d;
        Assert.True(ExcelTemplate_Http.ExcelRead(File_(".xlsx", b), out d));
        Assert.Equal("2", d["S"].Rows[0]["b"]);
    }

    [Fact]
    public void NPOIOPCReader_FileOrNotAPackage()
    {
        string f = File_(".xlsx", Book(true, ("S", new[] { "a|b" })));
        OPCPackage pkg = null;
        // The package is handed back by ref alongside the workbook.
        XSSFWorkbook wb = new NPOIOPCReader().ReadExcelWithOPC(f, ref pkg);
        Assert.Equal("b", wb.GetSheetAt(0).GetRow(0).GetCell(1).StringCellValue);
        Assert.NotNull(pkg);
        // Revert closes the package without writing to the file.
        pkg.Revert();
        File.WriteAllBytes(f, new byte[] { 1, 2, 3 });
        Assert.ThrowsAny<Exception>(() => new NPOIOPCReader().ReadExcelWithOPC(f, ref pkg));
        File.Delete(f);
        // a package without a workbook: every way fails, and the file is not left open
        OPCPackage.Create(f).Close();
        Assert.ThrowsAny<Exception>(() => new NPOIOPCReader().ReadExcelWithOPC(f, ref pkg));
        // On Linux, /proc/self/fd holds a link to each file the process has open, so no entry may
        // point at this file afterwards.
        Assert.DoesNotContain(f, Directory.GetFiles("/proc/self/fd").Select(x => new FileInfo(x).LinkTarget));
        File.Delete(f);
    }
}
