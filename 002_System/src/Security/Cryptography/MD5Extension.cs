using System.IO;
using System.Security.Cryptography;

namespace System.Security.Cryptography
{
    public static class MD5Extension
    {

        /// <summary>
        /// 计算哈希值
        /// </summary>
        /// <param name="md5">MD5对象</param>
        /// <param name="buffer">要计算哈希值的对象</param>
        /// <returns>16 进制字符串</returns>
        public static string ComputeHashHex(this MD5 md5, byte[] buffer)
        {
            // MD5 always yields 16 bytes, so the hex string has a fixed length.
            return ConvertEx.BytesToHex(md5.ComputeHash(buffer));
        }

        /// <summary>
        /// 计算哈希值
        /// </summary>
        /// <param name="md5">MD5对象</param>
        /// <param name="stream">要计算哈希值的对象</param>
        /// <returns>16 进制字符串</returns>
        public static string ComputeHashHex(this MD5 md5, Stream stream)
        {
            // Hashes from the stream's current position to its end and leaves the stream consumed.
            return ConvertEx.BytesToHex(md5.ComputeHash(stream));
        }
    }
}
