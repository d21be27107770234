/*
 * Runs one query against a MySQL server and returns the rows as a DataTable, opening and disposing
 * a fresh connection for each call. Parameters are added in the order given, and a null array is
 * allowed. A MySqlException comes back as its message in errMsg with a null table, and errMsg
 * stays "" on success. Exceptions of other types are not caught and reach the caller.
 */
using System.Data;
using MySql.Data.MySqlClient;

namespace DataUtils
{
    /// <summary>
    /// Same error-reporting pattern as SqlServerHelper, using MySQL / MariaDB.
    /// </summary>
    public class MySqlHelper
    {
        private string ConnectionString = "";

        /// <summary>
        /// The connection string is built once here; every ExecuteQuery opens its own connection
        /// from it.
        /// </summary>
        public MySqlHelper(string _server, string _database, string _uid, string _pwd)
        {
            ConnectionString = "server=" + _server + ";database=" + _database + ";uid=" + _uid + ";pwd=" + _pwd + ";";
        }

        /// <summary>
        /// 执行返回表格记录集数据的操作
        /// </summary>
        public DataTable ExecuteQuery(CommandType cmdType, string cmdText, out string errMsg, params MySqlParameter[] commandParameters)
        {
            errMsg = "";
            try
            {
                using (MySqlConnection conn = new MySqlConnection(ConnectionString))
                {
                    // The connection is opened before Fill, so the adapter leaves it open and the
                    // using block closes it.
                    conn.Open();
                    using (MySqlCommand cmd = new MySqlCommand(cmdText, conn))
                    {
                        cmd.CommandType = cmdType;
                        if (commandParameters != null)
                        {
                            foreach (MySqlParameter para in commandParameters)
                                cmd.Parameters.Add(para);
                        }
                        using (MySqlDataAdapter sda = new MySqlDataAdapter(cmd))
                        {
                            DataTable dt = new DataTable();
                            sda.Fill(dt);
                            return dt;
                        }
                    }
                }
            }
            catch (MySqlException ex)
            {
                errMsg = ex.Message;
                return null;
            }
        }
    }
}
