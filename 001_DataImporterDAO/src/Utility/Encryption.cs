using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace DataImporterDAO.Utility
{
    /// <summary>
    /// Symmetric encryption of the passwords and API keys kept in the configuration files.
    /// AES-256 in CBC mode; the AES key is the SHA-256 hash of the key text and a random IV is
    /// written in front of the cipher text. Callers store Encrypt's result as Base64 and give that
    /// Base64 text back to Decrypt.
    /// </summary>
    public static class Encryption
    {
        private const int IvLength = 16;

        public static byte[] Encrypt(string plainText, string key)
        {
            byte[] plainBytes = Encoding.UTF8.GetBytes(plainText ?? string.Empty);

            using (Aes aes = CreateAes(key))
            {
                aes.GenerateIV();
                using (MemoryStream output = new MemoryStream())
                {
                    output.Write(aes.IV, 0, aes.IV.Length);
                    using (ICryptoTransform encryptor = aes.CreateEncryptor())
                    using (CryptoStream cryptoStream = new CryptoStream(output, encryptor, CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(plainBytes, 0, plainBytes.Length);
                        cryptoStream.FlushFinalBlock();
                    }
                    return output.ToArray();
                }
            }
        }

        /// <summary>
        /// An empty or null text is given back as it is (nothing was stored). A text that is not
        /// Base64 throws FormatException; one encrypted with another key throws
        /// CryptographicException, or now and then gives meaningless text.
        /// </summary>
        public static string Decrypt(string cipherText, string key)
        {
            if (string.IsNullOrEmpty(cipherText))
            {
                return cipherText;
            }

            byte[] cipherBytes = Convert.FromBase64String(cipherText);
            if (cipherBytes.Length <= IvLength)
            {
                throw new CryptographicException("The encrypted text is too short.");
            }

            using (Aes aes = CreateAes(key))
            {
                byte[] iv = new byte[IvLength];
                Array.Copy(cipherBytes, iv, IvLength);
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    byte[] plainBytes = decryptor.TransformFinalBlock(cipherBytes, IvLength, cipherBytes.Length - IvLength);
                    return Encoding.UTF8.GetString(plainBytes);
                }
            }
        }

        private static Aes CreateAes(string key)
        {
            Aes aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            using (SHA256 sha256 = SHA256.Create())
            {
                aes.Key = sha256.ComputeHash(Encoding.UTF8.GetBytes(key ?? string.Empty));
            }
            return aes;
        }
    }
}
