/*
 * Runs SQL Server commands through a connection string assembled from server, database, user id
 * and password. Each method opens a fresh connection, runs one command or a batch, and disposes
 * the connection. When a SqlException occurs it returns a marker instead of throwing: -1 or null
 * with errMsg set, or false with error set. The properties are copied into the string only by the
 * constructor and ReserConnectionString, so changes to them take effect only after that method is
 * called. The time methods query getdate() through ExecuteScalar.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace DataUtils
{
    public class SqlServerHelper
    {
        public string Server { get; set; }
        public string Database { get; set; }
        public string Uid { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// Read by every method on each call; it is built from the four properties.
        /// </summary>
        private string ConnectionString = "";

        public SqlServerHelper(string _server, string _database, string _uid, string _pwd)
        {
            Server = _server;
            Database = _database;
            Uid = _uid;
            Password = _pwd;
            // Values are concatenated as given. For example, server "db1", database "sales", uid
            // "u" and pwd "p" yield "server=db1;database=sales;uid=u;pwd=p;".
            ConnectionString = "server=" + _server + ";database=" + _database + ";uid=" + _uid + ";pwd=" + _pwd + ";";
        }

        /// <summary>
        /// Rebuilds ConnectionString from the current property values. Call it after changing
        /// Server, Database, Uid or Password, because the methods read only ConnectionString.
        /// </summary>
        public void ReserConnectionString()
        {
            ConnectionString = "server=" + Server + ";database=" + Database + ";uid=" + Uid + ";pwd=" + Password + ";";
        }

        /// <summary>
        /// 执行不返回记录集的操作
        /// </summary>
        public int ExecuteNonQuery(CommandType cmdType, string cmdText, out string errMsg, params SqlParameter[] commandParameters)
        {
            // errMsg starts empty, so an empty value means success. Only SqlException is caught
            // and turned into -1; other exception types propagate.
            errMsg = "";
            try
            {
                using (SqlConnection conn = new SqlConnection(ConnectionString))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand(cmdText, conn))
                    {
                        cmd.CommandType = cmdType;
                        if (commandParameters != null)
                        {
                            foreach (SqlParameter para in commandParameters)
                                cmd.Parameters.Add(para);
                        }

                        return cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (SqlException sqlex)
            {
                errMsg = sqlex.Message;
                return -1;
            }
        }

        /// <summary>
        /// 执行返回表格记录集数据的操作
        /// </summary>
        public DataTable ExecuteQuery(CommandType cmdType, string cmdText, out string errMsg, params SqlParameter[] commandParameters)
        {
            errMsg = "";
            try
            {
                using (SqlConnection conn = new SqlConnection(ConnectionString))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand(cmdText, conn))
                    {
                        cmd.CommandType = cmdType;
                        if (commandParameters != null)
                        {
                            foreach (SqlParameter para in commandParameters)
                                cmd.Parameters.Add(para);
                        }

                        using (SqlDataAdapter sda = new SqlDataAdapter(cmd))
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // Fill adds one table per result set, and only the first is
                                // returned. A batch with no result set leaves Tables empty, so
                                // Tables[0] throws an IndexOutOfRangeException that is not caught.
                                sda.Fill(ds);
                                return ds.Tables[0];
                            }
                        }
                    }
                }
            }
            catch (SqlException sqlex)
            {
                errMsg = sqlex.Message;
                return null;
            }
        }

        /// <summary>
        /// 得到结果集中的第一行的第一列
        /// </summary>
        public object ExecuteScalar(CommandType cmdType, string cmdText,out string errMsg, params SqlParameter[] commandParameters)
        {
            errMsg = "";
            try
            {
                using (SqlConnection conn = new SqlConnection(ConnectionString))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand(cmdText, conn))
                    {
                        cmd.CommandType = cmdType;
                        if (commandParameters != null)
                        {
                            foreach (SqlParameter para in commandParameters)
                                cmd.Parameters.Add(para);
                        }
                        // A null return comes both from an empty result and from a caught error. A
                        // database NULL arrives as DBNull.Value instead.
                        return cmd.ExecuteScalar();
                    }
                }
            }
            catch (SqlException sqlex)
            {
                errMsg = sqlex.Message;
                return null;
            }
        }

        /// <summary>
        /// 执行多行sql 在一个事务
        /// </summary>
        public bool ExecuteBatch(List<string> cmdTexts, ref string error)
        {
            // Tracks the statement being run so a failure message can name it.
            string cmdText = "";
            SqlTransaction tx = null;
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                try
                {
                    conn.Open();
                    // One transaction covers every statement, so a failure in any of them undoes
                    // the earlier ones.
                    tx = conn.BeginTransaction();
                    SqlCommand cmd = new SqlCommand();
                    cmd.Connection = conn;
                    cmd.CommandType = CommandType.Text;
                    cmd.Transaction = tx;
                    foreach (string cmdTxt in cmdTexts)
                    {                        
                        cmdText = cmdTxt;
                        cmd.CommandText = cmdTxt;
                        // The scalar result is discarded; the call only executes the statement.
                        cmd.ExecuteScalar();
                    }
                    // Reached only after every statement succeeded. An empty list commits at once
                    // and returns true.
                    tx.Commit();
                    return true;
                }
                catch (SqlException exp)
                {
                    // tx stays null if Open or BeginTransaction threw, so the rollback is skipped.
                    // In that case error begins with "; Error:" because cmdText is still empty.
                    if (tx != null)
                        tx.Rollback();
                    error = cmdText + "; Error:" + exp.Message;
                    return false;
                }
            }
        }
        /// <summary>
        /// 得到时间
        /// </summary>
        public DateTime GetTime()
        {
            string errMsg;
            object obj = ExecuteScalar(CommandType.Text, "select getdate()", out errMsg);
            // A null result signals a caught error, and its message becomes the text of the thrown
            // exception.
            if (obj == null) throw new Exception(errMsg);
            return Convert.ToDateTime(obj);
        }

        public DateTime GetTime(ref string error)
        {
            object obj = ExecuteScalar(CommandType.Text, "select getdate()", out error);
            // On failure error carries the message and Convert.ToDateTime(null) returns
            // DateTime.MinValue. The returned time is meaningful only when error is empty.
            return Convert.ToDateTime(obj);
        }

        public bool GetTimeBool(out string error)
        {
            // True means the query returned a value. False means a SqlException was caught and its
            // message is in error.
            object obj = ExecuteScalar(CommandType.Text, "select getdate()", out error);
            if (obj == null) return false;
            else return true;
        }
    }

}
