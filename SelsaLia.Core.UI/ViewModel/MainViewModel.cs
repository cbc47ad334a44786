using System;
using System.Windows.Input;
using ApplicationControl.Core;
using ApplicationControl.Core.Recording;
using SelsaLia.Core.Profiles;
using SelsaLia.Core.UI.Pages;
using SelsaLia.Core.UI.Pages.Abbreviations;
using SelsaLia.Core.UI.Pages.Dictionary;
using SelsaLia.Core.UI.Pages.Formatting;
using SelsaLia.Core.UI.Pages.MacroEditor;
using SelsaLia.Core.UI.Pages.Mapping;
using SelsaLia.Core.UI.Pages.ProfiileTraining;
using SelsaLia.Core.UI.Pages.Settings;
using SelsaLia.Core.UI.ViewModel.Abbreviations;
using SelsaLia.Core.UI.ViewModel.Dictionary;
using SelsaLia.Core.UI.ViewModel.Formatting;
using SelsaLia.Core.UI.ViewModel.MacroEditor;
using SelsaLia.Core.UI.ViewModel.Mapping;
using SelsaLia.Core.UI.ViewModel.ProfileTraining;
using SelsaLia.Core.UI.ViewModel.Settings;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.ViewModel
{
    /// <summary>
    /// View model of the pill: the status text, whether the user is signed in, the pill's place
    /// against the screen edges and the commands of the tray menu, each opening its window the way
    /// the built-in commands do.
    /// </summary>
    public class MainViewModel : BaseViewModel
    {
        private readonly IPageFactory _pageFactory;
        private readonly UserSessionDetails _sessionDetails;

        private string _displayText;
        private bool _isLoggedIn;
        private bool _draggable = true;
        private bool _nearTop;
        private bool _nearRight;
        private bool _nearBottom;
        private bool _nearLeft;
        private bool _trayIsAbove;

        /// <summary>
        /// These handlers are never detached, so the login manager holds on to this view model for
        /// as long as it lives.
        /// </summary>
        public MainViewModel(AuthViewModel authViewModel, IPageFactory pageFactory, UserSessionDetails sessionDetails, LoginManager loginManager, IRecordingControl recordingControl)
        {
            AuthViewModel = authViewModel;
            _pageFactory = pageFactory;
            _sessionDetails = sessionDetails;

            // Signing in or out anywhere (tray, auto-login, advanced login, admin console) changes
            // the status text.
            loginManager.LoginComplete += (sender, e) => UpdateLoginState();
            loginManager.LogoutComplete += (sender, e) => UpdateLoginState();
            // Called once here so IsLoggedIn and DisplayText hold the current state before any
            // login event arrives.
            UpdateLoginState();

            // The pill's microphone button toggles recording as a mapped recording key does.
            ToggleRecordingCommand = new Command(() => recordingControl.ToggleRecordingForFieldGroup(RecordingGroup.All, "pill microphone button"));
            // Every window command wraps its body in UiThreadUtil.Invoke and asks the page factory
            // for the page on each execution.
            OpenAbbreviations = new Command(() => UiThreadUtil.Invoke(() =>
            {
                var abbrevs = _pageFactory.Create<AbbreviationsPage, AbbreviationsPageViewModel>();
                abbrevs.Show();
            }));
            OpenAdvancedLogin = new Command(() => UiThreadUtil.Invoke(() =>
            {
                var advancedLogin = _pageFactory.Create<AdvancedLoginPage, AdvancedLoginViewModel>();
                advancedLogin.Show();
            }));
            OpenChangePassword = new Command(() => UiThreadUtil.Invoke(() =>
            {
                var changePassword = _pageFactory.Create<ChangePasswordPage, ChangePasswordViewModel>();
                changePassword.Show();
            }));
            OpenMappingsCommand = new Command(() => UiThreadUtil.Invoke(() =>
            {
                var mainMappingPage = _pageFactory.Create<MainMappingPage, MainMappingViewModel>();
                mainMappingPage.Show();
            }));
            OpenMicSetup = new Command(() => UiThreadUtil.Invoke(() =>
            {
                var micSetupPage = _pageFactory.Create<MicrophoneSetupPage, MicrophoneSetupPageViewModel>();
                micSetupPage.Show();
            }));
            OpenSettings = new Command(() => UiThreadUtil.Invoke(() =>
            {
                var settings = _pageFactory.Create<AccountSettingsWizard, AccountSettingsWizardViewModel>();
                settings.Show();
            }));
            ShowDictionaryCommand = new Command(() => UiThreadUtil.Invoke(() =>
            {
                var dictionary = _pageFactory.Create<MainDictionaryView, MainDictionaryViewModel>();
                dictionary.Show();
            }));
            ShowCommandsCommand = new Command(() => UiThreadUtil.Invoke(() =>
            {
                var commands = _pageFactory.Create<MainMacrosView, MainMacrosViewModel>();
                commands.Show();
            }));
            ShowMedicalSpecialtyCommand = new Command(() => UiThreadUtil.Invoke(() =>
            {
                var specialties = _pageFactory.Create<MedicalSpecialtyPage, MedicalSpecialtyViewModel>();
                specialties.Show();
            }));
            ShowProfileTrainingCommand = new Command(() => UiThreadUtil.Invoke(() =>
            {
                var profileTrainingPage = _pageFactory.Create<ProfileTrainingPage, ProfileTrainingViewModel>();
                profileTrainingPage.Show();
            }));
            ShowFormattingCommand = new Command(() => UiThreadUtil.Invoke(() =>
            {
                var formatting = _pageFactory.Create<FormattingPage, FormattingViewModel>();
                formatting.Show();
            }));
        }

        /// <summary>
        /// UpdateLoginState reads the signed-in state from this view model.
        /// </summary>
        public AuthViewModel AuthViewModel { get; }

        public ICommand ToggleRecordingCommand { get; }
        public ICommand OpenAbbreviations { get; }
        public ICommand OpenAdvancedLogin { get; }
        public ICommand OpenChangePassword { get; }
        public ICommand OpenMappingsCommand { get; }
        public ICommand OpenMicSetup { get; }
        public ICommand OpenSettings { get; }
        public ICommand ShowDictionaryCommand { get; }
        public ICommand ShowCommandsCommand { get; }
        public ICommand ShowMedicalSpecialtyCommand { get; }
        public ICommand ShowProfileTrainingCommand { get; }
        public ICommand ShowFormattingCommand { get; }

        /// <summary>
        /// "Please sign in" while nobody is signed in, else the signed-in user's login name.
        /// </summary>
        public string DisplayText
        {
            // The setter is public, so other code can replace the text until the next login event
            // resets it.
            get => _displayText;
            set
            {
                _displayText = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// The setter is private, so only UpdateLoginState changes this value.
        /// </summary>
        public bool IsLoggedIn
        {
            get => _isLoggedIn;
            private set
            {
                _isLoggedIn = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// False while the pill is collapsed to its micro width against a side edge.
        /// </summary>
        public bool Draggable
        {
            get => _draggable;
            set
            {
                _draggable = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// The four edge flags and TrayIsAbove are only stored and announced here; nothing in this
        /// class reads them.
        /// </summary>
        public bool NearTop
        {
            get => _nearTop;
            set
            {
                _nearTop = value;
                NotifyPropertyChanged();
            }
        }

        public bool NearRight
        {
            get => _nearRight;
            set
            {
                _nearRight = value;
                NotifyPropertyChanged();
            }
        }

        public bool NearBottom
        {
            get => _nearBottom;
            set
            {
                _nearBottom = value;
                NotifyPropertyChanged();
            }
        }

        public bool NearLeft
        {
            get => _nearLeft;
            set
            {
                _nearLeft = value;
                NotifyPropertyChanged();
            }
        }

        public bool TrayIsAbove
        {
            get => _trayIsAbove;
            set
            {
                _trayIsAbove = value;
                NotifyPropertyChanged();
            }
        }

        private void UpdateLoginState()
        {
            // IsLoggedIn is set first because the choice of DisplayText below reads it.
            IsLoggedIn = AuthViewModel.IsLoggedIn();

            if (!IsLoggedIn)
                DisplayText = PillSharedData.DISPLAY_PLEASESIGNIN;
            else if (string.IsNullOrEmpty(_sessionDetails.LoginName))
                DisplayText = PillSharedData.DISPLAY_UNKNOWNUSER;
            else
                DisplayText = _sessionDetails.LoginName;
        }
    }
}
