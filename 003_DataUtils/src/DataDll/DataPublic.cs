using System;
using System.IO;

namespace DataDll
{
    public static class DataPublic
    {
        /// <summary>
        /// The folder of the running program, ending in a separator.
        /// </summary>
        public static string AppPath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
    }
}
