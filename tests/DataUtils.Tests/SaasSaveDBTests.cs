/*
 * Checks SaasSaveDB, which keeps JSON arrays as SQLite tables in a file named after the store
 * under the application's Data folder. Each JArrayToDBTable call replaces a table's rows and adds
 * a column for any new key. A newly created store is first seeded from the ExportAccountDB.dll
 * template.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using DataDll;
using DataDll.DataPack;
using DataUtils;
using Newtonsoft.Json.Linq;
using Xunit;

public class SaasSaveDBTests
{
    static string DbFile(string name) => DataPublic.AppPath + "Data\\" + name + ".dll";

    /// <summary>
    /// Reads back with an empty password, ordered by a so that row indexes are stable.
    /// </summary>
    static DataTable Rows(string name, string table) =>
        new SQLiteHelper(DbFile(name), "").ExecuteQuery(CommandType.Text, "select * from " + table + " order by a", out _);

    [Fact]
    public void JArrayToDBTable_ReplacesRowsAndGrowsColumns()
    {
        string name = "t_" + System.Guid.NewGuid().ToString("N");
        var db = new SaasSaveDB(name);
        new SaasSaveDB(name + "b"); // a second store leaves the first instance's alone
        // err starts non-empty to show that a successful call resets it to "".
        string err = "x";

        // union of keys, a missing key stored as "", a quote survives, identical rows all stored
        Assert.True(db.JArrayToDBTable("GetTitle", JArray.Parse("[{a:'1',b:\"it's\"},{a:'2',c:'3'},{a:'2',c:'3'}]"), ref err), err);
        Assert.Equal("", err);
        Assert.True(File.Exists(DbFile(name)));
        DataTable dt = Rows(name, "GetTitle");
        // Columns appear in first-seen key order across all objects.
        Assert.Equal(new[] { "a", "b", "c" }, new[] { dt.Columns[0].ColumnName, dt.Columns[1].ColumnName, dt.Columns[2].ColumnName });
        Assert.Equal(3, dt.Rows.Count);
        Assert.Equal("it's", dt.Rows[0]["b"]);
        // Row 1 is the second object, which has no b key.
        Assert.Equal("", dt.Rows[1]["b"]);
        Assert.Equal("3", dt.Rows[1]["c"]);

        // a second call replaces the rows; a new key adds a column
        Assert.True(db.JArrayToDBTable("GetTitle", JArray.Parse("[{a:'5',d:'7'}]"), ref err), err);
        dt = Rows(name, "GetTitle");
        Assert.Single(dt.Rows);
        Assert.Equal("7", dt.Rows[0]["d"]);

        // an empty array clears the rows, or creates the table from nullConNames
        Assert.True(db.JArrayToDBTable("GetTitle", new JArray(), ref err), err);
        Assert.Empty(Rows(name, "GetTitle").Rows);
        // With no objects, the columns come from nullConNames, here a and x.
        Assert.True(db.JArrayToDBTable("GetDocs", new JArray(), ref err, new List<string> { "a", "x" }), err);
        dt = Rows(name, "GetDocs");
        Assert.Equal(2, dt.Columns.Count);
        Assert.Empty(dt.Rows);

        // the first-object overload keeps identical rows too
        Assert.True(db.sqliteHelper.ExecuteBatch(SaasSaveDB.JArryGetInsertSQL("GetDocs", JArray.Parse("[{a:'9'},{a:'9'}]"))));
        Assert.Equal(2, Rows(name, "GetDocs").Rows.Count);
        File.Delete(DbFile(name));
        File.Delete(DbFile(name + "b"));
    }

    [Fact]
    public void SaasSaveDB_SeedsFromTemplate()
    {
        string template = DataPublic.AppPath + "ExportAccountDB.dll";
        string name = "s_" + System.Guid.NewGuid().ToString("N");
        try
        {
            new SQLiteHelper(template, "").ExecuteNonQuery(CommandType.Text, "create table seed(a varchar(9))", out string e);
            Assert.Equal("", e);
            new SaasSaveDB(name);
            // The new store's file holds the table created in the template, so the store was
            // seeded from it.
            Assert.NotNull(Rows(name, "seed"));
        }
        finally
        {
            // The template is removed afterwards so that later stores are not seeded with the seed
            // table.
            File.Delete(template);
            File.Delete(DbFile(name));
        }
    }
}
