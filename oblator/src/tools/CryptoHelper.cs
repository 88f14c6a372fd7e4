/*
 * Encrypts the account texts kept in the cache file with AES under one fixed key, derived from a
 * constant text. Encrypt stores the output as Base64 of the IV followed by the cipher bytes, and
 * Decrypt splits it the same way.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace oblator.tools
{
    /// <summary>
    /// 加密缓存文件中保存的账号信息
    /// </summary>
    internal static class CryptoHelper
    {
        /// <summary>
        /// SHA-256 gives 32 bytes, so this is an AES-256 key, and it is the same on every run,
        /// which Decrypt relies on.
        /// </summary>
        private static readonly byte[] KEY = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("qcdldplus.cachedata.accounts"));

        /// <summary>
        /// AES 加密，结果为 Base64 文本（随机 IV 在前），可直接放进 JSON 字符串
        /// </summary>
        internal static string Encrypt(string plainText)
        {
            // Aes.Create defaults to CBC with PKCS7 padding and a new random IV, so the same text
            // encrypts differently each time.
            using (Aes aes = Aes.Create())
            {
                aes.Key = KEY;
                byte[] data = Encoding.UTF8.GetBytes(plainText);
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    byte[] cipher = encryptor.TransformFinalBlock(data, 0, data.Length);
                    // For example, 5 bytes of text pad to one 16-byte block, so the result is 16
                    // IV bytes plus 16 cipher bytes, or 32 bytes, which is 44 Base64 characters.
                    byte[] result = new byte[aes.IV.Length + cipher.Length];
                    aes.IV.CopyTo(result, 0);
                    cipher.CopyTo(result, aes.IV.Length);
                    return Convert.ToBase64String(result);
                }
            }
        }

        /// <summary>
        /// 解密 Encrypt 的结果
        /// </summary>
        internal static string Decrypt(string cipherText)
        {
            byte[] data = Convert.FromBase64String(cipherText);
            using (Aes aes = Aes.Create())
            {
                aes.Key = KEY;
                // BlockSize is 128 bits, so the first 16 bytes are read as the IV that Encrypt
                // wrote first.
                byte[] iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    // Everything after the IV is cipher text, and padding is removed by the
                    // decryptor.
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length));
                }
            }
        }
    }
}
