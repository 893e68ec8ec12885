/*
 * Produces lowercase hex MD5 digests and a reversible DES transform for values placed in URLs.
 * UrlEncoding and UrlDecoding share the static key and IV, so a value decodes only with the same
 * pair that encoded it. ToHex renders both the digest and the ciphertext, and UrlDecoding reads
 * that hex back two characters per byte.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Utils
{
    /// <summary>
    /// 加密解密
    /// </summary>
    public static class SecurityHelper
    {
        /// <summary>
        /// DES 密钥与向量
        /// </summary>
        private static readonly byte[] desKey = Encoding.ASCII.GetBytes("Ut1l$Key");
        /// <summary>
        /// Each of these strings is eight ASCII characters, giving the eight bytes that DES needs
        /// for a key and an IV. Changing either one makes every previously issued encoded value
        /// undecodable.
        /// </summary>
        private static readonly byte[] desIV = Encoding.ASCII.GetBytes("Ut1l$IV8");

        /// <summary>
        /// MD5 加密，返回32位小写十六进制
        /// </summary>
        public static string EncryptMD5(string str)
        {
            using (MD5 md5 = MD5.Create())
            {
                // A null input makes Encoding.GetBytes throw ArgumentNullException.
                return ToHex(md5.ComputeHash(Encoding.UTF8.GetBytes(str)));
            }
        }

        /// <summary>
        /// 加密URL参数，结果为十六进制
        /// </summary>
        public static string UrlEncoding(string str)
        {
            using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
            using (ICryptoTransform encryptor = des.CreateEncryptor(desKey, desIV))
            {
                byte[] data = Encoding.UTF8.GetBytes(str);
                // The provider defaults to CBC with PKCS7 padding, so the output is a whole number
                // of 8-byte blocks; for example, "12" (two bytes) encrypts to one block, which is
                // 16 hex characters.
                return ToHex(encryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }

        /// <summary>
        /// 解密 UrlEncoding 的结果
        /// </summary>
        public static string UrlDecoding(string str)
        {
            // With an odd length, the last character is ignored. A non-hex pair throws
            // FormatException, and altered ciphertext usually fails the padding check with a
            // CryptographicException.
            byte[] data = new byte[str.Length / 2];
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = Convert.ToByte(str.Substring(i * 2, 2), 16);
            }
            using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
            using (ICryptoTransform decryptor = des.CreateDecryptor(desKey, desIV))
            {
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }

        private static string ToHex(byte[] bytes)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in bytes)
            {
                // The fixed two-digit width (0x0A becomes "0a") is what lets UrlDecoding split the
                // string into pairs.
                sb.Append(b.ToString("x2"));
            }
            return sb.ToString();
        }
    }
}
