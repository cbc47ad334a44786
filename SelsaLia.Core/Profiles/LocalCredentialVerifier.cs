using System;
using System.Reflection;
using System.Security.Cryptography;
using ApplicationControl.Core;
using Interop.AnyModalCaptureCLR;
using log4net;

namespace SelsaLia.Core.Profiles
{
    /// <summary>
    /// Keeps on this machine a record of the credentials the server last accepted for a login name,
    /// so they can be checked without the server. Only a salted hash of the password is kept.
    /// </summary>
    public class LocalCredentialVerifier
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const int SaltSize = 16;
        private const int HashSize = 32;
        private const int Iterations = 100000;

        /// <summary>
        /// Replaces the login name's record with one for the connection's current password and the
        /// speaker it signs in as, and saves the machine's user settings file.
        /// </summary>
        public void PersistRecord(IServerConnection connection, IObjectId speakerOid, string loginName)
        {
            if (connection == null || string.IsNullOrEmpty(loginName))
            {
                return;
            }

            byte[] salt = RandomNumberGenerator.GetBytes(SaltSize);
            byte[] hash = Rfc2898DeriveBytes.Pbkdf2(connection.password ?? string.Empty, salt, Iterations, HashAlgorithmName.SHA256, HashSize);
            MachineUserSettings.Set($"{loginName}_{MachineUserSettingsKeys.LocalCredential}",
                $"{speakerOid}|{Convert.ToBase64String(salt)}|{Convert.ToBase64String(hash)}");
            MachineUserSettings.Save();
            _log.Info($"local credential record saved for '{loginName}'");
        }
    }
}
