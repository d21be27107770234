/*
 * Keeps a local SQLite store per name and loads JSON arrays into its tables, replacing whatever
 * those tables held. The constructor makes sure the store file exists, copying a template from the
 * app folder when it is absent, and opens it through SQLiteHelper. JArrayToDBTable collects the
 * property names of all objects, and UpGradeDatabase then creates the table or adds any missing
 * text columns before deleting every row. The rows are then inserted through statements built by
 * JArryGetInsertSQL in 500-row batches. A static WriteLine appends timestamped lines to a daily
 * log file.
 */
using DataUtils;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.IO;
using System.Data.SQLite;

namespace DataDll.DataPack
{
    public class SaasSaveDB
    {
        /// <summary>
        /// The store this instance opened; each instance keeps its own.
        /// </summary>
        public SQLiteHelper sqliteHelper;
        /// <summary>
        /// The store is the file Data\&lt;DBbName&gt;.dll under the app path; for example, "acct"
        /// gives Data\acct.dll. ExportAccountDB.dll is the template it is copied from.
        /// </summary>
        public SaasSaveDB(string DBbName)
        {
            string backDBPath = DataPublic.AppPath + "ExportAccountDB.dll";
            string dbPath = DataPublic.AppPath + "Data\\";
            string dbFilePath = dbPath + DBbName + ".dll";
            // CopyDB's result is not checked, so the helper is created with dbFilePath whether or
            // not the copy happened.
            CopyDB(dbFilePath, dbPath, backDBPath);
            sqliteHelper = new SQLiteHelper(dbFilePath, "<DB_PASSWORD>");
        }

