using System.Text;

namespace System
{
    public static class ConvertEx
    {
        /// <summary>
        /// Lower-case hex, two characters a byte, e.g. { 0x0f, 0xa0 } gives "0fa0".
        /// </summary>
        public static string BytesToHex(byte[] bytes)
        {
            StringBuilder sb = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
            {
                sb.Append(b.ToString("x2"));
            }
            return sb.ToString();
        }
    }
}
