using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace EncryptionService
{
    /// <summary>
    /// The card-payment encoding: Triple DES (ECB, PKCS7) under a 24-character key made from the
    /// payment secret key.
    /// </summary>
    public class RavePaymentDataEncryption
    {
        private const string SecretKeyPrefix = "FLWSECK-";

        /// <summary>
        /// Takes the first 12 characters of the key without its FLWSECK- prefix, then the last 12
        /// hex digits of its MD5: 24 characters. Fewer than 12 characters after the prefix throws.
        /// </summary>
        public string GetEncryptionKey(string secretKey)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(secretKey));
                var hex = string.Concat(hash.Select(b => b.ToString("x2")));
                var key = secretKey.StartsWith(SecretKeyPrefix) ? secretKey.Substring(SecretKeyPrefix.Length) : secretKey;
                return key.Substring(0, 12) + hex.Substring(hex.Length - 12);
            }
        }

        public string EncryptData(string encryptionKey, string data)
        {
            using (var tripleDes = CreateTripleDes(encryptionKey))
            using (var encryptor = tripleDes.CreateEncryptor())
            {
                var plain = Encoding.UTF8.GetBytes(data);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
            }
        }

        /// <summary>
        /// Argument order is data then key, the reverse of EncryptData.
        /// </summary>
        public string DecryptData(string encryptedData, string encryptionKey)
        {
            using (var tripleDes = CreateTripleDes(encryptionKey))
            using (var decryptor = tripleDes.CreateDecryptor())
            {
                var cipher = Convert.FromBase64String(encryptedData);
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
            }
        }

        private static TripleDES CreateTripleDes(string encryptionKey)
        {
            var tripleDes = TripleDES.Create();
            // UTF-8 of a 24-character ASCII key gives 24 bytes. A non-ASCII character makes the
            // key longer, and the setter throws.
            tripleDes.Key = Encoding.UTF8.GetBytes(encryptionKey);
            // ECB takes no IV, so the key alone decrypts what the other side encrypted.
            tripleDes.Mode = CipherMode.ECB;
            tripleDes.Padding = PaddingMode.PKCS7;
            return tripleDes;
        }
    }
}
