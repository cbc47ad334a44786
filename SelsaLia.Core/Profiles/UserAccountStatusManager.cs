using System;
using System.Reflection;
using ApplicationControl.Core.CDS;
using ApplicationControl.Core.Profile;
using Interop.AnyModalCaptureCLR;
using log4net;

namespace SelsaLia.Core.Profiles
{
    /// <summary>
    /// The status of a user's account on the server's directory (CDS): whether it is enabled and
    /// whether its password has expired, and the record of a password change.
    /// </summary>
    public class UserAccountStatusManager
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly ICdsFactory _cdsFactory;

        public UserAccountStatusManager(ICdsFactory cdsFactory)
        {
            _cdsFactory = cdsFactory;
        }

        /// <summary>
        /// After a successful change the account's password counts as not expired any more, so an
        /// account the server still marks as expiring is saved back with that mark cleared.
        /// Passwords of accounts whose defaults say they never expire, and of administrators, are
        /// not marked either way.
        /// </summary>
        public void RecordChangePasswordAttempt(IServerConnection connection, bool success, bool isAdmin, UserDefaults userDefaults)
        {
            _log.Info($"password change for '{connection.userName}' success={success} admin={isAdmin}");
            if (!success || isAdmin || userDefaults == null || userDefaults.DoesntExpire)
            {
                return;
            }

            using (IUserManagerService service = _cdsFactory.GetUserManagerService(connection))
            {
                IUserAccount account = service.getUserAccountForCurrentUserJSON();
                if (account == null || (PasswordExpiration)account.passwordExpiration == PasswordExpiration.NotExpired)
                {
                    return;
                }

                account.passwordExpiration = (int)PasswordExpiration.NotExpired;
                service.saveUserAccount(connection.getCdsHome(), account);
            }
        }

        /// <summary>
        /// The account's status as the server has it now. The engine's password expiration value
        /// is the PasswordExpiration flag; RequiredImmediately means expired, WithinGracePeriod
        /// leaves the password usable. Administrators' passwords never count as expired. An account the
        /// server does not find counts as enabled only when the caller's sign-in succeeded. When the
        /// server cannot be asked the defaults come back with SuccessfullyContactedServer false.
        /// </summary>
        public UserAccountSettings GetUserAccountSettings(IServerConnection connection, string loginName, bool loginSucceeded, bool isAdmin)
        {
            var settings = UserAccountSettings.Default;
            try
            {
                IUserAccount account = new CdsUserAccountProvider(_cdsFactory).GetUserAccountFor(connection, loginName);
                if (account == null)
                {
                    settings.Status.AccountEnabled = loginSucceeded;
                    settings.SuccessfullyContactedServer = true;
                    return settings;
                }

                var expiration = isAdmin ? PasswordExpiration.NotExpired : (PasswordExpiration)account.passwordExpiration;
                settings.UserOid = account.objectId;
                settings.Status.AccountEnabled = account.enabled;
                settings.Status.PasswordExpiration = expiration;
                settings.Status.PasswordExpired = expiration == PasswordExpiration.RequiredImmediately;
                settings.SuccessfullyContactedServer = true;
            }
            catch (UserDisabledException ex)
            {
                _log.Info(ex.Message);
                settings.Status.AccountEnabled = false;
                settings.SuccessfullyContactedServer = true;
            }
            catch (Exception ex)
            {
                _log.Warn($"could not read the account status of '{loginName}'", ex);
            }

            return settings;
        }
    }
}
