using System;
using System.Reflection;
using ApplicationControl.Core;
using Configuration.Core;
using DesktopDictation.Config;
using DesktopDictation.DictationTarget;
using Interop.AnyModalCaptureCLR;
using log4net;
using ResourceManagement;
using SelsaLia.Core.RecognizerMonitoring;

namespace SelsaLia.Core.Specialty
{
    /// <summary>
    /// Holds what choosing the recognizer's specialty draws on: the recording devices and control,
    /// the focused application, the user's settings and session, and this machine's facts
    /// (benchmark, environment, power state). The container builds it before the login manager, so
    /// all of these exist by sign-in. The recognizer made at sign-in gets the domain of the user's
    /// specialty, and gets it again whenever the user's settings change.
    /// </summary>
    public class SpecialtyManager
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly RecordingDevicesMonitor _devicesMonitor;
        private readonly IBenchmark _benchmark;
        private readonly IApplicationTextFieldMonitor _textFieldMonitor;
        private readonly UserSettingsMonitor _settingsMonitor;
        private readonly RecordingControl _recordingControl;
        private readonly UserSessionDetails _sessionDetails;
        private readonly IEnvironmentExt _environment;
        private readonly IPowerManagement _powerManagement;
        private ILocalRecognizerConfiguration _recognizerConfiguration;
        private IStorageManager _storage;

        public SpecialtyManager(RecordingDevicesMonitor devicesMonitor, IBenchmark benchmark, IApplicationTextFieldMonitor textFieldMonitor, UserSettingsMonitor settingsMonitor, RecordingControl recordingControl, UserSessionDetails sessionDetails, IEnvironmentExt environment, IPowerManagement powerManagement)
        {
            _devicesMonitor = devicesMonitor;
            _benchmark = benchmark;
            _textFieldMonitor = textFieldMonitor;
            _settingsMonitor = settingsMonitor;
            _recordingControl = recordingControl;
            _sessionDetails = sessionDetails;
            _environment = environment;
            _powerManagement = powerManagement;
            _settingsMonitor.ChangeDetected += (sender, e) => SetRecognizerDomain(CommonResourceProvider.CurrentUserSettings);
        }

        /// <summary>
        /// At sign-in, before the recognizer is made with the configuration.
        /// </summary>
        public void ConfigureRecognizer(ILocalRecognizerConfiguration configuration, IStorageManager storage, IUserSettings settings)
        {
            _recognizerConfiguration = configuration;
            _storage = storage;
            SetRecognizerDomain(settings);
        }

        /// <summary>
        /// The user's specialty is DD.SpecialtyId, else the DefaultSpecialtyId setting; nothing is set
        /// while nobody is signed in, no specialty is named or it has no domain.
        /// </summary>
        private void SetRecognizerDomain(IUserSettings settings)
        {
            if (_recognizerConfiguration == null || settings == null)
            {
                return;
            }

            string specialtyId = settings.hasProperty(UserSettingsConstants.SpecialtyId)
                ? settings.getProperty(UserSettingsConstants.SpecialtyId)
                : AppSettings.Get(SettingKeys.DefaultSpecialtyId, string.Empty);
            try
            {
                string domain = string.IsNullOrEmpty(specialtyId) ? null : AmccFactories.RecognizerFactory.getSpecialtyDomainWithLocale(_storage, null, specialtyId, string.Empty);
                if (!string.IsNullOrEmpty(domain))
                {
                    _recognizerConfiguration.setRecognizerDomain2(domain);
                    _log.Info($"recognizer domain={domain} of specialty id={specialtyId}");
                }
            }
            catch (Exception e)
            {
                _log.Error($"setting the domain of specialty id={specialtyId} failed", e);
            }
        }
    }
}
