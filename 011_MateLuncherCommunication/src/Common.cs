using System;
using System.Security.Cryptography;
using System.Text;

namespace MateLuncher.Communication
{
    /// <summary>
    /// Helpers of the frame codec: the DES cipher of frames whose Encrypt byte is 1, and hex text
    /// for the log.
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// The DES key (and IV) both ends of the link share.
        /// </summary>
        public static byte[] DesKey { get; set; } = Encoding.ASCII.GetBytes("MateLnch");

        public static byte[] DesEncrypt(byte[] data)
        {
            using (DES des = CreateDes())
            using (ICryptoTransform encryptor = des.CreateEncryptor())
            {
                return encryptor.TransformFinalBlock(data, 0, data.Length);
            }
        }

        public static byte[] DesDecrypt(byte[] data)
        {
            using (DES des = CreateDes())
            using (ICryptoTransform decryptor = des.CreateDecryptor())
            {
                return decryptor.TransformFinalBlock(data, 0, data.Length);
            }
        }

        public static string ToHexString(byte[] data)
        {
            return data == null ? string.Empty : BitConverter.ToString(data).Replace("-", " ");
        }

        private static DES CreateDes()
        {
            DES des = DES.Create();
            des.Key = DesKey;
            des.IV = DesKey;
            des.Mode = CipherMode.CBC;
            des.Padding = PaddingMode.PKCS7;
            return des;
        }
    }
}
