/*
 * Supplies the application base directory and a millisecond count since 1970, measured against
 * local time shifted eight hours.
 */
using System;
using System.Web;
using Newtonsoft.Json;

namespace ExportAccountEDZ
{
    class PublicVar
    {
        public static string AppPath = AppDomain.CurrentDomain.BaseDirectory;
        private static DateTime Jan1st1970 = new DateTime(1970, 1, 1, 0, 0, 0);
        public static long currentTimeMillis()
        {
            // The result equals Unix epoch milliseconds only when the machine's local clock runs
            // at UTC+8.
            return (long)(DateTime.Now - Jan1st1970.AddHours(8)).TotalMilliseconds;
        }
    }
}
