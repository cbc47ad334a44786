using System;
using System.Windows.Input;
using ApplicationControl.Core;
using Interop.AnyModalCaptureCLR;
using SelsaLia.Core.UI.Pages;
using SelsaLia.Core.UI.UserControls.Controls.BaseClasses;
using ResourceManagement;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.ViewModel.Settings
{
    /// <summary>
    /// The signed-in user's account settings: the automatic sleep and sign-out choices, saved into
    /// the user's settings, and the password change, offered when the password has expired (or in
    /// advanced mode).
    /// </summary>
    public class AccountSettingsViewModel : BaseViewModel, IRequiresView, IDisposable
    {
        public event EventHandler CloseWindowEvent;
        public event EventHandler ViewAvailableEvent;

        private readonly UserSessionDetails _sessionDetails;
        private readonly IPageFactory _pageFactory;
        private FluencyForm _view;
        private bool _automaticallySleep;
        private bool _automaticallyLogout;
        private bool _passwordHasBeenChanged;
        private bool _uiBlocked;
        private bool _advancedMode;
        private bool _canBeValidated;
        private Command _changePasswordCommand;

        public AccountSettingsViewModel(UserSessionDetails sessionDetails, IPageFactory pageFactory)
        {
            _sessionDetails = sessionDetails;
            _pageFactory = pageFactory;
            // Signing out clears the settings this window edits, so the window goes with them.
            _sessionDetails.SettingsCleared += SessionDetails_SettingsCleared;

            // UserSettings reads the provider's current bundle on each access; nothing is cached.
            var settings = UserSettings;
            // Without the user's settings there is nothing to edit or save.
            UiBlocked = settings == null;
            if (settings != null)
            {
                _automaticallySleep = GetBool(settings, UserSettingsConstants.AutomaticallySleep);
                _automaticallyLogout = GetBool(settings, UserSettingsConstants.AutomaticallyLogout);
            }
        }

        public string WindowIdentifier { get; set; }

        public bool AutomaticallySleep
        {
            get => _automaticallySleep;
            set
            {
                _automaticallySleep = value;
                NotifyPropertyChanged(nameof(AutomaticallySleep));
            }
        }

        public bool AutomaticallyLogout
        {
            get => _automaticallyLogout;
            set
            {
                _automaticallyLogout = value;
                NotifyPropertyChanged(nameof(AutomaticallyLogout));
            }
        }

        /// <summary>
        /// False when the account settings or their status are missing.
        /// </summary>
        public bool PasswordExpired => _sessionDetails.AccountSettings?.Status?.PasswordExpired ?? false;

        public bool PasswordHasBeenChanged
        {
            get => _passwordHasBeenChanged;
            set
            {
                _passwordHasBeenChanged = value;
                NotifyPropertyChanged(nameof(PasswordHasBeenChanged));
                // The command's can-execute test reads this flag, so the command is asked to
                // re-query it.
                ChangePasswordCommand.ChangeCanExecute();
            }
        }

        public bool UiBlocked
        {
            get => _uiBlocked;
            set
            {
                _uiBlocked = value;
                NotifyPropertyChanged(nameof(UiBlocked));
            }
        }

        public bool AdvancedMode
        {
            get => _advancedMode;
            set
            {
                _advancedMode = value;
                NotifyPropertyChanged(nameof(AdvancedMode));
                ChangePasswordCommand.ChangeCanExecute();
            }
        }

        /// <summary>
        /// Validation runs only once the window has been shown.
        /// </summary>
        public bool CanBeValidated
        {
            get => _canBeValidated;
            set
            {
                _canBeValidated = value;
                if (value)
                {
                    // Setting true validates at once; setting false only stops Save from
                    // validating.
                    Validate();
                }
            }
        }

        public Command ChangePasswordCommand => _changePasswordCommand ?? (_changePasswordCommand = new Command(ChangePassword,
            () => !UiBlocked && (AdvancedMode || (PasswordExpired && !PasswordHasBeenChanged))));

        public void SetView(FluencyForm fluencyForm)
        {
            _view = fluencyForm;
            // Raised after the view is stored; the wizard's handler uses it to subscribe to the
            // Closed event of its own view.
            ViewAvailableEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Writes the settings into the user's settings and saves them. False when there are no
        /// user settings or the values do not validate.
        /// </summary>
        public bool Save()
        {
            // The bundle is read again here, so the values go into the settings present at save
            // time.
            var bundle = CommonResourceProvider.Instance.GetBundle();
            if (UiBlocked || bundle.UserSettings == null)
            {
                return false;
            }
            // Validation is skipped until CanBeValidated is set; a null validation result counts
            // as valid.
            if (CanBeValidated && Validate()?.IsValid == false)
            {
                return false;
            }

            // Stored as bool.ToString() text, "True" or "False", which GetBool parses back.
            bundle.UserSettings.setProperty(UserSettingsConstants.AutomaticallySleep, AutomaticallySleep.ToString());
            bundle.UserSettings.setProperty(UserSettingsConstants.AutomaticallyLogout, AutomaticallyLogout.ToString());
            bundle.UserSettings.setProperty(UserSettingsConstants.AccountSettingsEverSaved, true.ToString());
            // True means the save was requested; the outcome of the save is not checked here.
            bundle.UserManager.AsyncSaveSettings(bundle.UserSettings, _sessionDetails);
            return true;
        }

        public void Dispose()
        {
            _sessionDetails.SettingsCleared -= SessionDetails_SettingsCleared;
            _view = null;
        }

        private IUserSettings UserSettings => CommonResourceProvider.Instance.GetBundle().UserSettings;

        private static bool GetBool(IUserSettings settings, string key)
        {
            // False when the key is missing or does not parse: "True" or "true" gives true, "yes"
            // gives false.
            return settings.hasProperty(key) && bool.TryParse(settings.getProperty(key), out var value) && value;
        }

        private void ChangePassword()
        {
            var page = _pageFactory.Create<ChangePasswordPage, ChangePasswordViewModel>();
            var viewModel = (ChangePasswordViewModel)page.BindingContext;
            viewModel.OnClose += () =>
            {
                if (viewModel.SuccessfullyChanged)
                {
                    // Only a successful change sets the flag, which disables the command unless
                    // advanced mode is on.
                    PasswordHasBeenChanged = true;
                }
            };
            // Shown against this window's identifier, which the wizard sets through its own
            // WindowIdentifier.
            page.Show(WindowIdentifier);
        }

        private void SessionDetails_SettingsCleared(object sender, EventArgs e)
        {
            // Blocked before closing, so a Save during the close writes nothing and the command is
            // disabled.
            UiBlocked = true;
            CloseWindowEvent?.Invoke(this, EventArgs.Empty);
        }
    }
}
