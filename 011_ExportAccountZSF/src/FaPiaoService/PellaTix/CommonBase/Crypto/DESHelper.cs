/*
 * Wraps DESCryptoServiceProvider in layers. The core overloads run a provider's encryptor or
 * decryptor over the whole input in one call. The key/IV overloads build and dispose a provider
 * set up with the given mode and padding, CBC and PKCS7 by default. The Base64 overloads convert
 * ciphertext to or from Base64 text, and the string overloads also turn text, key and IV into
 * bytes with a named encoding. Decryption succeeds only with the same key, IV, mode, padding and
 * encoding used to encrypt.
 */
using System;
using System.Text;

namespace FaPiaoService.PellaTix.CommonBase.Crypto
{
    class DESHelper
    {

        #region DES加解密操作

        #region 加密 des 加密算法

        /// <summary>
        /// 实现des加密 
        /// </summary>
        /// <param name="yw">原文</param>
        /// <param name="rm">DESCryptoServiceProvider</param>
        /// <returns>返回加密后的数值</returns>
        public static byte[] Encrypt(byte[] yw, System.Security.Cryptography.DESCryptoServiceProvider rm)
        {
            // A new transform is created on every call. TransformFinalBlock handles the entire
            // input at once and adds the padding. With PKCS7 it always adds 1 to 8 bytes, so 13
            // bytes become 16 and 16 bytes become 24.
            System.Security.Cryptography.ICryptoTransform cTransform = rm.CreateEncryptor();
            byte[] resultArray = cTransform.TransformFinalBlock(yw, 0, yw.Length);
            return resultArray;
        }


        /// <summary>
        /// des加密
        /// </summary>
        /// <param name="yw">明文</param>
        /// <param name="key">密钥key</param>
        /// <param name="iv">iv</param>
        /// <param name="cm">CipherMode</param>
        /// <param name="pm">PaddingMode</param>
        /// <returns>byte[]</returns>
        public static byte[] Encrypt(byte[] yw, byte[] key, byte[] iv,
                                              System.Security.Cryptography.CipherMode cm = System.Security.Cryptography.CipherMode.CBC,
                                              System.Security.Cryptography.PaddingMode pm = System.Security.Cryptography.PaddingMode.PKCS7)
        {
            // The provider lives only for this call and is disposed when the result returns. DES
            // needs an 8-byte key and an 8-byte IV, and setting any other length throws here.
            using (
            System.Security.Cryptography.DESCryptoServiceProvider descsp = new System.Security.Cryptography.DESCryptoServiceProvider()
            {
                Key = key,
                IV = iv,
                Mode = cm,
                Padding = pm
            })
            {

                return DESHelper.Encrypt(yw, descsp);
            }
        }



        /// <summary>
        /// des加密
        /// </summary>
        /// <param name="yw"></param>
        /// <param name="key">密钥key</param>
        /// <param name="iv">iv</param>
        /// <param name="cm">CipherMode</param>
        /// <param name="pm">PaddingMode</param>
        /// <returns></returns>
        public static string EncryptWithBase64(byte[] yw, byte[] key, byte[] iv,
                                  System.Security.Cryptography.CipherMode cm = System.Security.Cryptography.CipherMode.CBC,
                                  System.Security.Cryptography.PaddingMode pm = System.Security.Cryptography.PaddingMode.PKCS7)
        {

            // Base64 adds about a third in length, so 16 ciphertext bytes become 24 characters.
            return Convert.ToBase64String(DESHelper.Encrypt(yw, key, iv, cm, pm));
        }



        /// <summary>
        /// des加密
        /// </summary>
        /// <param name="yw"></param>
        /// <param name="key">密钥</param>
        /// <param name="iv">iv</param>
        /// <param name="encode">UTF-8,ASCII,UNICODE,GB18030</param>
        /// <param name="cm">CipherMode</param>
        /// <param name="pm">PaddingMode</param>
        /// <returns></returns>
        public static string EncryptWithBase64(string yw, string key, string iv, string encode = "UTF-8",
                                              System.Security.Cryptography.CipherMode cm = System.Security.Cryptography.CipherMode.CBC,
                                              System.Security.Cryptography.PaddingMode pm = System.Security.Cryptography.PaddingMode.PKCS7)

