/*
 * Produces a time-based username and password pair: the username is the current UTC time as
 * yyyyMMddHHmmss, and the password is an uppercase hex MD5 of a slice of a localized hash input
 * followed by that timestamp.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace SelsaLia.Core.UI
{
    public class HelpCredentialsGenerator : IHelpCredentialsGenerator
    {
        private string HashInput
        {
            get
            {
                return ResourceManagement.Localization.Contains("HelpSite.HashInput") ?
                    ResourceManagement.Localization.Get("HelpSite.HashInput") :
                    "<help-site-hash-input>";
            }
        }

        public (string username, string password) GenerateKeyPassword()
        {
            string h = HashInput;
            var now = DateTime.UtcNow;
            var key = now.ToString("yyyyMMddHHmmss");
            // Example: a 20-character input at second 6 and minute 4 gives offset 20 % 7 = 6 and
            // charCount 14 % 5 = 4, so Substring(4, 6) is taken; charCount never exceeds length
            // minus offset, so the slice stays in range, and an empty input hashes the timestamp
            // alone.
            var offset = h.Length % (now.Second + 1);
            var charCount = (h.Length - offset) % (now.Minute + 1);
            var stage1 = h.Substring(charCount, offset) + key;
            var value = CalculateMD5Hash(stage1);
            h = null;
            return (key, value);
        }

        private static string CalculateHash(string input, Func<HashAlgorithm> hashFunction)
        {
            using (var algorithm = hashFunction())
            {
                var bytes = Encoding.ASCII.GetBytes(input);
                byte[] hash = algorithm.ComputeHash(bytes);
                var sb = new StringBuilder();
                for (var i = 0; i < hash.Length; i++)
                {
                    sb.Append(hash[i].ToString("X2"));
                }
                return sb.ToString();
            }
        }

        private static string CalculateMD5Hash(string input)
        {
            return CalculateHash(input, MD5.Create);
        }
    }
}
