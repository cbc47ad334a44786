using System;
using System.Reflection;
using ApplicationControl.Core;
using ApplicationControl.Core.Extensions;
using ApplicationControl.Core.Profile;
using ApplicationInterfaceLib.Core;
using DesktopDictation.Config;
using Interop.AnyModalCaptureCLR;
using log4net;

namespace SelsaLia.Core.Profiles
{
    /// <summary>
    /// Follows the user a single-sign-on application reports: signs that user in, or signs out
    /// when the application reports nobody.
    /// </summary>
    public class SSOLoginListener
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly ImpersonatorLogin _loginManager;
        private readonly UserSessionDetails _sessionDetails;
        private readonly ICredentialVerifier _credentialVerifier;

        public SSOLoginListener(ImpersonatorLogin loginManager, UserSessionDetails sessionDetails, ICredentialVerifier credentialVerifier)
        {
            _loginManager = loginManager;
            _sessionDetails = sessionDetails;
            _credentialVerifier = credentialVerifier;
        }

        /// <summary>
        /// Nothing happens when the reported user is already signed in, or when another source
        /// signed the user in and WelreVanSSO.IgnoreSSORequestsIfUserLoggedInFromAnotherSource is on.
        /// An SSO sign-out only ends a session that SSO application started.
        /// </summary>
        public void HandleSSOUserUpdated(SSOUserUpdatedArgs args)
        {
            _log.Info($"SSO user updated: user='{args.UserId}' source={args.Source} origin={args.Origin}");

            if (args.NoUser)
            {
                if (_sessionDetails.IsUserLoggedIn && _sessionDetails.SsoSourceApp == args.Source)
                {
                    _log.Info("SSO application signed out; signing out");
                    _loginManager.Logout();
                }
                return;
            }

            if (_sessionDetails.IsUserLoggedIn)
            {
                if (string.Equals(_sessionDetails.LoginName, args.UserId, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
                if (_sessionDetails.SsoSourceApp != args.Source && AppSettings.Get(SettingKeys.SsoIgnoreRequestsIfUserLoggedInFromAnotherSource, false))
                {
                    _log.Info("ignoring SSO request: the user signed in from another source");
                    return;
                }
            }

            IServerConnection connection = _sessionDetails.ServerConnection.Clone();
            connection.userName = args.UserId;
            connection.password = args.UserPwd;
            if (!string.IsNullOrEmpty(args.B2BAccount))
            {
                connection.account = args.B2BAccount;
            }

            IObjectId speakerOid;
            try
            {
                speakerOid = _credentialVerifier.GetAuthorIdForLoginName(connection, args.UserId);
            }
            catch (AmccException ex)
            {
                // The server refuses the user or cannot be reached; the caller (a remote session's
                // field lookup among them) goes on without the sign-in.
                _log.Warn($"SSO user '{args.UserId}' not signed in: {ex.Message}");
                return;
            }
            if (speakerOid == null)
            {
                _log.Warn($"SSO user '{args.UserId}' has no author on the server");
                return;
            }

            if (_sessionDetails.IsUserLoggedIn)
            {
                _loginManager.Logout();
            }
            _loginManager.Login(new LoginAttempt(connection, null, speakerOid, args.Origin) { LoginName = args.UserId });
            _sessionDetails.SsoSourceApp = args.Source;
        }
    }
}
