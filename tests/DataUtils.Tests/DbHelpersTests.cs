/*
 * Exercises DataTableConvert.GetDBDataTable across the SQLite, MySQL, Oracle, SQL Server and DBase
 * helpers, along with the helpers' own error reporting. On success it returns a table and an empty
 * msg; on failure it returns null with the error in msg. Values passed after msg bind to @key0,
 * @key1 and so on. SQLite runs on a temporary file and MySQL needs a live server chosen by
 * environment variables. Every other database points at a loopback port with no listener, so only
 * the failure paths run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Net;
using System.Net.Sockets;
using DataDll.DataPack;
using DataUtils;
using Oracle.ManagedDataAccess.Client;
using Xunit;

public class DbHelpersTests
{
    // A local port nothing listens on, so connections are refused at once.
    static readonly int Closed = ClosedPort();
    static int ClosedPort()
    {
        // Port 0 lets the system pick a free port; once the listener stops, nothing is behind that
        // port.
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    // The connection string is built by concatenation, so the database name can carry a short timeout.
    static SqlServerHelper SqlServer() => new SqlServerHelper("127.0.0.1," + Closed, "d;Connect Timeout=2", "u", "p");

    /// <summary>
    /// An unset environment variable falls back to the default given.
    /// </summary>
    static string Env(string name, string def) => Environment.GetEnvironmentVariable(name) ?? def;

    [Fact]
    public void GetDBDataTable_SQLite_WithParameters()
    {
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db");
        var h = new SQLiteHelper(path, "pw");
        Assert.True(h.ExecuteBatch(new List<string> { "create table t(a varchar(9), b varchar(9))", "insert into t values('x','1'),('y','2')" }));
        // one failing statement rolls the whole batch back
        Assert.False(h.ExecuteBatch(new List<string> { "insert into t values('z','3')", "insert into nope values(1)" }));
        // The parameters carry the quote in "it's" without escaping, and exactly one row is
        // affected.
        Assert.Equal(1, h.ExecuteNonQuery(CommandType.Text, "update t set b=@b where a=@a", out string err, new SQLiteParameter("@a", "y"), new SQLiteParameter("@b", "it's")));

        // "y" binds to @key0 and "z" to @key1. Only y matches, because the z row belonged to the
        // batch that was rolled back, so Single holds.
        DataTable dt = DataTableConvert.GetDBDataTable(h, "select a,b from t where a=@key0 or a=@key1 order by a", out string msg, "y", "z");
        Assert.Equal("", msg);
        Assert.Equal("it's", ((DataRow)Assert.Single(dt.Rows))["b"]);

        // A bad query yields null, and msg carries the database error, which names the missing
        // table.
        Assert.Null(DataTableConvert.GetDBDataTable(h, "select * from nope", out msg));
        Assert.Contains("nope", msg);
        File.Delete(path);
    }

    [Fact]
    public void GetDBDataTable_MySql_WithParameters()
    {
        var h = new MySqlHelper(Env("MYSQL_TEST_SERVER", "127.0.0.1"), Env("MYSQL_TEST_DATABASE", "exportaccount_test"),
            Env("MYSQL_TEST_USER", "exportaccount"), Env("MYSQL_TEST_PASSWORD", "exportaccount_pw"));
        // ExecuteQuery runs three statements in one call here; the delete clears rows left by an
        // earlier run.
        Assert.NotNull(h.ExecuteQuery(CommandType.Text, "create table if not exists du_t(k varchar(9), v varchar(9)); delete from du_t; insert into du_t values('x','1'),('y','2')", out string err));
        Assert.Equal("", err);
        DataTable dt = DataTableConvert.GetDBDataTable(h, "select v from du_t where k=@key0", out string msg, "y");
        Assert.Equal("", msg);
        Assert.Equal("2", ((DataRow)Assert.Single(dt.Rows))["v"]);

        // The port is appended to the server text, so this helper targets the closed port.
        Assert.Null(DataTableConvert.GetDBDataTable(new MySqlHelper("127.0.0.1;port=" + Closed, "d", "u", "p"), "select 1", out msg));
        Assert.NotEqual("", msg);
    }

    public static IEnumerable<object[]> Unreachable() => new[]
    {
        new object[] { new OracleHelper("127.0.0.1", "orcl", "u", "p", Closed.ToString()), new[] { "v" } },
        new object[] { SqlServer(), new[] { "v" } },
        // OleDb has no provider here; an OleDbParameter cannot even be made, so no values are passed
        new object[] { new DBaseHelper("/nonexistent"), new string[0] },
    };

    [Theory]
    [MemberData(nameof(Unreachable))]
    public void GetDBDataTable_UnreachableDatabase_ErrorInOutMsg(object helper, string[] values)
    {
        // Each helper in the data set fails to connect, and GetDBDataTable turns that into null
        // plus a message instead of throwing.
        Assert.Null(DataTableConvert.GetDBDataTable(helper, "select 1 from t where a=@key0", out string msg, values));
        Assert.False(string.IsNullOrEmpty(msg));
    }

    [Fact]
    public void GetDBDataTable_UnknownHelper()
    {
        Assert.Null(DataTableConvert.GetDBDataTable("not a helper", "select 1", out string msg));
        // A helper object of an unknown type is refused with this fixed message.
        Assert.Equal("数据库类型不存在", msg);
    }

    [Fact]
    public void OracleHelper_RefusedConnection_ReturnsErrors()
    {
        var h = new OracleHelper("127.0.0.1", "orcl", "u", "p", Closed.ToString());
        // On a refused connection ExecuteNonQuery returns -1 and ExecuteScalar returns null, each
        // with the error in err.
        Assert.Equal(-1, h.ExecuteNonQuery(CommandType.Text, "delete from t", out string err));
        Assert.NotEqual("", err);
        Assert.Null(h.ExecuteScalar(CommandType.Text, "select 1 from dual", out err));
        Assert.NotEqual("", err);
        string error = "";
        // The batch error comes back by ref with a "; Error:" prefix; error is reset first, so the
        // prefix check sees only this call.
        Assert.False(h.ExecuteBatch(new List<string> { "delete from t" }, ref error));
        Assert.StartsWith("; Error:", error);
        error = "";
        // GetTime signals failure with DateTime.MinValue and puts the text in error.
        Assert.Equal(DateTime.MinValue, h.GetTime(ref error));
        Assert.NotEqual("", error);
    }

    [Fact]
    public void OracleHelper2_RefusedConnection_Throws()
    {
        // OracleHelper2 always uses port 1521, which nothing serves here
        new OracleHelper2("127.0.0.1", "orcl", "u", "p");
        // Unlike OracleHelper, these static calls let the OracleException escape.
        Assert.Throws<OracleException>(() => OracleHelper2.open());
        Assert.Throws<OracleException>(() => OracleHelper2.ExecuteDataTable("select 1 from dual"));
    }

    [Fact]
    public void SqlServerHelper_RefusedConnection_ReturnsErrors()
    {
        var h = SqlServer();
        Assert.Equal(-1, h.ExecuteNonQuery(CommandType.Text, "delete from t", out string err));
        Assert.NotEqual("", err);
        string error = "";
        Assert.False(h.ExecuteBatch(new List<string> { "delete from t" }, ref error));
        Assert.StartsWith("; Error:", error);
        // GetTimeBool reports the failed connection as false, with the text in err.
        Assert.False(h.GetTimeBool(out err));
        Assert.NotEqual("", err);
    }
}
