using ApplicationControl.Core;
using Configuration.Core;
using DesktopDictation.DictationTarget;
using SelsaLia.Core.RecognizerMonitoring;

namespace SelsaLia.Core.Specialty
{
    /// <summary>
    /// Holds what choosing the recognizer's specialty draws on: the recording devices and control,
    /// the focused application, the user's settings and session, and this machine's facts
    /// (benchmark, environment, power state). The container builds it before the login manager, so
    /// all of these exist by sign-in.
    /// </summary>
    public class SpecialtyManager
    {
        private readonly RecordingDevicesMonitor _devicesMonitor;
        private readonly IBenchmark _benchmark;
        private readonly IApplicationTextFieldMonitor _textFieldMonitor;
        private readonly UserSettingsMonitor _settingsMonitor;
        private readonly RecordingControl _recordingControl;
        private readonly UserSessionDetails _sessionDetails;
        private readonly IEnvironmentExt _environment;
        private readonly IPowerManagement _powerManagement;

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
        }
    }
}
