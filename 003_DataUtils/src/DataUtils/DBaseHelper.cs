using System;
using System.Data;
using System.Data.OleDb;

namespace DataUtils
{
    /// <summary>
    /// Reads dBase (.dbf) tables in a folder through OleDb. OleDb providers exist on Windows only;
    /// elsewhere every call ends in its error path.
    /// </summary>
    public class DBaseHelper
    {
        private string ConnectionString = "";

        public DBaseHelper(string folder)
        {
            ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + folder + ";Extended Properties=dBASE IV;";
        }

        /// <summary>
        /// 执行返回表格记录集数据的操作
        /// </summary>
        public DataTable ExecuteQuery(CommandType cmdType, string cmdText, out string errMsg, params OleDbParameter[] commandParameters)
        {
            errMsg = "";
            try
            {
                using (OleDbConnection conn = new OleDbConnection(ConnectionString))
                {
                    conn.Open();
                    using (OleDbCommand cmd = new OleDbCommand(cmdText, conn))
                    {
                        cmd.CommandType = cmdType;
                        if (commandParameters != null)
                        {
                            foreach (OleDbParameter para in commandParameters)
                                cmd.Parameters.Add(para);
                        }
                        using (OleDbDataAdapter sda = new OleDbDataAdapter(cmd))
                        {
                            DataTable dt = new DataTable();
                            sda.Fill(dt);
                            return dt;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On systems without OleDb the provider itself throws PlatformNotSupportedException.
                errMsg = ex.Message;
                return null;
            }
        }
    }
}
