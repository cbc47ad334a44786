using System;
using System.Reflection;
using System.Windows.Input;
using ApplicationControl.Core;
using ApplicationControl.Core.Recording;
using log4net;
using SelsaLia.Core.UI.Pages;
using ResourceManagement;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.ViewModel
{
    /// <summary>
    /// Calibrates the microphone by reading a text aloud: the first page of the training text is
    /// shown, and once it counts as read the microphone is calibrated and can be saved as such in
    /// the user's settings.
    /// </summary>
    public class MicrophoneCalibrationPageViewModel : BaseViewModel, IDisposable
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public event EventHandler OnClosePage;
        public event EventHandler OnOpenSupportWebPage;
        public event Action CanSaveChanged;

        private readonly UserSessionDetails _sessionDetails;
        private readonly EnrollmentDictationViewModel _dictationViewModel;
        private bool _canSave;
        private bool _isDeviceCalibrated;

        public MicrophoneCalibrationPageViewModel(UserSessionDetails sessionDetails, IRecordingControl recordingControl, IRtfConverter rtfConverter)
        {
            _sessionDetails = sessionDetails;
            _dictationViewModel = new EnrollmentDictationViewModel(recordingControl, rtfConverter);
            _dictationViewModel.DictationFinished += DictationViewModel_DictationFinished;
            _dictationViewModel.Text = GetCalibrationText(Localization.Get("ProfileTraining-macOS.rtf"));
            EnrollmentDictationView = new EnrollmentDictationView { BindingContext = _dictationViewModel };
        }

        public EnrollmentDictationView EnrollmentDictationView { get; }

        public bool CanSave
        {
            get => _canSave;
            private set
            {
                _canSave = value;
                NotifyPropertyChanged(nameof(CanSave));
                CanSaveChanged?.Invoke();
            }
        }

        public bool IsDeviceCalibrated
        {
            get => _isDeviceCalibrated;
            private set
            {
                _isDeviceCalibrated = value;
                NotifyPropertyChanged(nameof(IsDeviceCalibrated));
            }
        }

        /// <summary>
        /// Stores the calibration in the user's settings and closes the page.
        /// </summary>
        public ICommand SaveCommand => new Command(() =>
        {
            var bundle = CommonResourceProvider.Instance.GetBundle();
            if (bundle.UserSettings != null)
            {
                bundle.UserSettings.setProperty(UserSettingsConstants.IsDeviceAudioCalibrated, true.ToString());
                bundle.UserManager.AsyncSaveSettings(bundle.UserSettings, _sessionDetails);
            }
            IsDeviceCalibrated = true;
            OnClosePage?.Invoke(this, EventArgs.Empty);
        });

        public ICommand CancelCommand => new Command(() => OnClosePage?.Invoke(this, EventArgs.Empty));

        public ICommand SupportCommand => new Command(() => OnOpenSupportWebPage?.Invoke(this, EventArgs.Empty));

        public void Dispose()
        {
            _dictationViewModel.IsDictationEnabled = false;
            _dictationViewModel.DictationFinished -= DictationViewModel_DictationFinished;
            _dictationViewModel.Dispose();
        }

        private void DictationViewModel_DictationFinished(object sender, EventArgs e)
        {
            _log.Info("calibration text read");
            _dictationViewModel.IsDictationEnabled = false;
            CanSave = true;
        }

        /// <summary>
        /// The training text is split into pages at "~~~~~~~~" (see
        /// EnrollmentDictationControllerViewModel); the first page, with the text's RTF header and
        /// footer, is read for calibration.
        /// </summary>
        private static string GetCalibrationText(string trainingRtf)
        {
            var pieces = trainingRtf?.Split(new[] { "~~~~~~~~" }, StringSplitOptions.None);
            if (pieces == null || pieces.Length < 3 || pieces[0].LastIndexOf('{') < 0)
            {
                _log.Error("no calibration text");
                return string.Empty;
            }
            return pieces[0].Substring(0, pieces[0].LastIndexOf('{')) + pieces[1] + pieces[pieces.Length - 1];
        }
    }
}
