using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using log4net;
using System.Net.NetworkInformation;

namespace ApplicationControl.Core
{
    public class Util
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        // this is used for decrypting when we don't find salt in the DB, as when user has not
        // logged into a FD after upgrading.  It is not intended for encrypting on the DB.
        private static readonly byte[] saltDeprecated_ = Encoding.Unicode.GetBytes("DEPRECATED_SALT_PLACEHOLDER_REPLACE_WITH_THE_REAL_VALUE");

        private const int DefaultHashIter = 20000;

        // The salt length is too prohibitive for encryption.  The string has to be small enough to fit in 4096 bytes
        // (version FD 14.4 with windows DPAPI limitations)
        private static int SALT_ENCRYPTION_LENGTH = 256;

        private sealed class HashPBKDF2
        {
            private readonly byte[] _salt;
            private readonly byte[] _hash;
            public byte[] Salt { get { return (byte[]) _salt.Clone(); } }
            public byte[] Hash { get { return (byte[]) _hash.Clone(); } }
            public int Iterations { get; private set; }
            private const int SaltSize = 16;
            private const int HashSize = 20;

            public HashPBKDF2(string originalString, string salt, int iterations = DefaultHashIter)
            {
                Iterations = iterations;
                if (string.IsNullOrEmpty(salt))
                {
                    _salt = getRandomSecuritySaltForHashing(SaltSize);
                }
                else
                {
                    _salt = HexStringToByteArray(salt);
                }
                
                Stopwatch sw = Stopwatch.StartNew();
                Rfc2898DeriveBytes pbkdf2Obj = new Rfc2898DeriveBytes(originalString, _salt, Iterations);
                _hash = pbkdf2Obj.GetBytes(HashSize);
                sw.Stop();
                long elapsedMs = sw.ElapsedMilliseconds;
                _log.Warn("HashPBKDF2 took (in ms): " + elapsedMs); // The slow down is to prevent bruteforce
            }
        }

        public class HashPBKDF2Dto
        {
            public string HashHex { get; set; }
            public string SaltHex { get; set; }
            public int Iterations { get; set; }
        }

        public static HashPBKDF2Dto HashStringPBKDF2(string originalString, string salt, int iterations)
        {
            HashPBKDF2 hashPbkdf2 = new HashPBKDF2(originalString, salt, iterations);
            HashPBKDF2Dto rv = new HashPBKDF2Dto();
            byte[] hash = hashPbkdf2.Hash;
            byte[] saltAsByte = hashPbkdf2.Salt;
            // Format hash as a string.
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
                sb.Append(hash[i].ToString("X2"));
            rv.HashHex = sb.ToString();

            rv.SaltHex = ByteArrayToHexString(saltAsByte);

            rv.Iterations = hashPbkdf2.Iterations;
            return rv;
        }

        public static HashPBKDF2Dto HashStringPBKDF2(string originalString, string salt)
        {
            return HashStringPBKDF2(originalString, salt, DefaultHashIter);
        }

        private const string HASH_SEPARATOR = "$";

        public static string GetHashedStringToStore(HashPBKDF2Dto dto)
        {
            return dto.Iterations + HASH_SEPARATOR + dto.SaltHex + HASH_SEPARATOR + dto.HashHex;
        }

        public static byte[] HexStringToByteArray(string hex)
        {
            return Enumerable.Range(0, hex.Length).Where(x => x % 2 == 0).Select(x => Convert.ToByte(hex.Substring(x, 2), 16)).ToArray();
        }

        public static string ByteArrayToHexString(byte[] byteArr)
        {
            StringBuilder hex = new StringBuilder();
            for (int i = 0; i < byteArr.Length; i++)
                hex.Append(byteArr[i].ToString("X2"));
            return hex.ToString();
        }

        public static string HashPasswordDeprecated(string pwd)
        {
            byte[] arrayContainingBytesOfString = Encoding.ASCII.GetBytes(pwd);
            SHA1CryptoServiceProvider SHA = new SHA1CryptoServiceProvider();
            byte[] pwStringAsHash = SHA.ComputeHash(arrayContainingBytesOfString);
            return ByteArrayToHexString(pwStringAsHash);
        }

        public class EncryptionDto
        {
            public string EncryptedString { get; set; }
            public byte[] EncryptedBytes { get; set; }
            public string SaltHex { get; set; }
        }

        public static EncryptionDto EncryptStringUserDependent(string input, IDataProtection dataProtection)
        {
            EncryptionDto rv = new EncryptionDto();
            if (String.IsNullOrEmpty(input))
            {
                return null;
            }

            byte[] salt = getRandomSecuritySaltForEncryption();
            byte[] enc = dataProtection.Protect(Encoding.Unicode.GetBytes(input), salt);
            // we want to return strings from the encrypt functions, both variants
            // client code can utilize either the byte or the string.
            rv.EncryptedString = Convert.ToBase64String(enc);
            rv.SaltHex = ByteArrayToHexString(salt);
            return rv;
        }

        public static byte[] getRandomSecuritySaltForEncryption()
        {
            var rng = new RNGCryptoServiceProvider();
            byte[] salt = new byte[SALT_ENCRYPTION_LENGTH];
            rng.GetBytes(salt);
            return salt;
        }

        private static byte[] getRandomSecuritySaltForHashing(int length)
        {
            var rng = new RNGCryptoServiceProvider();
            byte[] salt = new byte[length];
            rng.GetBytes(salt);
            return salt;
        }

