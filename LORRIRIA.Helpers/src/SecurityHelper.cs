/*
 * Hashes the UTF-8 bytes of a string with SHA-256 and returns the digest as 64 lowercase hex
 * characters; null or empty input gives an empty string.
 */
using System.Security.Cryptography;
using System.Text;

namespace LORRIRIA.Helpers
{
    public static class SecurityHelper
    {
        public static string HashSHA256(string text)
        {
            if (string.IsNullOrEmpty(text)) return string.Empty;

            var builder = new StringBuilder();

            using (SHA256 sha256 = SHA256.Create())
            {
                foreach (var by in sha256.ComputeHash(Encoding.UTF8.GetBytes(text)))
                {
                    // "x2" writes two lowercase digits per byte with a leading zero, so 10 becomes
                    // "0a".
                    builder.Append(by.ToString("x2"));
                }
            }

            return builder.ToString();
        }
    }
}
