/*
 * Opens a new connection to a SQLite file for each call and closes it before returning.
 * ExecuteNonQuery and ExecuteQuery return -1 or null when an SQLiteException occurs, with its
 * message in errMsg, and leave errMsg as "" on success. ExecuteBatch runs a list of statements in
 * one transaction and reports only true or false. None of the three methods catches exceptions of
 * other types.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;

namespace DataUtils
{
    /// <summary>
    /// Same error-reporting pattern as SqlServerHelper, on a local SQLite file. The password is
    /// not applied: the SQLite build in use has no encryption codec.
    /// </summary>
    public class SQLiteHelper
    {
        private string ConnectionString = "";

        /// <summary>
        /// password is accepted but never goes into the connection string.
        /// </summary>
        public SQLiteHelper(string dbPath, string password)
        {
            // Pooling=False means closing a connection really closes it, so no connection stays
            // open on the file between calls.
            ConnectionString = "Data Source=" + dbPath + ";Pooling=False;";
        }

        /// <summary>
        /// 执行不返回记录集的操作
        /// </summary>
        public int ExecuteNonQuery(CommandType cmdType, string cmdText, out string errMsg, params SQLiteParameter[] commandParameters)
        {
            errMsg = "";
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(ConnectionString))
                {
                    conn.Open();
                    using (SQLiteCommand cmd = new SQLiteCommand(cmdText, conn))
                    {
                        cmd.CommandType = cmdType;
                        if (commandParameters != null)
                        {
                            foreach (SQLiteParameter para in commandParameters)
                                cmd.Parameters.Add(para);
                        }
                        // Returns whatever the provider's ExecuteNonQuery reports, usually the
                        // number of rows changed; callers should look at errMsg as well, since a
                        // failure also returns -1.
                        return cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (SQLiteException ex)
            {
                errMsg = ex.Message;
                return -1;
            }
        }

        /// <summary>
        /// 执行返回表格记录集数据的操作
        /// </summary>
        public DataTable ExecuteQuery(CommandType cmdType, string cmdText, out string errMsg, params SQLiteParameter[] commandParameters)
        {
            errMsg = "";
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(ConnectionString))
                {
                    conn.Open();
                    using (SQLiteCommand cmd = new SQLiteCommand(cmdText, conn))
                    {
                        cmd.CommandType = cmdType;
                        if (commandParameters != null)
                        {
                            foreach (SQLiteParameter para in commandParameters)
                                cmd.Parameters.Add(para);
                        }
                        using (SQLiteDataAdapter sda = new SQLiteDataAdapter(cmd))
                        {
                            DataTable dt = new DataTable();
                            sda.Fill(dt);
                            return dt;
                        }
                    }
                }
            }
            catch (SQLiteException ex)
            {
                errMsg = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// 执行多行sql 在一个事务
        /// </summary>
        public bool ExecuteBatch(List<string> cmdTexts)
        {
            using (SQLiteConnection conn = new SQLiteConnection(ConnectionString))
            {
                // tx is declared outside the try so the catch can reach it. It stays null if Open
                // or BeginTransaction throws, and then there is nothing to roll back.
                SQLiteTransaction tx = null;
                try
                {
                    conn.Open();
                    tx = conn.BeginTransaction();
                    // One command object is reused for every statement, each bound to tx, and the
                    // statements run in list order. An empty list commits an empty transaction and
                    // returns true.
                    using (SQLiteCommand cmd = new SQLiteCommand(conn))
                    {
                        cmd.Transaction = tx;
                        foreach (string cmdText in cmdTexts)
                        {
                            cmd.CommandText = cmdText;
                            cmd.ExecuteNonQuery();
                        }
                    }
                    // Nothing is kept until Commit. If any statement throws an SQLiteException,
                    // the catch rolls back every earlier statement of the batch and returns false.
                    tx.Commit();
                    return true;
                }
                catch (SQLiteException)
                {
                    if (tx != null)
                        tx.Rollback();
                    return false;
                }
            }
        }
    }
}
