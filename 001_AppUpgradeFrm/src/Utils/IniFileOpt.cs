/*
 * Reads an INI file line by line, keeping track of the current section, and returns the trimmed
 * value of the first matching key. When the file, section or key is missing, it returns false with
 * value set to "".
 */
using System;
using System.IO;

namespace AppUpgradeFrm.Utils
{
    /// <summary>
    /// INI读取，在托管代码中按 GetPrivateProfileString 的规则进行（Mono下没有kernel32）：
    /// 节名、键名不区分大小写，值去掉首尾空白，; 开头的行为注释
    /// </summary>
    public class IniFileOpt
    {
        /// <summary>
        /// 读取 path 中 [section] 下 key 的值，没有时为空串
        /// </summary>
        public bool GetIniConfig(string path, string section, string key, out string value)
        {
            value = "";
            if (!File.Exists(path))
                return false;
            string current = null;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.StartsWith(";"))
                    continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    // Until the first header is read, current is null, so keys written above every
                    // section never match.
                    current = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                // i > 0 skips lines that have no '=' or that start with '=', so an empty key name
                // never matches. Only the first '=' splits the line: " Key = a=b " in the right
                // section gives "a=b".
                int i = line.IndexOf('=');
                if (i > 0 && string.Equals(current, section, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(line.Substring(0, i).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    value = line.Substring(i + 1).Trim();
                    return true;
                }
            }
            return false;
        }
    }
}
