using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LicenseManagerForRvt.Helpers
{
    /// <summary>
    /// Provides AES-256-CBC encryption/decryption with PBKDF2-HMACSHA256 key derivation.
    /// </summary>
    public static class EncryptHelper
    {
        private const string Passphrase = "CHANGE_ME_PASSPHRASE";

        /// <summary>
        /// Encrypts the string's UTF-8 bytes and returns the JSON envelope.
        /// </summary>
        public static string EncryptString(string inputString)
        {
            return EncryptBytes(Encoding.UTF8.GetBytes(inputString));
        }

        /// <summary>
        /// Encrypts raw bytes and returns a JSON string containing salt, iv, and ciphertext (Base64).
        /// </summary>

        public static string EncryptBytes(byte[] plaintext)
        {
            using var aes = Aes.Create();
            aes.KeySize = 256;
            aes.BlockSize = 128;
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;

            // 固定色　salt で鍵を生成
            byte[] salt = FixedSalt;

            using var pbkdf2 = new Rfc2898DeriveBytes(Passphrase, salt, 100_000, HashAlgorithmName.SHA256);
            aes.Key = pbkdf2.GetBytes(32);
            aes.GenerateIV();

            byte[] cipherBytes;
            using (var ms = new MemoryStream())
            {
                using (var cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    cs.Write(plaintext, 0, plaintext.Length);
                    cs.FlushFinalBlock();
                    cipherBytes = ms.ToArray();
                }
            }

            // 変換 → Base64
            var payload = new
            {
                salt = Convert.ToBase64String(salt),
                iv = Convert.ToBase64String(aes.IV),
                ciphertext = Convert.ToBase64String(cipherBytes)
            };

            return JsonConvert.SerializeObject(payload, Formatting.Indented);
        }

        /// <summary>
        /// Encrypts a plaintext file and writes the result as a JSON file.
        /// </summary>
        public static void EncryptFileToFile(string inputPath, string outputPath)
        {
            byte[] plaintextBytes = File.ReadAllBytes(inputPath);
            string json = EncryptBytes(plaintextBytes);
            File.WriteAllText(outputPath, json);
        }

        private static byte[] DecryptJson(string json)
        {
            var obj = JObject.Parse(json);
            string saltB64 = (string)obj["salt"];
            string ivB64 = (string)obj["iv"];
            string ciphertextB64 = (string)obj["ciphertext"];

            byte[] salt = Convert.FromBase64String(saltB64);
            byte[] iv = Convert.FromBase64String(ivB64);
            byte[] ciphertext = Convert.FromBase64String(ciphertextB64);

            using var aes = Aes.Create();
            aes.KeySize = 256;
            aes.BlockSize = 128;
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;

            using (var pbkdf2 = new Rfc2898DeriveBytes(Passphrase, salt, 100_000, HashAlgorithmName.SHA256))
            {
                aes.Key = pbkdf2.GetBytes(32);
                aes.IV = iv;
            }

            using var ms = new MemoryStream();
            using (var cs = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Write))
            {
                cs.Write(ciphertext, 0, ciphertext.Length);
                cs.FlushFinalBlock();
            }

            return ms.ToArray();
        }

        /// <summary>
        /// Decrypts a JSON encrypted file and writes the decrypted bytes to an output file.
        /// </summary>
        public static void DecryptFile(string inputPath, string outputPath)
        {
            string json = File.ReadAllText(inputPath);
            byte[] decrypted = DecryptJson(json);
            File.WriteAllBytes(outputPath, decrypted);
        }

        /// <summary>
        /// Decrypts a JSON encrypted file and returns its content as a UTF-8 string.
        /// </summary>
        public static string DecryptFileToString(string inputPath)
        {
            return Encoding.UTF8.GetString(DecryptJson(File.ReadAllText(inputPath)));
        }

        private static readonly byte[] FixedSalt = Encoding.UTF8.GetBytes("CHANGE_ME_SALT");
    }
}
