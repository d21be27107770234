/*
 * Turns grid data held in a DataTable into a typed List<T> by serializing it to JSON and
 * deserializing it back, and also runs a parameterized query against whichever database helper it
 * is given. The conversion path is chosen from T's simple type name. For Docs, Title and
 * AssistantBalance, an optional second table of assistant rows is first merged into dt as
 * comma-joined columns. Balance types are rebuilt row by row into month-keyed objects, and other
 * types go straight through the JSON round trip. A Docs table of more than 10,000 rows is written
 * in 500-row JSON chunks to a temp file, whose path is returned instead of objects.
 */
using DataUtils;
using ExportAccountBase;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;

namespace DataDll.DataPack
{
    public class DataTableConvert
    {
        /// <summary>
        /// 转换前台输入的表格数据
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dt"></param>
        /// <param name="json"></param>
        /// <param name="outMsg"></param>
        /// <param name="josnListString">大于1w行数据</param>
        /// <returns></returns>
        public static bool DataTableConvertJson<T>(DataTable dt, out List<T> json, out string outMsg, out List<string> josnListString, DataTable dtgx = null)
        {
            // The out values are set before the try block, so callers get "" and empty lists even
            // when the method fails or returns early.
            outMsg = "";
            json = new List<T>();
            josnListString = new List<string>();
            try
            {
                string Jsons = "";
                // Only the simple name is compared, without the namespace, so any class named
                // Docs, Title, TitleBalance or AssistantBalance takes that branch.
                switch (typeof(T).Name)
                {
                    case "Docs":
                        #region 更新辅助核算
                        // The merge changes dt in place. Each group of dtgx rows sharing a cGUID
                        // is collapsed onto the matching dt row. For example, two dtgx rows with
                        // assistantType "A" and "B" give "A,B".
                        if (dtgx != null)
                        {
                            if (!dt.Columns.Contains("assistantType"))
                            {
                                dt.Columns.Add("assistantType", typeof(string));
                            }
                            if (!dt.Columns.Contains("assistantCode"))
                            {
                                dt.Columns.Add("assistantCode", typeof(string));
                            }
                            // A cGUID in dtgx with no row in dt is skipped.
                            var groups = dtgx.AsEnumerable().GroupBy(x => x.Field<string>("cGUID"));
                            foreach (var group in groups)
                            {
                                string types = string.Empty;
                                string codes = string.Empty;
                                foreach (var row in group)
                                {
                                    types = row["assistantType"].ToString();
                                    codes = row["assistantCode"].ToString();
                                }
                                // Only the first dt row with that cGUID receives the joined
                                // values. Both tables need a string cGUID column; otherwise
                                // Field<string> throws and the catch returns false.
                                var target = dt.AsEnumerable().FirstOrDefault(x => x.Field<string>("cGUID") == group.Key);
                                if (target == null) continue;
                                target["assistantType"] = string.Join(",", group.AsEnumerable().Select(row => row.Field<string>("assistantType")).ToArray());
                                target["assistantCode"] = string.Join(",", group.AsEnumerable().Select(row => row.Field<string>("assistantCode")).ToArray());
                            }
                            // cGUID is dropped only when dtgx was given, so in that case it never
                            // reaches the JSON or T.
                            dt.Columns.Remove("cGUID");
                        }
                        #endregion
                        // The limit is strict: exactly 10,000 rows still goes through the
                        // in-memory path below.
                        if (dt.Rows.Count > 10000)
                        {
                            int size = 500;
                            // Chunk count is rounded up. For example, 10,250 rows gives 20 + 1 =
                            // 21 chunks.
                            int gongnum = dt.Rows.Count / size + ((dt.Rows.Count % size) > 0 ? 1 : 0);
                            // This is the size of the final chunk. 10,250 rows leaves 250. 10,500
                            // rows leaves a remainder of 0, so the last chunk is a full 500.
                            int last = dt.Rows.Count % size > 0 ? dt.Rows.Count % size : size;
                            string fileFolder = DataPublic.AppPath + @"temp\";
                            if (!System.IO.Directory.Exists(fileFolder))
                            {
                                System.IO.Directory.CreateDirectory(fileFolder);
                            }
                            // A new GUID file name per call keeps separate calls from appending to
                            // the same file.
                            string uploadFile = fileFolder + Guid.NewGuid().ToString() + ".txt";
                            for (int i = 0; i < gongnum; i++)
                            {
                                int num = i + 1;
                                int cxcf = num == gongnum ? last : size;
                                // Each chunk is written as one JSON array of row objects followed
                                // by CRLF, so the file holds one chunk per line. CopyToDataTable
                                // keeps dt's columns.
                                System.IO.File.AppendAllText(uploadFile, Newtonsoft.Json.JsonConvert.SerializeObject(dt.AsEnumerable().Skip(i * size).Take(cxcf).CopyToDataTable()) + "\r\n");
                            }
                            josnListString.Add(uploadFile);
                            // This returns before the deserialization below, so json stays empty
                            // and the caller must read the chunks from the file path in
                            // josnListString.
                            return true;
                        }
                        else
                        {
                            Jsons = Newtonsoft.Json.JsonConvert.SerializeObject(dt);
                        }
                        break;
                    case "Title":
                        #region 更新辅助核算
                        if (dtgx != null)
                        {
                            if (!dt.Columns.Contains("assistantType"))
                            {
                                dt.Columns.Add("assistantType", typeof(string));
                            }
                            // Title groups by titleCode and matches it against dt's code column.
                            // It fills only assistantType and removes no column.
                            var groups = dtgx.AsEnumerable().GroupBy(x => x.Field<string>("titleCode"));
                            foreach (var group in groups)
                            {
                                var target = dt.AsEnumerable().FirstOrDefault(x => x.Field<string>("code") == group.Key);
                                if (target == null) continue;
                                target["assistantType"] = string.Join(",", group.AsEnumerable().Select(row => row.Field<string>("assistantType")).ToArray());
                            }
                        }
                        #endregion
                        Jsons = Newtonsoft.Json.JsonConvert.SerializeObject(dt);
                        break;
                    case "TitleBalance":
                    case "AssistantBalance":
                        // TitleBalance skips the merge even when dtgx is passed.
                        if (typeof(T).Name == "AssistantBalance" && dtgx != null)
                        {
                            #region 更新辅助核算
                            if (!dt.Columns.Contains("assistantType"))
                            {
                                dt.Columns.Add("assistantType", typeof(string));
                            }
                            if (!dt.Columns.Contains("assistantCode"))
                            {
                                dt.Columns.Add("assistantCode", typeof(string));
                            }
                            var groups = dtgx.AsEnumerable().GroupBy(x => x.Field<string>("cGUID"));
                            foreach (var group in groups)
                            {
                                var target = dt.AsEnumerable().FirstOrDefault(x => x.Field<string>("cGUID") == group.Key);
                                if (target == null) continue;
                                target["assistantType"] = string.Join(",", group.AsEnumerable().Select(row => row.Field<string>("assistantType")).ToArray());
                                target["assistantCode"] = string.Join(",", group.AsEnumerable().Select(row => row.Field<string>("assistantCode")).ToArray());
                            }
                            dt.Columns.Remove("cGUID");
                            #endregion
                        }
                        List<TitleBalance> balancestitle = new List<TitleBalance>();
                        List<AssistantBalance> balances = new List<AssistantBalance>();
                        // The column names are taken after the merge, so ValueOrZero can return
                        // "0" for any amount column dt does not have.
                        List<string> coname = dt.Columns.Cast<DataColumn>().Select(column => column.ColumnName).ToList();
                        #region 构造对象年初，借贷，合计
                        foreach (DataRow dr in dt.Rows)
                        {
                            //月份自动补齐两位
                            string mounth = dr["Month"].ToString().PadLeft(2, '0');
                            //期初余额
                            AssistantBalance balance = new AssistantBalance();
                            // Month, titleCode, year, unit and fcurCode are required. A missing
                            // column makes the indexer throw, and the method then returns false.
                            // Month is padded first, so "3" becomes "03" and "12" is unchanged.
                            balance.titleCode = dr["titleCode"].ToString();
                            balance.year = dr["year"].ToString();
                            balance.unit = dr["unit"].ToString();
                            balance.fcurCode = dr["fcurCode"].ToString();
                            //以下需要转换数字
                            balance.debitOpeningBalance.Add(mounth, ValueOrZero(dr, coname, "debitOpeningBalance"));
                            balance.creditOpeningBalance.Add(mounth, ValueOrZero(dr, coname, "creditOpeningBalance"));
                            balance.quantityDebitOpeningBalance.Add(mounth, ValueOrZero(dr, coname, "quantityDebitOpeningBalance"));
                            balance.quantityCreditOpeningBalance.Add(mounth, ValueOrZero(dr, coname, "quantityCreditOpeningBalance"));
                            //合计
                            balance.debitYearTotalAmount.Add(mounth, ValueOrZero(dr, coname, "debitYearTotalAmount"));
                            balance.creditYearTotalAmount.Add(mounth, ValueOrZero(dr, coname, "creditYearTotalAmount"));
                            balance.quantityDebitYearTotalAmount.Add(mounth, ValueOrZero(dr, coname, "quantityDebitYearTotalAmount"));
                            balance.quantityCreditYearTotalAmount.Add(mounth, ValueOrZero(dr, coname, "quantityCreditYearTotalAmount"));
                            balance.fcurDebitOpeningBalance.Add(mounth, ValueOrZero(dr, coname, "fcurDebitOpeningBalance"));
                            balance.fcurCreditOpeningBalance.Add(mounth, ValueOrZero(dr, coname, "fcurCreditOpeningBalance"));
                            balance.fcurDebitYearTotalAmount.Add(mounth, ValueOrZero(dr, coname, "fcurDebitYearTotalAmount"));
                            balance.fcurCreditYearTotalAmount.Add(mounth, ValueOrZero(dr, coname, "fcurCreditYearTotalAmount"));
                            // Both cases build AssistantBalance objects. Adding them to a
                            // List<TitleBalance> compiles only because AssistantBalance is
                            // assignable to TitleBalance.
                            if (typeof(T).Name == "TitleBalance")
                            {
                                balancestitle.Add(balance);
                            }
                            else
                            {
                                // With no dtgx merge and no assistantType or assistantCode column
                                // in dt, reading these columns throws, and the catch turns that
                                // into false.
                                if (dr["assistantType"] != null && dr["assistantCode"] != null)
                                {
                                    balance.assistantType = dr["assistantType"].ToString();
                                    balance.assistantCode = dr["assistantCode"].ToString();
                                }
                                balances.Add(balance);
                            }
                        }

                        #endregion
                        if (typeof(T).Name == "TitleBalance")
                            Jsons = Newtonsoft.Json.JsonConvert.SerializeObject(balancestitle);
                        else
                            Jsons = Newtonsoft.Json.JsonConvert.SerializeObject(balances);
                        break;
                    default:
                        Jsons = Newtonsoft.Json.JsonConvert.SerializeObject(dt);
                        break;
                }
                // Newtonsoft writes a DataTable as an array of objects keyed by column name. It
                // maps JSON properties onto T by name, case-insensitively by default, so column
                // names must match T's properties.
                json = Newtonsoft.Json.JsonConvert.DeserializeObject<List<T>>(Jsons);
                return true;
            }
            catch (Exception ex)
            {
                // Any failure in the switch or in deserialization ends here. The message names
                // only T, the exception text is not passed on, and json keeps its last assigned
                // value.
                outMsg = typeof(T).ToString() + "转换失败";
                return false;
            }
        }
        /// <summary>
        /// Null or empty text becomes "0"; anything else, including whitespace, is returned
        /// unchanged.
        /// </summary>
        private static string ValueOrZero(string s)
        {
            return string.IsNullOrEmpty(s) ? "0" : s;
        }
        /// <summary>
        /// Yields "0" for a missing column, DBNull or an empty value; the value stays text and is
        /// not parsed.
        /// </summary>
        private static string ValueOrZero(DataRow dr, List<string> colList, string colName)
        {
            string s = "";
            if (colList.Contains(colName))
            {
                s = dr[colName].ToString();
            }
            return string.IsNullOrEmpty(s) ? "0" : s;
        }
        public static DataTable GetDBDataTable(object job, string sql, out string outMsg, params string[] paraValue)
        {
            if (job is MySqlHelper)
            {
                MySqlHelper mshelper = job as MySqlHelper;
                MySql.Data.MySqlClient.MySqlParameter[] paras = null;
                // A null or empty paraValue leaves paras null, and the helper receives null.
                // Parameter i always pairs with paraValue[i], so the order of the arguments
                // matters.
                if (paraValue != null && paraValue.Count() > 0)
                {
                    paras = new MySql.Data.MySqlClient.MySqlParameter[paraValue.Count()];
                    for (int i = 0; i < paraValue.Count(); i++)
                    {
                        // For example, paraValue {"2023", "A"} gives @key0 = "2023" and @key1 =
                        // "A".
                        paras[i] = new MySql.Data.MySqlClient.MySqlParameter("@key" + i, MySql.Data.MySqlClient.MySqlDbType.VarChar) { Value = paraValue[i] };
                    }
                }
                return mshelper.ExecuteQuery(CommandType.Text, sql, out outMsg, paras);
            }
            else if(job is SqlServerHelper)
            {
                SqlServerHelper mshelper = job as SqlServerHelper;
                System.Data.SqlClient.SqlParameter[] paras = null;
                if (paraValue != null && paraValue.Count() > 0)
                {
                    paras = new System.Data.SqlClient.SqlParameter[paraValue.Count()];
                    for (int i = 0; i < paraValue.Count(); i++)
                    {
                        paras[i] = new System.Data.SqlClient.SqlParameter("@key" + i, DbType.String) { Value = paraValue[i] };
                    }
                }
                return mshelper.ExecuteQuery(CommandType.Text, sql, out outMsg, paras);
            }
            else if(job is OracleHelper)
            {
                OracleHelper mshelper = job as OracleHelper;
                Oracle.ManagedDataAccess.Client.OracleParameter[] paras = null;
                if (paraValue != null && paraValue.Count() > 0)
                {
                    paras = new Oracle.ManagedDataAccess.Client.OracleParameter[paraValue.Count()];
                    for (int i = 0; i < paraValue.Count(); i++)
                    {
                        paras[i] = new Oracle.ManagedDataAccess.Client.OracleParameter("@key" + i, Oracle.ManagedDataAccess.Client.OracleDbType.Varchar2) { Value = paraValue[i] };
                    }
                }
                return mshelper.ExecuteQuery(CommandType.Text, sql, out outMsg, paras);
            }
            else if(job is SQLiteHelper)
            {
                SQLiteHelper mshelper = job as SQLiteHelper;
                System.Data.SQLite.SQLiteParameter[] paras = null;
                if (paraValue != null && paraValue.Count() > 0)
                {
                    paras = new System.Data.SQLite.SQLiteParameter[paraValue.Count()];
                    for (int i = 0; i < paraValue.Count(); i++)
                    {
                        paras[i] = new System.Data.SQLite.SQLiteParameter("@key" + i, System.Data.DbType.String) { Value = paraValue[i] };
                    }
                }
                return mshelper.ExecuteQuery(CommandType.Text, sql, out outMsg, paras);
            }
            else if(job is DBaseHelper)
            {
                DBaseHelper mshelper = job as DBaseHelper;
                OleDbParameter[] paras = null;
                if (paraValue != null && paraValue.Count() > 0)
                {
                    paras = new OleDbParameter[paraValue.Count()];
                    for (int i = 0; i < paraValue.Count(); i++)
                    {
                        paras[i] = new System.Data.OleDb.OleDbParameter("@key" + i, System.Data.DbType.String) { Value = paraValue[i] };
                    }
                }
                return mshelper.ExecuteQuery(CommandType.Text, sql, out outMsg, paras);
            }
            else
            {
                // An unsupported helper type returns a null table, so callers must check for null
                // before using the result.
                outMsg = "数据库类型不存在";
                return null;
            }
            
        }
    }
} 
