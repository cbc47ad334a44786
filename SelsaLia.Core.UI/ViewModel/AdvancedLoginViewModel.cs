using System;
using System.Reflection;
using System.Windows.Input;
using ApplicationControl.Core;
using ApplicationControl.Core.Extensions;
using ApplicationControl.Core.Profile;
using ApplicationInterfaceLib.Core;
using Interop.AnyModalCaptureCLR;
using log4net;
using SelsaLia.Core.Profiles;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.ViewModel
{
    /// <summary>
    /// The advanced sign-in window: user name, password and account go on a copy of the session's
    /// server connection, the server names the user's author, and the login manager signs that
    /// author in. The window closes once the sign-in succeeded; a failure stays open with its
    /// message.
    /// </summary>
    public class AdvancedLoginViewModel : BaseViewModel, IDisposable
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly LoginManager _loginManager;
        private readonly UserSessionDetails _sessionDetails;
        private readonly ICredentialVerifier _credentialVerifier;

        public event Action OnClose;

        public AdvancedLoginViewModel(LoginManager loginManager, UserSessionDetails sessionDetails, ICredentialVerifier credentialVerifier)
        {
            _loginManager = loginManager;
            _sessionDetails = sessionDetails;
            _credentialVerifier = credentialVerifier;
            // Prefills the account from the session's connection. It stays null when the session
            // has no connection.
            Account = sessionDetails.ServerConnection?.account;
        }

        private string _username;
        public string Username
        {
            get { return _username; }
            set
            {
                _username = value;
                NotifyPropertyChanged(nameof(Username));
            }
        }

        private string _password;
        public string Password
        {
            get { return _password; }
            set
            {
                _password = value;
                NotifyPropertyChanged(nameof(Password));
            }
        }

        private string _account;
        public string Account
        {
            get { return _account; }
            set
            {
                _account = value;
                NotifyPropertyChanged(nameof(Account));
            }
        }

        private string _errorText;
        public string ErrorText
        {
            get { return _errorText; }
            set
            {
                _errorText = value;
                NotifyPropertyChanged(nameof(ErrorText));
            }
        }

        public ICommand SignInCommand => new Command(SignIn);

        private void SignIn()
        {
            ErrorText = null;
            try
            {
                // Only the clone gets the typed credentials, so the session's connection object is
                // not written to here.
                IServerConnection connection = _sessionDetails.ServerConnection.Clone();
                connection.userName = Username;
                connection.password = Password;
                // An empty or null account keeps the account cloned from the session.
                if (!string.IsNullOrEmpty(Account))
                {
                    connection.account = Account;
                }

                // This lookup is the only server call before the login, because no separate
                // credential check is made.
                IObjectId speakerOid = _credentialVerifier.GetAuthorIdForLoginName(connection, Username);
                if (speakerOid == null)
                {
                    throw new UnauthorizedAccessException($"The server has no author for user '{Username}'");
                }

                // The current user is signed out only after the author was found, so a failed
                // lookup leaves the current session signed in.
                if (_sessionDetails.IsUserLoggedIn)
                {
                    _loginManager.Logout();
                }
                _loginManager.Login(new LoginAttempt(connection, null, speakerOid, LoginOrigin.NetLogin) { LoginName = Username });
            }
            catch (Exception ex)
            {
                _log.Error("advanced sign-in failed", ex);
                // Every failure, including one from Logout or Login, shows its own message and
                // keeps the window open.
                ErrorText = ex.Message;
                return;
            }

            OnClose?.Invoke();
        }

        public void Dispose()
        {
            // Only the password is cleared. The user name and account stay.
            Password = null;
        }
    }
}
