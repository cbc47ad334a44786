using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using ApplicationControl.Core;
using Interop.AnyModalCaptureCLR;
using ResourceManagement;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.ViewModel.Formatting
{
    /// <summary>
    /// The formatting window: how the recognizer writes times, dates, ranges, ordinals, numbers,
    /// percentages and temperatures, read from the signed-in user's settings and saved back to
    /// them with Apply.
    /// </summary>
    public class FormattingViewModel : BaseViewModel
    {
        /// <summary>
        /// This order is the display order. Load adds one option per key, eight in all, even for
        /// keys the user has no value for.
        /// </summary>
        private static readonly string[] FormatKeys =
        {
            UserSettingsConstants.TimeFormat,
            UserSettingsConstants.DateFormat,
            UserSettingsConstants.RangeFormat,
            UserSettingsConstants.OrdinalFormat,
            UserSettingsConstants.SmallNumberFormat,
            UserSettingsConstants.InitialNumberFormat,
            UserSettingsConstants.PercentFormat,
            UserSettingsConstants.TemperatureFormat,
        };

        private readonly UserSettingsMonitor _settingsMonitor;
        private readonly UserSessionDetails _sessionDetails;

        public event EventHandler CloseWindow;
        public event EventHandler MinimizeWindow;

        public string WindowIdentifier { get; set; }

        public ObservableCollection<FormattingOption> Options { get; } = new ObservableCollection<FormattingOption>();

        public FormattingViewModel(UserSettingsMonitor settingsMonitor, UserSessionDetails sessionDetails)
        {
            _settingsMonitor = settingsMonitor;
            _sessionDetails = sessionDetails;
            // Load rebuilds the bound collection, so a change event is moved to the UI thread
            // before it runs. A reload discards any unapplied edits in Options.
            _settingsMonitor.ChangeDetected += (sender, e) => UiThreadUtil.BeginInvokeIfRequired(Load);
            Load();
        }

        public ICommand ApplyCommand => new Command(() =>
        {
            IUserSettings settings = CommonResourceProvider.CurrentUserSettings;
            if (settings != null)
            {
                // Options with a null Value are skipped, so keys the user never set stay absent.
                // Values that are already stored are never removed here.
                foreach (var option in Options.Where(o => o.Value != null))
                {
                    settings.setProperty(option.Key, option.Value);
                }
                // The save runs asynchronously and the window closes without waiting for it.
                CommonResourceProvider.CurrentUserManager.AsyncSaveSettings(settings, _sessionDetails);
            }
            // Raised even when there are no user settings and nothing was saved.
            CloseWindow?.Invoke(this, EventArgs.Empty);
        });

        private void Load()
        {
            IUserSettings settings = CommonResourceProvider.CurrentUserSettings;
            Options.Clear();
            foreach (var key in FormatKeys)
            {
                Options.Add(new FormattingOption
                {
                    Key = key,
                    Name = Localization.Get("Formatting." + key) ?? key,
                    Value = settings != null && settings.hasProperty(key) ? settings.getProperty(key) : null
                });
            }
        }
    }

    /// <summary>
    /// One format setting: its settings key, its display name and the stored value (null when the
    /// user has none, so the recognizer's default applies).
    /// </summary>
    public class FormattingOption
    {
        public string Key { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
