using System;
using System.Security.Cryptography;
using System.Text;

namespace Com.Zenvelin.Utils
{
    /// <summary>
    /// Reversible encryption of short strings (AES with a key and IV made from the given key),
    /// written as hex so that the result can name a file; the same input gives the same output.
    /// </summary>
    public static class SecurityUtil
    {
        public static string Encrypt(string text, string key)
        {
            using (var aes = Create(key))
            using (var encryptor = aes.CreateEncryptor())
            {
                byte[] data = Encoding.UTF8.GetBytes(text);
                return Convert.ToHexString(encryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }

        public static string Decrypt(string text, string key)
        {
            using (var aes = Create(key))
            using (var decryptor = aes.CreateDecryptor())
            {
                byte[] data = Convert.FromHexString(text);
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }

        private static Aes Create(string key)
        {
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(key));
            var aes = Aes.Create();
            aes.Key = hash;
            aes.IV = MD5.HashData(hash);
            return aes;
        }
    }
}
