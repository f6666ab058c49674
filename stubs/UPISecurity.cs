// Stand-in for the bank's UPI kit (UPIKit.UPISecurity), which no package registry serves.
// Messages are AES-128 in ECB mode with PKCS7 padding; the key is the merchant key read as
// 32 hex digits and the cipher text is written as hex.
using System;
using System.Security.Cryptography;
using System.Text;

namespace UPIKit
{
    public static class UPISecurity
    {
        public static string Encrypt(string text, string key)
        {
            byte[] plain = Encoding.UTF8.GetBytes(text);
            using (Aes aes = CreateAes(key))
            {
                byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
                return BitConverter.ToString(cipher).Replace("-", "").ToLowerInvariant();
            }
        }

        /// <summary>Throws when the text is not hex or does not decrypt with the key.</summary>
        public static string Decrypt(string hex, string key)
        {
            byte[] cipher = FromHex(hex);
            using (Aes aes = CreateAes(key))
            {
                return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(cipher, 0, cipher.Length));
            }
        }

        private static Aes CreateAes(string key)
        {
            Aes aes = Aes.Create();
            aes.Mode = CipherMode.ECB;
            aes.Padding = PaddingMode.PKCS7;
            aes.Key = FromHex(key);
            return aes;
        }

        private static byte[] FromHex(string hex)
        {
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
            }
            return bytes;
        }
    }
}
