using System;
using System.Collections.Generic;
using System.Reflection;
using ApplicationControl.Core;
using ApplicationControl.Core.CDS;
using ApplicationControl.Core.Profile;
using Configuration.Core;
using Interop.AnyModalCaptureCLR;
using log4net;
using ResourceManagement;
using SelsaLia.Core.Specialty;

namespace SelsaLia.Core.Profiles
{
    /// <summary>
    /// The sign-in flow. Login builds the speaker's engine objects through the engine factories
    /// and loads the speaker's settings from the server. Only when the server returned them does
    /// it fill the session, publish the recognizer, user manager and settings through
    /// CommonResourceProvider and raise LoginComplete. A failed login throws (an engine error as
    /// it came, a refusal as UnauthorizedAccessException) and publishes nothing.
    /// </summary>
    public class LoginManager : ImpersonatorLogin
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The engine's default recording device; the recording control picks the user's device
        /// on the recognizer afterwards.
        /// </summary>
        private const int DefaultRecordingDevice = 0;

        private readonly UserSessionDetails _sessionDetails;
        private readonly SpecialtyManager _specialtyManager;

        public event EventHandler LoginComplete;
        public event EventHandler LogoutComplete;

        /// <summary>
        /// The specialty manager (when given) sets the recognizer's domain at sign-in.
        /// </summary>
        public LoginManager(UserSessionDetails sessionDetails, SpecialtyManager specialtyManager = null)
        {
            _sessionDetails = sessionDetails;
            _specialtyManager = specialtyManager;
        }

        /// <summary>
        /// Asks the server for the given user's settings through the signed-in user manager and
        /// reads their admin flag. False when nobody is signed in or the server gives no settings.
        /// </summary>
        public bool IsLoggedUserAdmin(IObjectId speakerId)
        {
            IUserManager userManager = CommonResourceProvider.CurrentUserManager;
            if (speakerId == null || userManager == null)
            {
                return false;
            }

            var settingsProvider = new UserSettingsFromServerWithCacheFallback();
            IUserSettings settings = settingsProvider.GetSettings(userManager, speakerId);
            return settings != null && settingsProvider.RetrievedFromServer && IsAdmin(settings, userManager);
        }

        public void Login(LoginAttempt args)
        {
            IObjectId speakerOid = args.SpeakerOid;
            string speakerId = speakerOid.ToString();
            _log.Info($"logging in origin={args.Origin} loginName='{args.LoginName}' speakerId={speakerId}");

            IAsyncRecognizerFactory factory = AmccFactories.RecognizerFactory;
            IServerConnection serverConnection = args.ServerConnection;
            IStorageManager storage = null;
            IUserManager userManager = null;
            ILocalRecognizerConfiguration config = null;
            IAsyncRecognizer recognizer = null;
            IUserSettings settings;

            try
            {
                storage = factory.constructStorageManager2(FileSystem.UserDataDirectory);
                userManager = factory.constructUserManager(storage, serverConnection);

                // The server must hand out the speaker's settings: cached settings alone do not
                // sign anyone in.
                var settingsProvider = new UserSettingsFromServerWithCacheFallback();
                settings = settingsProvider.GetSettings(userManager, speakerOid);
                if (settings == null || !settingsProvider.RetrievedFromServer)
                {
                    throw new UnauthorizedAccessException($"The server gave no settings for speakerId={speakerId}");
                }

                // The speaker's language names the recognizer mode.
                string language = factory.getSpeakerLanguage(speakerId, storage, serverConnection);
                config = factory.constructLocalRecognizerConfiguration4(language, storage, serverConnection);
                _specialtyManager?.ConfigureRecognizer(config, storage, settings);
                recognizer = factory.constructLocalRecognizer4(DefaultRecordingDevice, serverConnection, config, userManager, speakerId);
            }
            catch (Exception ex)
            {
                _log.Error($"login failed for speakerId={speakerId}", ex);
                recognizer?.Dispose();
                config?.Dispose();
                userManager?.Dispose();
                storage?.Dispose();
                throw;
            }

            _sessionDetails.ServerConnection = serverConnection;
            _sessionDetails.LoginName = args.LoginName;
            _sessionDetails.SpeakerOid = speakerOid;
            _sessionDetails.Origin = args.Origin;
            _sessionDetails.IsGroup = speakerOid.isGroup();
            // An admin signing in as another user or group.
            _sessionDetails.IsImpersonation = args.LoggedUserOid != null && args.LoggedUserOid.ToString() != speakerId;
            // While impersonating, IsAdmin keeps the value of the admin who asked.
            if (!_sessionDetails.IsImpersonation)
            {
                _sessionDetails.IsAdmin = IsAdmin(settings, userManager);
            }
            // The account's status and the password rules, as the change-password window reads them.
            _sessionDetails.AccountSettings = new UserAccountStatusManager(new CdsFactory()).GetUserAccountSettings(serverConnection, args.LoginName, true, _sessionDetails.IsAdmin);
            _sessionDetails.UserDefaults = new UserDefaults(true);
            _sessionDetails.AreUserSettingsAvailable = true;

            CommonResourceProvider.Instance.SetBundle(new CommonResourcesBundle(recognizer, userManager, settings));
            // Annotation events logged while no recognizer was signed in go to it now.
            OfflineResultAnnotationLog.Singleton.CommitLogToRAL(recognizer);
            _log.Info($"logged in speakerId={speakerId}");

            LoginComplete?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Withdraws the engine objects from their users before the session is cleared.
        /// </summary>
        public void Logout()
        {
            _log.Info("logging out");
            CommonResourceProvider.Instance.SetBundle(new CommonResourcesBundle(null, null, null));
            _sessionDetails.Clear();

            LogoutComplete?.Invoke(this, EventArgs.Empty);
        }

        private static bool IsAdmin(IUserSettings settings, IUserManager userManager)
        {
            Dictionary<string, string> effective = settings.GetEffectiveSettings(userManager);
            return effective.TryGetValue(UserSettingsConstants.IsAdmin, out string isAdmin)
                   && string.Equals(isAdmin, "true", StringComparison.OrdinalIgnoreCase);
        }
    }
}
