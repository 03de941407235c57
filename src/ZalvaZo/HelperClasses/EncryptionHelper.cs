using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace ZalvaZo
{
    /// <summary>
    /// Encrypts the password of the login that is kept in the local database (AES, a random IV
    /// in front of the cipher text, as base64).
    /// </summary>
    public static class EncryptionHelper
    {
        private const string Passphrase = "ZalvaZo.LocalLogin";
        private static readonly byte[] Salt = Encoding.UTF8.GetBytes("ZalvaZo.Salt");

        public static string Encrypt(string text)
        {
            using (var aes = Aes.Create())
            using (var key = new Rfc2898DeriveBytes(Passphrase, Salt, 1000))
            {
                aes.Key = key.GetBytes(32);
                aes.GenerateIV();
                using (var encryptor = aes.CreateEncryptor())
                {
                    var plain = Encoding.UTF8.GetBytes(text);
                    var cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                    return Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
                }
            }
        }
    }
}
