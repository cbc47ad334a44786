/*
 * Runs an admin console HTTP listener only while user settings are loaded and the session is an
 * admin, and turns each incoming request into an impersonated login. Requests go from the server's
 * event to the UI thread. There the parameters are parsed into an object id, an optional setting
 * and an account, and the setting is mapped to a form identifier. ExecuteAdminConsoleRequest then
 * checks the current user settings, drops requests for the speaker already loaded, and fetches the
 * logged-in user's account. It logs in only when the requested id lies under that account's root.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Reflection;
using ApplicationControl.Core;
using ApplicationControl.Core.CDS;
using ApplicationControl.Core.Extensions;
using ApplicationControl.Core.NotificationDisplay;
using SelsaLia.Core;
using SelsaLia.Core.ButtonMapping;
using SelsaLia.Core.Config;
using SelsaLia.Core.Profiles;
using SelsaLia.Core.RecognizerMonitoring;
using SelsaLia.Core.Specialty;
using SelsaLia.Core.UI;
using Interop.AnyModalCaptureCLR;
using log4net;
using ResourceManagement;

namespace SelsaLia.macOS.Lib
{
    public class AdminConsoleListener : ICommonResourceSubscriber
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly HttpServerAdminConsole _httpServerAdminConsole;

        private readonly ImpersonatorLogin _loginManager;
        private readonly UserSessionDetails _sessionDetails;
        private readonly RecordingDevicesMonitor _deviceMonitor;
        private readonly UserSettingsMonitor _settingsMonitor;
        private readonly MicrophoneStatus _micStatus;
        private readonly ButtonMappingExecutor _btnExecutor;
        private readonly SpecialtyManager _specialtyManager;
        private readonly HID.UnifiedHidHandler _unifiedHidHandler;

        /// <summary>
        /// The resource provider delivers bundles covering user settings, config and the HID
        /// engine; UpdateCommonResources starts or stops the server from them.
        /// </summary>
        public CommonResources DesiredResources { get { return CommonResources.UserSettings | CommonResources.Config | CommonResources.HidEngine; } }

        public IUserAccountProvider UserAccountProvider { get; set; }

        public AdminConsoleListener(HttpServerAdminConsole httpServerAdminConsole, ImpersonatorLogin impersonatorLogin, UserSessionDetails sessionDetails, RecordingDevicesMonitor deviceMonitor, UserSettingsMonitor settingsMonitor, MicrophoneStatus micStatus, ButtonMappingExecutor btnExecutor, SpecialtyManager specialtyManager, HID.UnifiedHidHandler unifiedHidHandler, ICdsFactory cdsFactory)
        {
            _loginManager = impersonatorLogin;
            _sessionDetails = sessionDetails;
            _deviceMonitor = deviceMonitor;
            _settingsMonitor = settingsMonitor;
            _micStatus = micStatus;
            _specialtyManager = specialtyManager;
            _btnExecutor = btnExecutor;
            _unifiedHidHandler = unifiedHidHandler;
            // The provider is settable after construction; by default it is built from the given
            // CDS factory.
            UserAccountProvider = new CdsUserAccountProvider(cdsFactory);
            _httpServerAdminConsole = httpServerAdminConsole;
            // The request handler is attached before the subscription, so it is in place whenever
            // UpdateCommonResources starts the listener.
            _httpServerAdminConsole.AdminConsoleHttpRequest += HttpServerAdminConsole_AdminConsoleHttpRequest;
            CommonResourceProvider.Instance.Subscribe(this);
        }

        private void InitAdminConsoleHttpServer()
        {
            _httpServerAdminConsole.Listen();
        }

        private void EnsureAdminConsoleServerIsStopped()
        {
            _httpServerAdminConsole.EnsureListenerIsStopped();
        }

        private void HttpServerAdminConsole_AdminConsoleHttpRequest(NameValueCollection parameters)
        {
            // All handling runs later on the UI thread. Exceptions thrown inside are caught in
            // this lambda, not by the code that raised the event.
            UiThreadUtil.BeginInvoke(() =>
            {
                try
                {
                    if (parameters == null)
                        return;

                    string setting = null;
                    string oid = null;
                    string account = null;

                    // Keys are compared after lowercasing and trimming, so " ID " counts as id. If
                    // two keys normalize to the same name, the one enumerated last wins, and
                    // unknown keys are ignored.
                    foreach (string key in parameters)
                    {
                        switch (key.ToLower().Trim())
                        {
                            case "setting":
                                setting = parameters[key];
                                break;
                            case "id":
                                oid = parameters[key];
                                break;
                            case "account":
                                account = parameters[key];
                                break;
                        }
                    }

                    // A missing id throws, and the general catch below turns that into a logged
                    // error plus the failed-settings dialog.
                    if (oid == null)
                    {
                        _log.Warn("id = null");
                        throw new Exception("'id' is NULL");
                    }

                    _log.Info("impersonating OID = " + oid);

                    // The form defaults to WAC. Setting values are trimmed but compared
                    // case-sensitively, so "Dictionary" or any unknown value leaves WAC in place.
                    var fi = FormIdentifier.WAC;
                    if (setting != null)
                    {
                        switch (setting.Trim())
                        {
                            case "dictionary":
                                fi = FormIdentifier.Dictionary;
                                break;
                            case "commands":
                                fi = FormIdentifier.Commands;
                                break;
                            case "options":
                                fi = FormIdentifier.Options;
                                break;
                            case "micsettings":
                                fi = FormIdentifier.MicWAC;
                                break;
                        }
                    }

                    ExecuteAdminConsoleRequest(fi, account, ObjectId.construct(oid));

                } catch (HandledLoginException)
                {
                    _log.Info("WAC login was superseded by a newer login or a logout");
                } catch (Exception e)
                {
                    _log.Error(e);
                    Notification.ShowDialog(new DialogRequest(ResourceManagement.Localization.Get("Login.FailedToLoadImpersonatedSettings")) { Title = ResourceManagement.Localization.Get("Common.ErrorDialogTitle"), Buttons = MessageBoxButton.OK });
                }
            });
        }

        private void OpenWindow(FormIdentifier formIdentifier)
        {
            switch (formIdentifier)
            {
                case FormIdentifier.Options: break;
                case FormIdentifier.Commands: break;
                case FormIdentifier.Hotkeys: break;
                case FormIdentifier.Dictionary: break;
                case FormIdentifier.Share: break;
                case FormIdentifier.MicWAC: break;
                default: break;
            }
        }

        private void ExecuteAdminConsoleRequest(FormIdentifier fi, String accountOrGroupLoginName, IObjectId authorOrGroupOId)
        {
            // Without loaded user settings there is no current speaker to compare against, so the
            // request is dropped.
            if (CommonResourceProvider.CurrentUserSettings == null)
            {
                _log.Warn("got WAC request while UserSettings was null, should not have happened");
                return;
            }

            // Matching on the speaker id avoids logging in again as the user whose settings are
            // already loaded.
            if (CommonResourceProvider.CurrentUserSettings.speakerId == authorOrGroupOId?.ToString())
            {
                _log.Warn("Already impersonating that user. Ignoring request");
                return;
            }

            // The attempt reuses the current session's connection and speaker oid, is marked as a
            // remote origin, and takes its login name from the connection's user name.
            var loginAttempt = new LoginAttempt(_sessionDetails.ServerConnection, _sessionDetails.SpeakerOid, authorOrGroupOId, ApplicationInterfaceLib.Core.LoginOrigin.Remote);
            loginAttempt.LoginName = loginAttempt.ServerConnection.userName;

            try
            {
                string accountOid = null;
                var groupOid = authorOrGroupOId;
                IUserAccount account;

                try
                {
                    // The lookup is for the logged-in user, using a cloned connection and the
                    // session's login name. A disabled user ends the request quietly.
                    account = UserAccountProvider.GetUserAccountFor(_sessionDetails.ServerConnection.Clone(), _sessionDetails.LoginName);
                } catch (UserDisabledException)
                {
                    _log.Warn("The user has been disabled. Skipping sync request.");
                    return;
                }

                if (account == null)
                {
                    _log.Error("Failed to fetch user account for logged user. Skipping sync request. Check a separate entry log for this error.");
                    return;
                }

                accountOid = account.objectId.root;

                // Login happens only when the requested object id is a branch of the account's
                // root; otherwise no login occurs, but the form step below still runs.
                if (groupOid.isBranchOf(accountOid))
                {
                    _log.Info("Logging in from WAC");
                    _loginManager.Login(loginAttempt);
                }

                // Plain WAC requests stop after the login step; every other form identifier goes
                // on to OpenWindow.
                if (fi != FormIdentifier.WAC)
                    OpenWindow(fi);
            } catch (WebException ex)
            {
                // A WebException without an HTTP response ends silently. Only 401 and 403 produce
                // the authentication dialog, and any other status is ignored.
                if (!(ex.Response is HttpWebResponse resp)) return;

                if (resp.StatusCode == HttpStatusCode.Unauthorized || resp.StatusCode == HttpStatusCode.Forbidden)
                {
                    Notification.ShowDialog(new DialogRequest(Localization.Get("Login.FailedAuthentication"))
                    {
                        Title = Localization.Get("Common.ErrorDialogTitle"),
                        Buttons = MessageBoxButton.OK
                    });
                }
            } catch (UnauthorizedAccessException)
            {
                // Local access denials show the same authentication-failure dialog as HTTP 401 or
                // 403.
                Notification.ShowDialog(new DialogRequest(Localization.Get("Login.FailedAuthentication"))
                {
                    Title = Localization.Get("Common.ErrorDialogTitle"),
                    Buttons = MessageBoxButton.OK
                });
            }
        }

        void ICommonResourceSubscriber.UpdateCommonResources(CommonResourcesBundle bundle)
        {
            // Any bundle without user settings, or any non-admin session, stops the listener, so
            // it runs only for an admin with settings loaded.
            if (bundle.UserSettings != null && _sessionDetails.IsAdmin)
            {
                InitAdminConsoleHttpServer();
            } else
            {
                EnsureAdminConsoleServerIsStopped();
            }
        }
    }
}
