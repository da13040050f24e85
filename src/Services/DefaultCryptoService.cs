using System;
using System.Security.Cryptography;
using System.Text;

namespace GALBENO.Signup.Core.Services
{
    public static class DefaultCryptoService
    {
        public const string PASSPHRASE_VARIABLE = "SIGNUP_DBPROFILE_KEY";

        // Reads the output of `openssl enc -aes-256-cbc -pbkdf2 -a -A`: base64 of "Salted__", an 8-byte salt
        // and the ciphertext; key and IV come from PBKDF2-HMAC-SHA256 (10,000 rounds) of the passphrase.
        public static string Decrypt(string cipherText)
        {
            byte[] data = Convert.FromBase64String(cipherText);
            byte[] keyAndIv = Rfc2898DeriveBytes.Pbkdf2(Environment.GetEnvironmentVariable(PASSPHRASE_VARIABLE), data[8..16], 10000, HashAlgorithmName.SHA256, 48);
            using (var aes = Aes.Create())
            {
                aes.Key = keyAndIv[..32];
                return Encoding.UTF8.GetString(aes.DecryptCbc(data[16..], keyAndIv[32..]));
            }
        }
    }
}
