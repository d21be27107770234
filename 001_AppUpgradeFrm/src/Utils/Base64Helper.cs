/*
 * Turns Base64 text back into a UTF-8 string; text that is not valid Base64 makes
 * Convert.FromBase64String throw FormatException.
 */
using System;
using System.Text;

namespace AppUpgradeFrm.Utils
{
    public class Base64Helper
    {
        /// <summary>
        /// Base64（UTF-8）解码
        /// </summary>
        public static string Base64Decode(string value)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(value));
        }
    }
}
