/*
 * Appends a line with a timestamp to one file per day under AppPath\Log, and creates the folder
 * when needed. Every exception is swallowed, so a logging failure never reaches the caller.
 */
using System;
using System.IO;

namespace AppUpgradeFrm.Utils
{
    public class LogHelper
    {
        /// <summary>
        /// 写入升级程序目录下 Log\yyyyMMdd.txt，每天一个文件，追加
        /// </summary>
        public static void WriteLine(string text)
        {
            try
            {
                string LogPath = Path.Combine(PublicVar.AppPath, "Log");
                if (!Directory.Exists(LogPath)) Directory.CreateDirectory(LogPath);
                File.AppendAllText(Path.Combine(LogPath, DateTime.Now.ToString("yyyyMMdd") + ".txt"),
                    DateTime.Now.ToString("[yyyy-MM-dd HH:mm:ss] ") + text + "\r\n");
            }
            catch (Exception ex)
            {
            }
        }
    }
}
