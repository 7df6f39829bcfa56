using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Sysazo.Core.Helpers
{
    /// <summary>
    /// Salted password hashes: base64 of a random 16-byte salt followed by the 32-byte PBKDF2 (HMAC-SHA-256) key of
    /// the UTF-8 text with that salt, 64 characters.
    /// </summary>
    public static class CryptoHelper
    {
        private const int SaltSize = 16;
        private const int Iterations = 10000;

        public static string ComputeHash(string text)
        {
            var salt = new byte[SaltSize];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(salt);
            }
            return Convert.ToBase64String(salt.Concat(ComputeHash(salt, text)).ToArray());
        }

        public static bool VerifyHash(string text, string hash)
        {
            var bytes = Convert.FromBase64String(hash);
            return bytes.Skip(SaltSize).SequenceEqual(ComputeHash(bytes.Take(SaltSize).ToArray(), text));
        }

        private static byte[] ComputeHash(byte[] salt, string text)
        {
            using (var pbkdf2 = new Rfc2898DeriveBytes(Encoding.UTF8.GetBytes(text), salt, Iterations, HashAlgorithmName.SHA256))
            {
                return pbkdf2.GetBytes(32);
            }
        }
    }
}
