/*
 * Produces hex MD5 digests of a string's UTF-8 bytes or of a file's contents. Both paths pass one
 * shared static MD5 instance to MD5Extension.ComputeHashHex.
 */
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace ExportAccountZSF
{
    public class MD5Helper
    {
        private static MD5 md5 = new MD5CryptoServiceProvider();

        public static string ComputeUTF8HashHex(string sText)
        {
            return MD5Extension.ComputeHashHex(md5, Encoding.UTF8.GetBytes(sText));
        }

        public static string ComputeFileHashHex(string fileName)
        {
            // The using block closes the file once the hash has been read from the stream.
            using (FileStream stream = File.OpenRead(fileName))
            {
                return MD5Extension.ComputeHashHex(md5, stream);
            }
        }
    }

}
