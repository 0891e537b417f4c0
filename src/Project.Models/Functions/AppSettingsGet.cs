using System;
using System.Configuration;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Project.Models.Functions
{
    public static class AppSettingsGet
    {
        public static bool ProductionMode
        {
            // A missing setting counts as false; a value that is neither "true" nor "false" (any
            // case) throws FormatException.
            get { return Convert.ToBoolean(ConfigurationManager.AppSettings["ProductionMode"] ?? "false"); }
        }

        /// <summary>
        /// Takes the first size bytes of the SHA-256 of TokenKey, so size must be at most 32.
        /// </summary>
        private static byte[] Key(int size)
        {
            using (var sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(ConfigurationManager.AppSettings["TokenKey"] ?? ""));
                byte[] key = new byte[size];
                Array.Copy(hash, key, size);
                return key;
            }
        }

        /// <summary>
        /// Encrypts the text (AES, key from the setting TokenKey) into base64
        /// </summary>
        public static string encrypt(string clearText)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = Key(32);
                aes.GenerateIV();
                using (var ms = new MemoryStream())
                {
                    // The IV goes ahead of the ciphertext, and Decrypt reads it back from the
                    // first 16 bytes.
                    ms.Write(aes.IV, 0, aes.IV.Length);
                    using (var cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        byte[] bytes = Encoding.UTF8.GetBytes(clearText);
                        cs.Write(bytes, 0, bytes.Length);
                    }
                    // Read only after the CryptoStream is closed, because closing writes the final
                    // padded block.
                    return Convert.ToBase64String(ms.ToArray());
                }
            }
        }

        /// <summary>
        /// Decrypts what encrypt made
        /// </summary>
        public static string Decrypt(string cipherText)
        {
            byte[] data = Convert.FromBase64String(cipherText);
            using (Aes aes = Aes.Create())
            {
                aes.Key = Key(32);
                byte[] iv = new byte[16];
                // Input under 16 bytes throws here; a wrong key or altered data throws while
                // reading.
                Array.Copy(data, iv, 16);
                aes.IV = iv;
                using (var ms = new MemoryStream(data, 16, data.Length - 16))
                using (var cs = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Read))
                using (var reader = new StreamReader(cs, Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
