using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using ApplicationControl.Core;
using log4net;
using Security;

namespace SelsaLia.macOS.Lib
{
    /// <summary>
    /// Protects data with a secret kept in the user's keychain (service "welrevan.selsalia", account
    /// UserName), made on first use. The key is derived from that secret and the caller's salt, so
    /// Unprotect needs the same salt; the data is AES-encrypted with a fresh IV in front.
    /// </summary>
    public class MacDataProtection : IDataProtection
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public const string ServiceName = "welrevan.selsalia";
        private const int SecretLength = 32;

        /// <summary>
        /// The keychain account of the secret: the macOS user.
        /// </summary>
        public static string UserName => MacEnvironmentExt.NSUserName;

        private static readonly object _secretLock = new object();

        /// <summary>
        /// Output is the 16-byte IV followed by the ciphertext. Aes.Create defaults to CBC with
        /// PKCS7 padding, so 10 bytes of data give 16 + 16 = 32 bytes.
        /// </summary>
        public byte[] Protect(byte[] data, byte[] salt)
        {
            using (var aes = CreateAes(salt))
            {
                aes.GenerateIV();
                using (var output = new MemoryStream())
                {
                    output.Write(aes.IV, 0, aes.IV.Length);
                    using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        crypto.Write(data, 0, data.Length);
                    }
                    // Read only after the CryptoStream is disposed, because disposing writes the
                    // final padded block.
                    return output.ToArray();
                }
            }
        }

        public byte[] Unprotect(byte[] encryptedData, byte[] salt)
        {
            using (var aes = CreateAes(salt))
            {
                // BlockSize is 128 bits, so the first 16 bytes are taken as the IV; shorter input
                // makes Array.Copy throw.
                var iv = new byte[aes.BlockSize / 8];
                Array.Copy(encryptedData, iv, iv.Length);
                aes.IV = iv;
                using (var output = new MemoryStream())
                {
                    using (var crypto = new CryptoStream(output, aes.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        crypto.Write(encryptedData, iv.Length, encryptedData.Length - iv.Length);
                    }
                    return output.ToArray();
                }
            }
        }

        private static Aes CreateAes(byte[] salt)
        {
            var aes = Aes.Create();
            using (var hmac = new HMACSHA256(GetSecret()))
            {
                // A null salt gives the same key as an empty salt. The 32-byte HMAC output makes
                // this an AES-256 key.
                aes.Key = hmac.ComputeHash(salt ?? new byte[0]);
            }
            return aes;
        }

        private static byte[] GetSecret()
        {
            // The lock keeps two threads in this process from both creating and storing a secret.
            // The keychain is read on every Protect and Unprotect call.
            lock (_secretLock)
            {
                var status = SecKeyChain.FindGenericPassword(ServiceName, UserName, out var secret);
                if (status == SecStatusCode.Success && secret != null && secret.Length > 0)
                    return secret;

                // A missing or empty secret is replaced by 32 random bytes; data protected under
                // an earlier secret can no longer be unprotected.
                secret = RandomNumberGenerator.GetBytes(SecretLength);
                status = SecKeyChain.AddGenericPassword(ServiceName, UserName, secret);
                if (status != SecStatusCode.Success)
                {
                    _log.Error($"Could not store the data protection secret in the keychain: {status}");
                    throw new CryptographicException($"Keychain error {status}");
                }
                return secret;
            }
        }
    }
}
