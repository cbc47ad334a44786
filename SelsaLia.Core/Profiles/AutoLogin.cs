using System.Reflection;
using ApplicationControl.Core;
using ApplicationControl.Core.CDS;
using ApplicationControl.Core.Extensions;
using ApplicationInterfaceLib.Core;
using DesktopDictation.Config;
using Interop.AnyModalCaptureCLR;
using log4net;

namespace SelsaLia.Core.Profiles
{
    /// <summary>
    /// Signs the last user in again at start. The user name, account and password of the last
    /// sign-in are kept in MachineUserSettings; the password only as protected by the program's
    /// data protection (encrypted for this user on this machine), with its salt. The AutoLogin
    /// setting (on unless set off) allows it.
    /// </summary>
    public static class AutoLogin
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Signs in with the kept credentials on the session's server connection. False, with
        /// nothing signed in, when none are kept, auto-login is off, or the server has no author
        /// for the user; a refused or failed sign-in throws as the login manager does.
        /// </summary>
        public static bool TryAutoLogin(ImpersonatorLogin loginManager, UserSessionDetails sessionDetails, IDataProtection dataProtection)
        {
            if (!AppSettings.Get(SettingKeys.AutoLogin, true))
            {
                return false;
            }

            string userName = MachineUserSettings.Get(MachineUserSettingsKeys.AutoLoginUserName, string.Empty);
            string encryptedPassword = MachineUserSettings.Get(MachineUserSettingsKeys.AutoLoginPassword, string.Empty);
            if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(encryptedPassword))
            {
                return false;
            }

            IServerConnection connection = sessionDetails.ServerConnection.Clone();
            connection.userName = userName;
            connection.password = Util.DecryptStringUserDependent(encryptedPassword, MachineUserSettings.Get(MachineUserSettingsKeys.AutoLoginPasswordSalt, null), dataProtection);
            connection.account = MachineUserSettings.Get(MachineUserSettingsKeys.AutoLoginAccount, connection.account);

            IObjectId speakerOid = new CdsCredentialVerifier(new CdsFactory()).GetAuthorIdForLoginName(connection, userName);
            if (speakerOid == null)
            {
                _log.Warn($"auto-login: the server has no author for user '{userName}'");
                return false;
            }

            _log.Info($"auto-login of user '{userName}'");
            loginManager.Login(new LoginAttempt(connection, null, speakerOid, LoginOrigin.NetLogin) { LoginName = userName });
            return sessionDetails.IsUserLoggedIn;
        }

        /// <summary>
        /// Keeps the connection's user name, account and protected password for the next start.
        /// </summary>
        public static void PersistAutoLoginInformation(IServerConnection connection, IDataProtection dataProtection)
        {
            if (!AppSettings.Get(SettingKeys.AutoLogin, true))
            {
                return;
            }

            Util.EncryptionDto protectedPassword = Util.EncryptStringUserDependent(connection.password, dataProtection);
            MachineUserSettings.Set(MachineUserSettingsKeys.AutoLoginUserName, connection.userName);
            MachineUserSettings.Set(MachineUserSettingsKeys.AutoLoginAccount, connection.account);
            MachineUserSettings.Set(MachineUserSettingsKeys.AutoLoginPassword, protectedPassword?.EncryptedString ?? string.Empty);
            MachineUserSettings.Set(MachineUserSettingsKeys.AutoLoginPasswordSalt, protectedPassword?.SaltHex ?? string.Empty);
            MachineUserSettings.Save();
        }

        /// <summary>
        /// Forgets the kept credentials, so the next start does not sign in by itself.
        /// </summary>
        public static void EraseAutoLoginInformation(IDataProtection dataProtection)
        {
            MachineUserSettings.Set(MachineUserSettingsKeys.AutoLoginUserName, string.Empty);
            MachineUserSettings.Set(MachineUserSettingsKeys.AutoLoginAccount, string.Empty);
            MachineUserSettings.Set(MachineUserSettingsKeys.AutoLoginPassword, string.Empty);
            MachineUserSettings.Set(MachineUserSettingsKeys.AutoLoginPasswordSalt, string.Empty);
            MachineUserSettings.Save();
        }
    }
}