        /// <summary>
        /// An existing store is never replaced. The copy is made with overwrite false, and a
        /// missing template or any IO exception gives false.
        /// </summary>
        private bool CopyDB(string dbFilePath, string dbPath, string sydb)
        {
            try
            {
                if (File.Exists(dbFilePath))
                {
                    return true;
                }
                if (!Directory.Exists(dbPath)) Directory.CreateDirectory(dbPath);
                if (File.Exists(sydb))
                {
                    File.Copy(sydb, dbFilePath, false);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// The result is true only when table preparation and the batch insert both succeed;
        /// otherwise error carries the reason. The table's previous rows are always cleared first.
        /// </summary>
        public bool JArrayToDBTable(string tableName, JArray dataArr, ref string error, List<string> nullConNames = null)
        {
            bool reval = false;
            error = "";
            try
            {
                DataTable dt = new DataTable();
                // A null or empty array still prepares the table from nullConNames, so an existing
                // table is emptied and nothing is inserted.
                if (dataArr == null || dataArr.Count <= 0)
                {
                    if (nullConNames == null)
                    {
                        nullConNames = new List<string>();
                    }
                    return UpGradeDatabase(tableName, nullConNames, out error);
                }
                HashSet<string> columnNames = new HashSet<string>();
                // The columns are the union of property names across all objects. Tokens that are
                // not objects contribute no columns.
                foreach (JToken token in dataArr)
                {
                    if (token is JObject)
                    {
                        JObject item = token as JObject;
                        foreach (JProperty j in item.Properties())
                        {
                            columnNames.Add(j.Name);
                        }
                    }
                }
                List<String> listcolumn = columnNames.ToList();
                //表
                if (UpGradeDatabase(tableName, listcolumn, out error))
                {
                    // Rows are inserted 500 per statement; for example, 1,200 objects give three
                    // statements of 500, 500 and 200 rows.
                    List<string> Outsql = JArryGetInsertSQL(tableName, dataArr, listcolumn, 500);
                    if (Outsql.Count == 0) return true;
                    // The batch result becomes the method's result. If table preparation failed,
                    // reval stays false and error holds the helper's message.
                    reval = sqliteHelper.ExecuteBatch(Outsql);
                }
            }
            catch (Exception e)
            {
                error = "JArray存入数据库失败：" + e.Message;
            }
            return reval;
        }
        /// <summary>
        /// 升级或更新本地数据库ExportDB
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="columnNames">列名集合</param>
        /// <returns></returns>
        private bool UpGradeDatabase(string tableName, List<string> columnNames, out string outMsg,int saveSize= 500)
        {
            try
            {

                // The table list comes from sqlite_master. A null result means the query failed,
                // and the method returns false with the helper's message.
                string sql;
                //查询表是否存在
                DataTable dt = sqliteHelper.ExecuteQuery(CommandType.Text, "select name from sqlite_master where type='table' order by name", out outMsg);
                if (dt == null) return false;
                // DataTable.Select returns the matching rows, so zero matches means the table does
                // not exist yet.
                if (dt.Select("name = '" + tableName + "'").Count() == 0)
                {
                    //不存在则创建
                    string colstr = "";
                    foreach (string colname in columnNames)
                    {
                        string myColname = QuoteIdentifier(colname);
                        // In SQLite, VARCHAR(n) has TEXT affinity and the length is not enforced,
                        // so saveSize does not truncate values.
                        colstr = colstr + myColname + " VARCHAR(" + saveSize + "),";
                    }
                    // With no column names, no table is created but true is still returned.
                    if (columnNames.Count > 0)
                    {
                        sql = "CREATE TABLE " + tableName + "(" + colstr.TrimEnd(',') + ");";
                         sqliteHelper.ExecuteNonQuery(CommandType.Text, sql, out outMsg);
                    }
                    return true;
                }
                //判断表字段是否都存在
                DataTable dtcols = sqliteHelper.ExecuteQuery(CommandType.Text, "PRAGMA table_info(" + tableName + ")", out outMsg);
                foreach (string item in columnNames)
                {
                    if (dtcols.AsEnumerable().Where(x => x.Field<string>("name") == item).Count() == 0)
                    {
                        //不存在则创建
                         sqliteHelper.ExecuteNonQuery(CommandType.Text, $"ALTER TABLE {tableName} ADD COLUMN {QuoteIdentifier(item)} VARCHAR({saveSize})", out outMsg);
                    }
                }
                //存在则清除
                sql = "DELETE FROM " + tableName;
                // Every call empties the table, so loading replaces its contents.
                // ExecuteNonQuery's return values are not checked, so reaching this point yields
                // true.
                sqliteHelper.ExecuteNonQuery(CommandType.Text, sql, out outMsg);
            }
            catch (Exception e)
            {
                outMsg = "数据库表创建：" + e.Message;
                return false;
            }
            return true;
        }
        /// <summary>
        /// This overload takes its columns from the first object only. Properties that appear only
        /// in later objects are not inserted.
        /// </summary>
        public static List<string> JArryGetInsertSQL(string tableName, JArray dataArr, int rows = 0)
        {
            if (dataArr != null && dataArr.Count > 0)
            {
                List<string> Outsql = new List<string>();
                // The cast throws if the first token is not a JObject.
                var columns = ((JObject)dataArr.First).Properties();
                string cols = string.Join(",", columns.Select(x => QuoteIdentifier(x.Name)).ToList());
                // A rows value of 0 puts the whole array into one statement.
                if (rows == 0)
                {
                    rows = dataArr.Count;
                }

                for (int j = 0; j < dataArr.Count; j += rows) //外层循环
                {
                    List<string> CMlistm = new List<string>();
                    foreach (JToken token in dataArr.AsEnumerable().Skip(j).Take(rows)) //内层循环
                    {
                        List<string> CMlist = new List<string>();
                        foreach (string s in columns.Select(x => x.Name).ToList())
                        {
                            if (token[s] == null)
                            {
                                // The empty value is written back into the caller's object, so
                                // dataArr gains any property it was missing.
                                token[s] = "";
                            }
                            // Every value is stored as quoted text with single quotes doubled; for
                            // example, it's becomes 'it''s'.
                            CMlist.Add("'" + token[s].ToString().Replace("'", "''") + "'");
                        }
                        CMlistm.Add(string.Join(",", CMlist));
                    }
                    // Chained SELECTs let one INSERT carry many rows. UNION ALL keeps identical
                    // rows, so each is stored.
                    string Values = string.Join(" UNION ALL SELECT ", CMlistm);
                    // For two rows, this gives INSERT INTO t ("a","b") SELECT 'x','y' UNION ALL
                    // SELECT 'z','w'.
                    Outsql.Add($"INSERT INTO {tableName} ({cols}) SELECT {Values} ");
                }
                return Outsql;
            }
            // Null or empty input returns null rather than an empty list.
            return null;
        }
        /// <summary>
        /// JArray结构获取SQL集合
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="dataArr">数据</param>
        /// <param name="rows">分割SQL语句</param>
        /// <returns></returns>
        public static List<string> JArryGetInsertSQL(string tableName, JArray dataArr, List<string> colnames, int rows = 0)
        {
            if (dataArr != null && dataArr.Count > 0)
            {
                List<string> Outsql = new List<string>();
                // The caller's column list fixes one column order for every object, whatever order
                // each object's properties come in.
                string cols = string.Join(",", colnames.Select(x => QuoteIdentifier(x)).ToList());
                if (rows == 0)
                {
                    rows = dataArr.Count;
                }
                for (int j = 0; j < dataArr.Count; j += rows) //外层循环
                {
                    List<string> CMlistm = new List<string>();
                    foreach (JToken token in dataArr.AsEnumerable().Skip(j).Take(rows)) //内层循环
                    {
                        List<string> CMlist = new List<string>();
                        foreach (string s in colnames.Select(x => x).ToList())
                        {
                            if (token[s] == null)
                            {
                                token[s] = "";
                            }
                            string itemVal = token[s].ToString();
                            // Quotes are doubled in the same way as the first overload, but only
                            // when the value contains one.
                            if (itemVal.Contains('\''))
                            {
                                itemVal = itemVal.Replace("'", "''");
                            }
                            CMlist.Add("'" + itemVal + "'");
                        }
                        CMlistm.Add(string.Join(",", CMlist));
                    }
                    string Values = string.Join(" UNION ALL SELECT ", CMlistm);
                    Outsql.Add($"INSERT INTO {tableName} ({cols}) SELECT {Values} ");
                }
                return Outsql;
            }
            return null;
        }
        /// <summary>
        /// The name is wrapped in double quotes with any inner quote doubled; for example, a"b
        /// becomes "a""b".
        /// </summary>
        private static string QuoteIdentifier(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }
        public static void WriteLine(string text)
        {
            try
            {
                // The path is relative, so it resolves against the current working directory, not
                // the app path.
                string LogPath = @"Log\sql\";
                if (!Directory.Exists(LogPath)) Directory.CreateDirectory(LogPath);
                // There is one file per day, named yyyyMMdd.txt, and it is opened for appending.
                // Any exception is swallowed, so logging never interrupts the caller.
                StreamWriter sw = new StreamWriter(LogPath + DateTime.Now.ToString("yyyyMMdd") + ".txt", true);
                sw.Write(DateTime.Now.ToString("[yyyy-MM-dd HH:mm:ss] ") + text + "\r\n");
                sw.Dispose();
            }
            catch (System.Exception ex)
            {
            }
        }
    }
}