        /// <summary>
        /// Decrypts user dependent strings in a way which are compatible (different salts) between windows and mac
        /// </summary>
        public static string DecryptStringUserDependent(string encryptedData, string saltHex, IDataProtection dataProtection)
        {
            // The string cannot be null as it throws off the parsing/validating FD.rc stuff
            if (String.IsNullOrEmpty(encryptedData))
            {
                return ""; 
            }
            byte[] salt;
            if (saltHex == null)
            {
                salt = saltDeprecated_;
                _log.Warn("Using the deprecated salt. This happens when no salt is provided (likely backward compatibility for existing encrypted strings)");
            }
            else
            {
                salt = HexStringToByteArray(saltHex);
            }
            try
            {
                byte[] dec = dataProtection.Unprotect(Convert.FromBase64String(encryptedData), salt);
                return Encoding.Unicode.GetString(dec);
            }
            catch
            {
                // This can fail if the data is corrupted, tampered, introduced with an invalid
                // decryption processing or this is a plain old string (in transition from an 
                // FD version which did not encrypt to a version the does).
                return "";
            }
        }

        public class SafeSwitch
        {
            public bool On { set { onValue = Convert.ToInt32(value); } }
            int onValue;
            public bool TurnOffIfOn() { return ((Interlocked.CompareExchange(ref onValue, 0, 1) == 1)); }
            public bool TurnOnIfOff() { return ((Interlocked.CompareExchange(ref onValue, 1, 0) == 0)); }
        }

        /// <summary>
        /// Encrypts a string with an arbitrarily supplled salt.  This can supplement EncryptSharedString() which has the semantic appropriate
        /// default salt.
        /// </summary>
        public static EncryptionDto EncryptSharedStringWithGivenSalt(string input, byte[] salt)
        {
            EncryptionDto rv = new EncryptionDto();
            if (salt == null)
            {
                _log.Error("The salt parameter is NULL, unexpected.");
                return null;
            }
            
            ICryptoTransform provider = getSharedCryptoServiceProvider(ByteArrayToHexString(salt)).CreateEncryptor();

            byte[] theKey = Encoding.Unicode.GetBytes(input);
            byte[] encrypt = provider.TransformFinalBlock(theKey, 0, theKey.Length);
            rv.EncryptedBytes = encrypt;
            rv.SaltHex = ByteArrayToHexString(salt);
            rv.EncryptedString = Convert.ToBase64String(encrypt);
            return rv;
        }

        public static EncryptionDto EncryptSharedString(string input, bool useDeprecatedSalt)
        {
            if (string.IsNullOrEmpty(input))
            {
                return null;
            }

            byte[] salt;

            if (useDeprecatedSalt)
            {
                salt = saltDeprecated_;
            }
            else
            {
                salt = getRandomSecuritySaltForEncryption();
            }
            return EncryptSharedStringWithGivenSalt(input, salt);
        }

        /// <summary>
        /// Decrypts a string encrypted with the shared (not user dependent) encrypt function.  That's different from the DataProtection object,
        /// which has to decrypt data on the same machine as ia was encrypted.
        /// </summary>
        public static string DecryptSharedStringBase64(string encryptedString, string saltHex)
        {
            return string.IsNullOrEmpty(encryptedString) ? string.Empty : DecryptSharedData(Convert.FromBase64String(encryptedString), saltHex);
        }

        public static string DecryptSharedData(byte[] encryptedData, string saltHex)
        {
            if (encryptedData == null || encryptedData.Length == 0)
            {
                return string.Empty;
            }
            if (string.IsNullOrEmpty(saltHex))
            {
                _log.Warn("No salt is provided so will use deprecated salt. This should be the case only to be backward compatible " + 
                    "to decrypt strings in customers that used older FDs to encrypt.");
                // For example: So the first FD build after this change will not have a salt as it has been encrypted by earlier FD builds
                saltHex = ByteArrayToHexString(saltDeprecated_);
            }
            byte[] decrypt = getSharedCryptoServiceProvider(saltHex).CreateDecryptor().TransformFinalBlock(encryptedData, 0, encryptedData.Length);
            return System.Text.Encoding.Unicode.GetString(decrypt);
        }

        // Used for error response codes so the reporting says handlerErr_3. 
        // Only intended to be used after initialization; if a function that
        // uses these error codes fails, set it to zero so you get the 
        // standard description.  The values are not serialized or transmitted anywhere.
        private static int nextUniqueFieldId_ = 0;
        public static int GetNextUniqueFieldId()
        {
            return ++nextUniqueFieldId_;
        }

        private static TripleDESCryptoServiceProvider getSharedCryptoServiceProvider(string saltHex)
        {
            TripleDESCryptoServiceProvider rv = new TripleDESCryptoServiceProvider();
            byte[] salt = HexStringToByteArray(saltHex);

            var saltKey = new byte[rv.Key.Length];
            var saltIv = new byte[rv.IV.Length];

            int saltStart = 0;
            int saltEnd = saltStart + rv.Key.Length * 2;
            for (int i = saltStart; i < saltEnd; i+=2)
                saltKey[(i - saltStart) / 2] = salt[i];

            saltStart = saltEnd;
            saltEnd = saltStart + rv.IV.Length * 2;
            for (int i = saltStart; i < saltEnd; i+=2)
                saltIv[(i - saltStart) / 2] = salt[i];

            rv.Key = saltKey;
            rv.IV = saltIv;
            return rv;
        }

        public static string GetLocalhostFqdn()
        {
            IPGlobalProperties ipProperties = IPGlobalProperties.GetIPGlobalProperties();
            return (ipProperties.HostName + "." + ipProperties.DomainName).ToLower();
        }

        public class Comparer<T> : IEqualityComparer<T>
        {
            private readonly Func<T, T, bool> _comparer;

            public Comparer(Func<T, T, bool> comparer)
            {
                this._comparer = comparer;
            }

            public bool Equals(T x, T y)
            {
                return _comparer(x, y);
            }

            public int GetHashCode(T obj)
            {
                return 0;
            }
        }
    }
}
