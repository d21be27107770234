/*
 * Checks DataTableConvert.DataTableConvertJson for each target type used here. Auxiliary rows are
 * merged into Docs and AssistantBalance by cGUID, and into Title by titleCode. TitleBalance
 * amounts are keyed by a two-digit month, and other types map columns by name. A Docs table of
 * more than 10000 rows goes to a chunk file instead of the list. The Table helper builds every
 * input with all-string columns, so each value reaches the converter as text.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using DataDll.DataPack;
using ExportAccountBase;
using Newtonsoft.Json.Linq;
using Xunit;

public class DataTableConvertTests
{
    // A table of string columns: cols is comma-separated, each row a comma-separated line.
    internal static DataTable Table(string cols, params string[] rows)
    {
        var dt = new DataTable();
        foreach (string c in cols.Split(',')) dt.Columns.Add(c, typeof(string));
        // Split returns a string array, which Rows.Add takes as its whole value array; an empty
        // field, such as the one between two adjacent commas, is stored as an empty string.
        foreach (string r in rows) dt.Rows.Add(r.Split(','));
        return dt;
    }

    [Fact]
    public void Docs_MergesAssistantsByCGUID()
    {
        DataTable dt = Table("cGUID,titleCode,debitAmount", "g1,1001,10", "g2,1002,20");
        DataTable gx = Table("cGUID,assistantType,assistantCode", "g1,A,a1", "g1,B,b1", "g2,C,c1", "g9,Z,z9"); // g9: no row, skipped
        Assert.True(DataTableConvert.DataTableConvertJson<Docs>(dt, out List<Docs> docs, out string msg, out List<string> files, gx), msg);
        Assert.Empty(files);
        // The cGUID key column is removed from the caller's own table.
        Assert.False(dt.Columns.Contains("cGUID"));
        // g1's two auxiliary rows are joined in row order as "A,B"; g2's single row stays "C".
        Assert.Equal(new[] { "A,B", "C" }, docs.Select(d => d.assistantType));
        Assert.Equal(new[] { "a1,b1", "c1" }, docs.Select(d => d.assistantCode));
        Assert.Equal("20", docs[1].debitAmount);
    }

    [Fact]
    public void Docs_Over10000Rows_WritesChunkFile()
    {
        DataTable dt = Table("billNo,summary");
        // 10250 rows at 500 per chunk gives 20 full chunks and one of 250, so 21 lines.
        for (int i = 0; i < 10250; i++) dt.Rows.Add(i.ToString(), "s");
        Assert.True(DataTableConvert.DataTableConvertJson<Docs>(dt, out List<Docs> docs, out string msg, out List<string> files), msg);
        // Past the 10000-row limit nothing comes back in the list; the rows exist only in the
        // file.
        Assert.Empty(docs);
        string file = Assert.Single(files);
        Assert.StartsWith(DataDll.DataPublic.AppPath + "temp\\", file);
        // The file holds one JSON array per CRLF-terminated line.
        string[] lines = File.ReadAllText(file).Split("\r\n", System.StringSplitOptions.RemoveEmptyEntries);
        // The file is deleted before the asserts, so a failing assert leaves nothing behind in
        // temp.
        File.Delete(file);
        Assert.Equal(21, lines.Length);
        Assert.Equal(500, JArray.Parse(lines[0]).Count);
        JArray last = JArray.Parse(lines[20]);
        Assert.Equal(250, last.Count);
        // Row order is kept: the last element of the last chunk is the last row added.
        Assert.Equal("10249", (string)last.Last["billNo"]);
    }

    [Fact]
    public void Title_MergesAssistantTypesByTitleCode()
    {
        DataTable dt = Table("code,name", "1001,Cash", "1122,AR");
        DataTable gx = Table("titleCode,assistantType", "1122,A", "1122,B", "9999,Z"); // 9999: no title, skipped
        Assert.True(DataTableConvert.DataTableConvertJson<Title>(dt, out List<Title> titles, out string msg, out _, gx), msg);
        // Cash has no auxiliary rows, so its assistantType stays null rather than empty.
        Assert.Null(titles[0].assistantType);
        Assert.Equal("A,B", titles[1].assistantType);
        Assert.Equal("AR", titles[1].name);
    }

    [Fact]
    public void TitleBalance_PadsMonthAndDefaultsMissingAmounts()
    {
        // Month "3" becomes the dictionary key "03"; the empty creditYearTotalAmount and the
        // absent creditOpeningBalance column both come out as "0".
        DataTable dt = Table("Month,titleCode,year,unit,fcurCode,debitOpeningBalance,creditYearTotalAmount", "3,1001,2024,,RMB,12.5,");
        Assert.True(DataTableConvert.DataTableConvertJson<TitleBalance>(dt, out List<TitleBalance> list, out string msg, out _), msg);
        TitleBalance b = Assert.Single(list);
        Assert.Equal("1001", b.titleCode);
        Assert.Equal("12.5", b.debitOpeningBalance["03"]);
        Assert.Equal("0", b.creditOpeningBalance["03"]);
        Assert.Equal("0", b.creditYearTotalAmount["03"]);
    }

    [Fact]
    public void AssistantBalance_MergesAssistantsByCGUID()
    {
        DataTable dt = Table("cGUID,Month,titleCode,year,unit,fcurCode,debitOpeningBalance", "g1,12,1122,2024,,RMB,7");
        DataTable gx = Table("cGUID,assistantType,assistantCode", "g1,A,a1", "g1,B,b1", "g9,Z,z9");
        Assert.True(DataTableConvert.DataTableConvertJson<AssistantBalance>(dt, out List<AssistantBalance> list, out string msg, out _, gx), msg);
        AssistantBalance b = Assert.Single(list);
        Assert.Equal("A,B", b.assistantType);
        Assert.Equal("a1,b1", b.assistantCode);
        // Month "12" already has two digits, so it is used as the key unchanged.
        Assert.Equal("7", b.debitOpeningBalance["12"]);
    }

    [Fact]
    public void Default_MapsColumnsOntoT_AndFailureReturnsFalse()
    {
        // AssistantType has no special case, so each column maps onto the field of the same name.
        Assert.True(DataTableConvert.DataTableConvertJson<AssistantType>(Table("type,name", "01,Customer"), out List<AssistantType> types, out string msg, out _), msg);
        Assert.Equal("Customer", Assert.Single(types).name);

        // auxiliary rows for a table without cGUID fail the whole conversion
        Assert.False(DataTableConvert.DataTableConvertJson<Docs>(Table("billNo", "1"), out List<Docs> docs, out msg, out _, Table("cGUID,assistantType,assistantCode", "g9,A,a")));
        // The message is the target type's full name followed by the fixed failure text, and the
        // out list is empty rather than null.
        Assert.Equal("ExportAccountBase.Docs转换失败", msg);
        Assert.Empty(docs);
    }
}
