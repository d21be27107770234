/*
 * Ends every running process whose name equals the given file name without its extension, e.g.
 * "Main.exe" matches processes named Main.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace AppUpgradeFrm.Utils
{
    public class ProcHelper
    {
        /// <summary>
        /// 结束所有名为 exeName（带或不带扩展名）的进程
        /// </summary>
        public static void Kill2(string exeName)
        {
            foreach (Process p in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(exeName)))
            {
                try
                {
                    p.Kill();
                    // Waits at most five seconds for each process to exit. A failure on one
                    // process is logged and the loop goes on to the next.
                    p.WaitForExit(5000);
                }
                catch (Exception ex)
                {
                    LogHelper.WriteLine("ProcHelper_Kill2：" + ex.Message);
                }
            }
        }
    }
}
