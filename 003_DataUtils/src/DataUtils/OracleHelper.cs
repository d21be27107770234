/*
 * Runs Oracle commands over a TCP connect descriptor that the constructor builds once from host,
 * service name, user and password, with the port either fixed at 1521 or supplied by the caller.
 * Each query method opens its own connection, adds the given parameters, runs the command and
 * disposes the connection before returning, so no connection or transaction outlives a call.
 * Oracle errors become a return value plus a message rather than an exception: -1 or null with
 * errMsg set, or false with error set for the batch. The two time helpers reuse ExecuteScalar to
 * read the server clock.
 */
using System;
using System.Data;
using System.Collections.Generic;
using Oracle.ManagedDataAccess.Client;

namespace DataUtils
{
    public class OracleHelper
    {
        /// <summary>
        /// These properties only record the constructor arguments. The connection string is built
        /// once in the constructor, so assigning them afterwards does not change which server later
        /// calls reach.
        /// </summary>
        public string Server { get; set; }
        public string Database { get; set; }
        public string Uid { get; set; }
        public string Password { get; set; }
        public string Port { get; set; }
        /// <summary>
        /// Holds the full connect descriptor used by every method. Only the constructors set it.
        /// </summary>
        private string ConnectionString = "";

        /// <summary>
        /// Fixes the port at 1521 and leaves Port null. The database argument is placed in
        /// SERVICE_NAME, so it must be an Oracle service name.
        /// </summary>
        public OracleHelper(string server, string database, string uid, string pwd)
        {
            Server = server;
            Database = database;
            Uid = uid;
            Password = pwd;
            string format = "Data Source=(DESCRIPTION =" +
                "(ADDRESS = (PROTOCOL = TCP)(HOST = {0})(PORT = 1521))" +
                "(CONNECT_DATA=(SERVICE_NAME = {1}))); Persist Security Info=True;" +
                "User ID={2};Password={3};";
            ConnectionString = string.Format(format, server, database, uid, pwd);
        }
        /// <summary>
        /// Builds the same descriptor, but the fifth argument fills placeholder {4}; for example,
        /// port "1522" produces (PORT = 1522).
        /// </summary>
        public OracleHelper(string server, string database, string uid, string pwd,string port)
        {
            Server = server;
            Database = database;
            Uid = uid;
            Password = pwd;
            Port = port;
            string format = "Data Source=(DESCRIPTION =" +
                "(ADDRESS = (PROTOCOL = TCP)(HOST = {0})(PORT = {4}))" +
                "(CONNECT_DATA=(SERVICE_NAME = {1}))); Persist Security Info=True;" +
                "User ID={2};Password={3};";
            ConnectionString = string.Format(format, server, database, uid, pwd,port);
        }

