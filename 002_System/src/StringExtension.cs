/*
 * String helpers for cutting text between markers, dropping line breaks, splitting by regex and
 * removing a fixed list of substrings.
 */
using System;
using System.Text.RegularExpressions;

namespace System
{
    public static class StringExtension
    {
        public static string Substring(this string str, string tou, string wei, int start = 0)
        {
            // Returns the text after the first tou at or after start, up to the next wei; an empty
            // marker means the start or end, and a missing marker gives "". For example, "a[b]c"
            // with "[" and "]" gives "b".
            int i = start;
            if (!string.IsNullOrEmpty(tou))
            {
                i = str.IndexOf(tou, i);
                if (i < 0)
                {
                    return "";
                }
                i += tou.Length;
            }
            int j = str.Length;
            if (!string.IsNullOrEmpty(wei))
            {
                j = str.IndexOf(wei, i);
                if (j < 0)
                {
                    return "";
                }
            }
            return str.Substring(i, j - i);
        }

        public static string TrimEnter(this string str)
        {
            if (!string.IsNullOrWhiteSpace(str))
            {
                str = str.Trim();
                // Line breaks inside the text are removed without adding spaces; null or
                // whitespace-only input comes back unchanged.
                str = str.Replace("\r", "");
                str = str.Replace("\n", "");
            }
            return str;
        }

        public static string[] Split(this string str, string pattern)
        {
            return System.Text.RegularExpressions.Regex.Split(str, pattern);
        }

        public static string jing_hua(this string str)
        {
            if (string.IsNullOrEmpty(str)) return str;
            else return str.Replace("国税", "").Replace("地税", "").Replace("电子税务局", "").Replace("税务局", "").Replace("税局", "").Replace("个税", "").Replace("国家税务", "").Replace("总局", "").Replace("局", "").Replace("综合服务平台", "平台");
        }


    }
}
