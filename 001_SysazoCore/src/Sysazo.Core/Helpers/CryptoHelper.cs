/*
 * Each ComputeHash call draws a fresh salt, so the same text hashes differently each time;
 * VerifyHash takes the salt back from the first 16 bytes and recomputes the hash over the text to
 * compare.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Sysazo.Core.Helpers
{
    /// <summary>
    /// Salted password hashes: base64 of a random 16-byte salt followed by SHA-256(salt + UTF-8 text), 64 characters.
    /// </summary>
    public static class CryptoHelper
    {
        private const int SaltSize = 16;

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
            // A hash that is not valid base64 makes Convert.FromBase64String throw
            // FormatException.
            var bytes = Convert.FromBase64String(hash);
            // A hash shorter than 16 bytes leaves nothing after Skip, which never equals the
            // 32-byte digest, so the check fails.
            return bytes.Skip(SaltSize).SequenceEqual(ComputeHash(bytes.Take(SaltSize).ToArray(), text));
        }

        private static byte[] ComputeHash(byte[] salt, string text)
        {
            using (var sha = SHA256.Create())
            {
                return sha.ComputeHash(salt.Concat(Encoding.UTF8.GetBytes(text)).ToArray());
            }
        }
    }
}
