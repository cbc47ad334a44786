using System;
using System.Reflection;
using ApplicationControl.Core;
using ApplicationControl.Core.Extensions;
using ApplicationControl.Core.NotificationDisplay;
using ApplicationControl.Core.Profile;
using ApplicationInterfaceLib.Core;
using Interop.AnyModalCaptureCLR;
using log4net;
using ResourceManagement;
using SelsaLia.Core.Profiles;

namespace SelsaLia.Core.UI.ViewModel
{
    /// <summary>
    /// Signs in and out from the pill's tray. The user name and password go on a copy of the
    /// session's server connection, the server names the user's author, and the login manager signs
    /// that author in. A refused or failed sign-in shows the sign-in error and leaves nobody signed
    /// in.
    /// </summary>
    public class AuthViewModel : BaseViewModel
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly LoginManager _loginManager;
        private readonly UserSessionDetails _sessionDetails;
        private readonly ICredentialVerifier _credentialVerifier;
        private readonly IDataProtection _dataProtection;

        public AuthViewModel(LoginManager loginManager, UserSessionDetails sessionDetails, ICredentialVerifier credentialVerifier, IDataProtection dataProtection)
        {
            _loginManager = loginManager;
            _sessionDetails = sessionDetails;
            _credentialVerifier = credentialVerifier;
            _dataProtection = dataProtection;
        }

        public bool IsLoggedIn() => _sessionDetails.IsUserLoggedIn;

        /// <summary>
        /// True once the user is signed in. A successful sign-in is kept for the next start's
        /// auto-login.
        /// </summary>
        public bool Login(string userName, string password)
        {
            IServerConnection connection = null;
            try
            {
                connection = _sessionDetails.ServerConnection.Clone();
                connection.userName = userName;
                connection.password = password;

                if (!_credentialVerifier.IsUserAuthenticated(connection))
                {
                    throw new UnauthorizedAccessException($"The server refused the credentials of user '{userName}'");
                }

                IObjectId speakerOid = _credentialVerifier.GetAuthorIdForLoginName(connection, userName);
                if (speakerOid == null)
                {
                    throw new UnauthorizedAccessException($"The server has no author for user '{userName}'");
                }

                _loginManager.Login(new LoginAttempt(connection, null, speakerOid, LoginOrigin.NetLogin) { LoginName = userName });
            }
            catch (Exception ex)
            {
                _log.Error("sign-in from the pill failed", ex);
                Notification.ShowDialog(new DialogRequest(Localization.Get("Login.FailedAuthentication"))
                {
                    Title = Localization.Get("Common.ErrorDialogTitle"),
                    Buttons = MessageBoxButton.OK
                });
                return false;
            }

            AutoLogin.PersistAutoLoginInformation(connection, _dataProtection);
            return IsLoggedIn();
        }

        public void Logout()
        {
            _loginManager.Logout();
        }
    }
}