        /// <summary>
        /// 执行不返回记录集的操作
        /// </summary>
        public int ExecuteNonQuery(CommandType cmdType, string cmdText, out string errMsg, params OracleParameter[] commandParameters)
        {
            // errMsg is cleared first, so an empty value means success. Only OracleException is
            // caught; any other exception type propagates to the caller.
            errMsg = "";
            try
            {
                using (OracleConnection conn = new OracleConnection(ConnectionString))
                {
                    conn.Open();
                    using (OracleCommand cmd = new OracleCommand(cmdText, conn))
                    {
                        cmd.CommandType = cmdType;
                        // With no parameters, params supplies an empty array. The null check
                        // covers a caller passing null explicitly.
                        if (commandParameters != null)
                        {
                            foreach (OracleParameter para in commandParameters)
                                cmd.Parameters.Add(para);
                        }

                        // Returns the driver's affected-row count. The -1 returned below marks
                        // failure, and a non-empty errMsg is what identifies it.
                        return cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (OracleException oex)
            {
                errMsg = oex.Message;
                return -1;
            }
        }

        /// <summary>
        /// 执行返回表格记录集数据的操作
        /// </summary>
        public DataTable ExecuteQuery(CommandType cmdType, string cmdText, out string errMsg, params OracleParameter[] commandParameters)
        {
            errMsg = "";
            try
            {
                using (OracleConnection conn = new OracleConnection(ConnectionString))
                {
                    conn.Open();
                    using (OracleCommand cmd = new OracleCommand(cmdText, conn))
                    {
                        cmd.CommandType = cmdType;
                        if (commandParameters != null)
                        {
                            foreach (OracleParameter para in commandParameters)
                                cmd.Parameters.Add(para);
                        }

                        using (OracleDataAdapter sda = new OracleDataAdapter(cmd))
                        {
                            using (DataSet ds = new DataSet())
                            {
                                // Fill adds one table per result set, and only the first is
                                // returned. A command that yields no result set leaves Tables
                                // empty, so Tables[0] throws an IndexOutOfRangeException that is
                                // not caught here.
                                sda.Fill(ds);
                                return ds.Tables[0];
                            }
                        }
                    }
                }
            }
            catch (OracleException oex)
            {
                errMsg = oex.Message;
                return null;
            }
        }

        /// <summary>
        /// 得到结果集中的第一行的第一列
        /// </summary>
        public object ExecuteScalar(CommandType cmdType, string cmdText,out string errMsg, params OracleParameter[] commandParameters)
        {
            errMsg = "";
            try
            {
                using (OracleConnection conn = new OracleConnection(ConnectionString))
                {
                    conn.Open();
                    using (OracleCommand cmd = new OracleCommand(cmdText, conn))
                    {
                        cmd.CommandType = cmdType;
                        if (commandParameters != null)
                        {
                            foreach (OracleParameter para in commandParameters)
                                cmd.Parameters.Add(para);
                        }

                        // A null return comes both from an empty result and from a caught error. A
                        // database NULL comes back as DBNull.Value instead.
                        return cmd.ExecuteScalar();
                    }
                }
            }
            catch (OracleException oex)
            {
                errMsg = oex.Message;
                return null;
            }
        }

        /// <summary>
        /// 执行多行sql 在一个事务
        /// </summary>
        public bool ExecuteBatch(List<string> cmdTexts, ref string error)
        {
            // Remembers the statement currently running so the error message can name it. It stays
            // empty if opening the connection fails.
            string cmdText = "";
            OracleTransaction tx = null;
            using (OracleConnection conn = new OracleConnection(ConnectionString))
            {
                try
                {
                    conn.Open();
                    // Every statement runs on this one transaction and one command object, so they
                    // commit or roll back together.
                    tx = conn.BeginTransaction();
                    using OracleCommand cmd = new OracleCommand();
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
                    // Reached only when every statement succeeded. An empty list commits an empty
                    // transaction and returns true.
                    tx.Commit();
                    return true;
                }
                catch (OracleException exp)
                {
                    // tx is still null when Open or BeginTransaction threw, and then there is
                    // nothing to roll back.
                    if (tx != null)
                        tx.Rollback();
                    // If the second statement fails, error becomes that statement's text followed
                    // by "; Error:" and the Oracle message. On success error is left untouched.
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
            // SYSDATE from dual returns the database server's clock, not the local machine's.
            object obj = ExecuteScalar(CommandType.Text, "SELECT SYSDATE FROM dual", out errMsg);
            // A null result means ExecuteScalar caught an error, so its message is thrown as a
            // general Exception.
            if (obj == null) throw new Exception(errMsg);
            return Convert.ToDateTime(obj);
        }

        public DateTime GetTime(ref string error)
        {
            // No null check is made here. On failure error holds the message and
            // Convert.ToDateTime(null) yields DateTime.MinValue, so callers must test error. On
            // success error is reset to an empty string.
            object obj = ExecuteScalar(CommandType.Text, "SELECT SYSDATE FROM dual", out error);
            return Convert.ToDateTime(obj);
        }
    }

}
