using System;
using System.Reflection;
using System.Windows.Input;
using ApplicationControl.Core;
using ApplicationInterfaceLib.Core;
using DesktopDictation;
using DesktopDictation.Config;
using DesktopDictation.DictationTarget;
using Interop.AnyModalCaptureCLR;
using ResourceManagement;
using log4net;
using SelsaLia.Core.DictationTarget;
using SelsaLia.Core.ScreenScraper;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.ViewModel
{
    /// <summary>
    /// The speech box: text dictated into the box is transferred into the application that had
    /// the dictation target when the box opened (or, by the transfer command, into the focused
    /// application), and the last transferred text can be recalled into the box. The box text is
    /// shared by every instance, so one resolved elsewhere (the button mapper's transfer) reads
    /// the text of the open box.
    /// </summary>
    public class SpeechBoxViewModel : BaseViewModel, IDisposable
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const int DefaultFontSize = 14;
        private const float DefaultOpacity = 1f;

        private static string _speechBoxText;

        private readonly IApplicationTextFieldMonitor _textFieldMonitor;
        private readonly IFocusTracker _focusTracker;
        private readonly WindowsDictationControl _dictationControl;
        private readonly TextEditorScreenScraper _screenScraper;
        private readonly AudioTrackerForEmr _audioTracker;
        private readonly UserSessionDetails _sessionDetails;
        private readonly bool _clearTextOnTransfer;
        private readonly IAppWindow _targetAppWin;
        private string _lastTransferredText;

        public static string WindowIdentifier { get; set; }

        public event EventHandler ClosePageTriggered;

        /// <summary>
        /// With clearTextOnTransfer the box empties after each transfer, and Recall brings the
        /// text back.
        /// </summary>
        public SpeechBoxViewModel(IApplicationTextFieldMonitor textFieldMonitor, IFocusTracker focusTracker,
            WindowsDictationControl dictationControl, TextEditorScreenScraper screenScraper,
            AudioTrackerForEmr audioTracker, UserSessionDetails sessionDetails, bool clearTextOnTransfer = false)
        {
            _textFieldMonitor = textFieldMonitor;
            _focusTracker = focusTracker;
            _dictationControl = dictationControl;
            _screenScraper = screenScraper;
            _audioTracker = audioTracker;
            _sessionDetails = sessionDetails;
            _clearTextOnTransfer = clearTextOnTransfer;
            // The box is created before it shows, so the dictation target (or the focused window)
            // is still the application the text is meant for.
            _targetAppWin = textFieldMonitor.DictationAppWin ?? focusTracker?.FocusedWindow;

            IUserSettings settings = CommonResourceProvider.CurrentUserSettings;
            _fontSize = settings?.getIntProperty(UserSettingsConstants.SpeechBoxFontSize, DefaultFontSize) ?? DefaultFontSize;
            _opacity = settings != null && settings.hasFloatProperty(UserSettingsConstants.SpeechBoxOpacity)
                ? settings.getFloatProperty(UserSettingsConstants.SpeechBoxOpacity)
                : DefaultOpacity;
        }

        public string SpeechBoxText
        {
            get { return _speechBoxText; }
            set
            {
                _speechBoxText = value;
                NotifyPropertyChanged(nameof(SpeechBoxText));
                TransferTextCommand.ChangeCanExecute();
            }
        }

        private bool _isModal;
        public bool IsModal
        {
            get { return _isModal; }
            set
            {
                _isModal = value;
                NotifyPropertyChanged(nameof(IsModal));
            }
        }

        private bool _isTopmost;
        public bool IsTopmost
        {
            get { return _isTopmost; }
            set
            {
                _isTopmost = value;
                NotifyPropertyChanged(nameof(IsTopmost));
            }
        }

        private bool _isBottomMost;
        public bool IsBottomMost
        {
            get { return _isBottomMost; }
            set
            {
                _isBottomMost = value;
                NotifyPropertyChanged(nameof(IsBottomMost));
            }
        }

        private bool _dictationBarVisibility;
        public bool DictationBarVisibility
        {
            get { return _dictationBarVisibility; }
            set
            {
                _dictationBarVisibility = value;
                NotifyPropertyChanged(nameof(DictationBarVisibility));
            }
        }

        /// <summary>
        /// Set while the box itself moves focus away (closing, asking to close), so that losing
        /// focus does not offer to switch to floating.
        /// </summary>
        public bool StopChangeFloating { get; set; }

        private int _fontSize;
        public int FontSize
        {
            get { return _fontSize; }
            set
            {
                _fontSize = value;
                NotifyPropertyChanged(nameof(FontSize));
            }
        }

        private double _opacity;
        public double Opacity
        {
            get { return _opacity; }
            set
            {
                _opacity = value;
                NotifyPropertyChanged(nameof(Opacity));
            }
        }

        private Command _transferTextCommand;
        public Command TransferTextCommand => _transferTextCommand ?? (_transferTextCommand =
            new Command(() => TransferText(true), () => !string.IsNullOrWhiteSpace(SpeechBoxText)));

        private Command _recallTextCommand;
        public Command RecallTextCommand => _recallTextCommand ?? (_recallTextCommand =
            new Command(() => SpeechBoxText = _lastTransferredText, () => _lastTransferredText != null));

        public ICommand ClearTarget => new Command(() => _textFieldMonitor.ClearTargetWindow());

        public ICommand ClosePage => new Command(() => ClosePageTriggered?.Invoke(this, EventArgs.Empty));

        /// <summary>
        /// toOpeningTarget: into the application that was the target when the box opened (the
        /// box's own button and voice command); otherwise into the focused application (the
        /// transfer command given from that application). An API listener takes the text instead
        /// when one is attached.
        /// </summary>
        public void TransferText(bool toOpeningTarget)
        {
            var text = SpeechBoxText;
            if (string.IsNullOrWhiteSpace(text))
            {
                _log.Info("nothing to transfer");
                return;
            }

            var targetWin = toOpeningTarget ? _targetAppWin : _textFieldMonitor.FocusAppWin;
            var targetApp = targetWin != null ? _textFieldMonitor.GetAppForWindow(targetWin) : _textFieldMonitor.GetActiveApp();
            if (targetApp == null)
            {
                _log.Info("no target application to transfer the text to");
                return;
            }

            if (AppSettings.Get(SettingKeys.RemoveAllFieldsFromTransferredText, true))
            {
                text = RemoveAllFields(text);
            }
            new DictationTextProcessing(new ValidWordEvaluator()).AdjustTextBoundaries(targetApp, ref text);

            if (_dictationControl != null && _dictationControl.ApiTransferTextEnabled)
            {
                _dictationControl.ApiTransferText(text);
            }
            else
            {
                if (targetApp is ApplicationTextField targetTextField && targetTextField.IsAthena)
                {
                    targetTextField.SetSavedSelection();
                }

                targetWin?.Focus();
                targetApp.TransferText(text);
                _audioTracker?.SpeechboxTextTransferred(targetApp, TextTransferredMethod.ButtonMapperTransfer, true);
            }

            _lastTransferredText = SpeechBoxText;
            RecallTextCommand.ChangeCanExecute();
            if (_clearTextOnTransfer)
            {
                SpeechBoxText = string.Empty;
            }
        }

        public void SaveFontSize()
        {
            IUserSettings settings = CommonResourceProvider.CurrentUserSettings;
            if (settings == null || settings.getIntProperty(UserSettingsConstants.SpeechBoxFontSize, DefaultFontSize) == FontSize)
            {
                return;
            }

            settings.setIntProperty(UserSettingsConstants.SpeechBoxFontSize, FontSize);
            CommonResourceProvider.CurrentUserManager.AsyncSaveSettings(settings, _sessionDetails);
        }

        public void SaveOpacity()
        {
            IUserSettings settings = CommonResourceProvider.CurrentUserSettings;
            if (settings == null || (settings.hasFloatProperty(UserSettingsConstants.SpeechBoxOpacity)
                                     ? settings.getFloatProperty(UserSettingsConstants.SpeechBoxOpacity) : DefaultOpacity) == (float)Opacity)
            {
                return;
            }

            settings.setFloatProperty(UserSettingsConstants.SpeechBoxOpacity, (float)Opacity);
            CommonResourceProvider.CurrentUserManager.AsyncSaveSettings(settings, _sessionDetails);
        }

        /// <summary>
        /// Drops the brackets of each field ("[name]" becomes "name").
        /// </summary>
        private static string RemoveAllFields(string text)
        {
            var textProcessing = new DictationTextProcessing(new ValidWordEvaluator());
            while (!string.IsNullOrEmpty(textProcessing.GetFirstField(text, out int fieldStart, out int fieldEnd)))
            {
                text = text.Remove(fieldStart, 1);
                text = text.Remove(fieldEnd - 2, 1);
            }

            return text;
        }

        public void Dispose()
        {
            _lastTransferredText = null;
        }
    }
}