        {

            // Key and IV go through the same encoding as the text. In UTF-8, 8 ASCII characters
            // give the 8 bytes DES needs, but multi-byte characters change the count. An unknown
            // encoding name makes GetEncoding throw.
            return Convert.ToBase64String(DESHelper.Encrypt(Encoding.GetEncoding(encode).GetBytes(yw),
                                                            Encoding.GetEncoding(encode).GetBytes(key),
                                                            Encoding.GetEncoding(encode).GetBytes(iv),
                                                            cm, pm));
        }
        #endregion

        #region DES 解密（解密和加密方法使用参数一样不变）

        /// <summary>
        /// 实现des解密 
        /// </summary>
        /// <param name="mw">密文</param>
        /// <param name="rm">DESCryptoServiceProvider</param>
        /// <returns>byte[]</returns>
        public static byte[] Decrypt(byte[] mw, System.Security.Cryptography.DESCryptoServiceProvider rm)
        {
            // With PKCS7 the padding bytes are stripped from the result. A wrong key, IV or mode
            // usually shows up as a padding error thrown here.
            System.Security.Cryptography.ICryptoTransform cTransform = rm.CreateDecryptor();
            byte[] resultArray = cTransform.TransformFinalBlock(mw, 0, mw.Length);
            return resultArray;
        }




        /// <summary>
        /// des解密
        /// </summary>
        /// <param name="mw"></param>
        /// <param name="key">密钥</param>
        /// <param name="iv">iv</param>
        /// <param name="cm">CipherMode</param>
        /// <param name="pm">PaddingMode</param>
        /// <returns></returns>
        public static byte[] Decrypt(byte[] mw, byte[] key, byte[] iv,
                                      System.Security.Cryptography.CipherMode cm = System.Security.Cryptography.CipherMode.CBC,
                                      System.Security.Cryptography.PaddingMode pm = System.Security.Cryptography.PaddingMode.PKCS7)
        {

            using (
            System.Security.Cryptography.DESCryptoServiceProvider descsp = new System.Security.Cryptography.DESCryptoServiceProvider()
            {
                Key = key,
                IV = iv,
                Mode = cm,
                Padding = pm
            })
            {

                // The provider is disposed after this call, in the same way as in the encrypt
                // overload.
                return Decrypt(mw, descsp);
            }
        }



        /// <summary>
        /// des解密
        /// </summary>
        /// <param name="mw">密文</param>
        /// <param name="key"></param>
        /// <param name="iv"></param>
        /// <param name="cm"></param>
        /// <param name="pm"></param>
        /// <returns></returns>
        public static byte[] DecryptWithBase64(string mw, byte[] key, byte[] iv,
                                             System.Security.Cryptography.CipherMode cm = System.Security.Cryptography.CipherMode.CBC,
                                             System.Security.Cryptography.PaddingMode pm = System.Security.Cryptography.PaddingMode.PKCS7)
        {

            // Base64 is decoded first, so malformed text throws FormatException before any
            // decryption happens.
            return DESHelper.Decrypt(Convert.FromBase64String(mw), key, iv, cm, pm);
        }


        /// <summary>
        /// des解密
        /// </summary>
        /// <param name="mw">密文</param>
        /// <param name="key">密钥</param>
        /// <param name="iv">iv</param>
        /// <param name="encode">UTF-8,ASCII,UNICODE,GB18030</param>
        /// <param name="cm"></param>
        /// <param name="pm"></param>
        /// <returns></returns>
        public static string DecryptWithBase64(string mw, string key, string iv, string encode = "UTF-8",
                                             System.Security.Cryptography.CipherMode cm = System.Security.Cryptography.CipherMode.CBC,
                                              System.Security.Cryptography.PaddingMode pm = System.Security.Cryptography.PaddingMode.PKCS7)
        {

            // The plaintext is decoded with the same encoding name used for key and IV. It must
            // match the encoding used to encrypt for the text to round-trip.
            return Encoding.GetEncoding(encode).GetString(DESHelper.Decrypt(Convert.FromBase64String(mw),
                                                                           Encoding.GetEncoding(encode).GetBytes(key),
                                                                           Encoding.GetEncoding(encode).GetBytes(iv),
                                                                           cm, pm));
        }
        #endregion

        #endregion
    }
}
