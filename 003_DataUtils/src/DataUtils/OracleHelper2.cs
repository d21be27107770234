/*
 * Provides static Oracle helpers that all read one static connection string, which the constructor
 * builds in the same TCP descriptor format with port 1521. Because the string is static,
 * constructing any instance replaces it for every caller, and the methods run against an empty
 * string until an instance has been constructed. Each method opens and disposes its own
 * connection, and failures are thrown to the caller. The exception is ExecuteBatch, which rolls
 * back and reports the error through its error argument.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Oracle.ManagedDataAccess.Client;

namespace DataUtils
{
    public class OracleHelper2
    {
        /// <summary>
        /// Shared by all the static methods; the most recent constructor call determines its value.
        /// </summary>
        public static string connStr = string.Empty;
        public OracleHelper2(string server, string database, string uid, string pwd)
        {
            string format = "Data Source=(DESCRIPTION =" +
                "(ADDRESS = (PROTOCOL = TCP)(HOST = {0})(PORT = 1521))" +
                "(CONNECT_DATA=(SERVICE_NAME = {1}))); Persist Security Info=True;" +
                "User ID={2};Password={3};";
            connStr = string.Format(format, server, database, uid, pwd);
        }

        /// <summary>
        /// 打开连接，以验证连接串是否配置正确
        /// </summary>
        public static void open()
        {
            // Opening and immediately disposing the connection checks that the current connStr can
            // log in. Any failure is thrown.
            using (OracleConnection conn = new OracleConnection(connStr))
            {
                conn.Open();
            }
        }
        /// <summary>
        /// 执行一个更新命令，更新，插入，删除
        /// </summary>
        /// <param name="sql">执行的sql</param>
        /// <param name="parameters">参数化参数</param>
        /// <returns>影响的行数</returns>
        public static int ExecuteNonQuery(string sql, params OracleParameter[] parameters)
        {
            using (OracleConnection conn = new OracleConnection(connStr))
            {
                conn.Open();
                using (OracleCommand cmd=conn.CreateCommand())
                {
                    cmd.CommandText = sql;
                    // With no parameters, params supplies an empty array, so AddRange adds
                    // nothing. CommandType keeps its default of Text.
                    cmd.Parameters.AddRange(parameters);
                    return cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// 执行一个有返回值的sql,得到dataTable
        /// </summary>
        /// <param name="sql">带参数的sql</param>
        /// <param name="parameters">参数化的参数</param>
        /// <returns>dataTable</returns>
        public static DataTable ExecuteDataTable(string sql, params OracleParameter[] parameters){
            
            using (OracleConnection conn = new OracleConnection(connStr))
            {
                conn.Open();
                using (OracleCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = sql;
                    if (parameters != null)
                        cmd.Parameters.AddRange(parameters);
                    OracleDataAdapter ada = new OracleDataAdapter(cmd);
                    DataTable dt = new DataTable();
                    // Filling a DataTable directly keeps only the first result set.
                    ada.Fill(dt);
                    return dt;
                }
            }
        }

        /// <summary>
        /// 执多行sql在一个事务里
        /// </summary>
        public static bool ExecuteBatch(List<string> cmdTexts, ref string error)
        {
            using (OracleConnection conn = new OracleConnection(connStr))
            {
                conn.Open();
                using (OracleCommand cmd = conn.CreateCommand())
                {
                    // The transaction begins outside the try, so failures while opening the
                    // connection or starting the transaction are thrown rather than reported
                    // through error.
                    OracleTransaction tran = conn.BeginTransaction();
                    cmd.Transaction = tran;
                    var tmpSql = "";
                    try
                    {
                        foreach (string cmdTxt in cmdTexts)
                        {
                            tmpSql = cmdTxt;
                            cmd.CommandText = cmdTxt;
                            // Statements run in list order on the same command and transaction,
                            // and the first failure stops the loop.
                            cmd.ExecuteNonQuery();
                        }
                        tran.Commit();
                        return true;
                    }
                    catch (Exception exp)
                    {
                        // Any exception type is caught here, not only OracleException, and every
                        // earlier statement in the batch is undone.
                        tran.Rollback();
                        // tmpSql still holds the failing statement, so error reads that statement,
                        // then "; Error:", then the message.
                        error = tmpSql + "; Error:" + exp.Message;
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Calls the named stored procedure with string values keyed by parameter name. A failure
        /// is thrown to the caller, as in ExecuteNonQuery.
        /// </summary>
        public static int ExecuteProcess2(string _processName,Dictionary<string,string> paramlist)
        {
            using (OracleConnection conn = new OracleConnection(connStr))
            {
                int result = 0;
                conn.Open();
                try
                {
                    using (OracleCommand com = conn.CreateCommand())
                    {
                        com.CommandType = CommandType.StoredProcedure;
                        com.CommandText = _processName;

                        // Adds one parameter per dictionary entry, named by its key and carrying
                        // its string value, in the dictionary's enumeration order.
                        foreach (string key in paramlist.Keys)
                        {
                            OracleParameter param=new OracleParameter(key,SqlDbType.NText);
                            param.Value=paramlist[key];
                            com.Parameters.Add(param);
                        }

                        // The result is the count the driver reports for running the procedure.
                        result =com.ExecuteNonQuery();
                    }
                }
                catch
                {
                    // The bare throw rethrows the exception with its original stack trace.
                    throw;
                }
                return result;
            }
        }

        
    }
}
