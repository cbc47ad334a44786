using System;
using System.Reflection;
using System.Windows.Input;
using ApplicationControl.Core;
using ApplicationControl.Core.ActivityLog;
using DesktopDictation;
using DesktopDictation.DictationTarget;
using log4net;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.ViewModel
{
    /// <summary>
    /// The activity log window: the command log the ActivityLogCollector gathers, kept up to date
    /// while the window is open, and copied to the clipboard on request.
    /// </summary>
    public class ActivityLogViewModel : BaseViewModel
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly UserSessionDetails _sessionDetails;
        private readonly ActivityLogCollector _activityLogCollector;
        private readonly IClipboard _clipboard;

        public event EventHandler CloseWindow;
        public event EventHandler MinimizeWindow;
        public event EventHandler ResizeWindow;

        public ActivityLogViewModel(UserSessionDetails sessionDetails, ActivityLogCollector activityLogCollector, IClipboard clipboard)
        {
            _sessionDetails = sessionDetails;
            _activityLogCollector = activityLogCollector;
            _clipboard = clipboard;

            // Only a change notification is raised here. Bindings then read LogText, which fetches
            // the whole text again. The notification is moved to the UI thread when LogUpdated
            // fires on another thread.
            _activityLogCollector.LogUpdated += (sender, e) => UiThreadUtil.BeginInvokeIfRequired(() => NotifyPropertyChanged(nameof(LogText)));
        }

        /// <summary>
        /// Not cached. Every read asks the collector for its current text.
        /// </summary>
        public string LogText => _activityLogCollector.GetText();

        private double _width;
        public double Width
        {
            get { return _width; }
            set
            {
                _width = value;
                NotifyPropertyChanged(nameof(Width));
            }
        }

        private double _height;
        public double Height
        {
            get { return _height; }
            set
            {
                _height = value;
                NotifyPropertyChanged(nameof(Height));
            }
        }

        public ICommand CopyCommand => new Command(Copy);
        /// <summary>
        /// This only raises ResizeWindow, and the view decides how to resize.
        /// </summary>
        public ICommand MaximizeCommand => new Command(() => ResizeWindow?.Invoke(this, EventArgs.Empty));

        /// <summary>
        /// Puts the whole log on the clipboard as plain text.
        /// </summary>
        public void Copy()
        {
            _log.Info($"copying the activity log of {_sessionDetails.LoginName}");
            // Copies the text as it is at the moment of the call, not later updates.
            _clipboard.SetText(LogText, TextDataFormat.UnicodeText);
        }
    }
}
