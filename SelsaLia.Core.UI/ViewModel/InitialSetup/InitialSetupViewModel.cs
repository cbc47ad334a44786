using System;
using System.Collections.Generic;
using ApplicationControl.Core;
using ApplicationControl.Core.Recording;
using Autofac;
using SelsaLia.Core.DictationTarget;
using SelsaLia.Core.UI.NativeWindow;
using SelsaLia.Core.UI.Pages.InitialSetup;
using WelreVan.Common;
using ResourceManagement;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.ViewModel.InitialSetup
{
    /// <summary>
    /// The first-run setup: welcome, account settings, microphone, specialty, training and
    /// completion, one step at a time. Each step is built when it is first shown and listens to
    /// its voice commands only while it is the current step. Finishing marks the setup complete
    /// in the user's settings.
    /// </summary>
    public class InitialSetupViewModel : BaseViewModel
    {
        public event Action Close;

        private readonly IRecordingControl _recordingControl;
        private readonly DictationResultManager _dictationResultManager;
        private readonly UserSessionDetails _sessionDetails;
        private readonly List<Func<FieldManagerGeneric, ContentView>> _stepFactories;
        private readonly ContentView[] _steps;
        private int _currentStep = -1;
        private string _windowIdentifier;

        public InitialSetupViewModel(IRecordingControl recordingControl, DictationResultManager dictationResultManager, UserSessionDetails sessionDetails)
        {
            _recordingControl = recordingControl;
            _dictationResultManager = dictationResultManager;
            _sessionDetails = sessionDetails;
            _stepFactories = new List<Func<FieldManagerGeneric, ContentView>>
            {
                f => new WelcomeView(f) { BindingContext = AppContainer.Container.Resolve<WelcomeViewModel>() },
                f => new AccountSettingsPage(f) { BindingContext = AppContainer.Container.Resolve<AccountSettingsPageViewModel>() },
                f => new MicSetupPage(f, AppContainer.Container.Resolve<Pages.IPageFactory>()) { BindingContext = AppContainer.Container.Resolve<MicSetupPageViewModel>(), WindowIdentifier = WindowIdentifier },
                f => new SpecialtyPage(f) { BindingContext = AppContainer.Container.Resolve<SpecialtyPageViewModel>() },
                f => new TrainingStartPage(f) { BindingContext = AppContainer.Container.Resolve<TrainingStartViewModel>() },
                f => new TrainingCapturePage(f) { BindingContext = AppContainer.Container.Resolve<TrainingCaptureViewModel>() },
                f => new CompletePage(f) { BindingContext = AppContainer.Container.Resolve<CompleteViewModel>() },
            };
            _steps = new ContentView[_stepFactories.Count];
            ShowStep(0);
        }

        public ContentView CurrentPage => _currentStep < 0 ? null : _steps[_currentStep];

        public int CurrentStep => _currentStep;

        /// <summary>
        /// The progress bar draws one dot more than this.
        /// </summary>
        public int TotalSteps => _steps.Length - 1;

        public string WindowIdentifier
        {
            get => _windowIdentifier;
            set
            {
                _windowIdentifier = value;
                if (CurrentPage is MicSetupPage micSetupPage)
                {
                    micSetupPage.WindowIdentifier = value;
                }
                // The window has just opened, so the current step may listen now.
                (CurrentPage as IWizardPage)?.EnableVoiceCommands();
            }
        }

        /// <summary>
        /// Marks the setup complete in the user's settings and saves them.
        /// </summary>
        public void Done()
        {
            var bundle = CommonResourceProvider.Instance.GetBundle();
            if (bundle.UserSettings == null)
            {
                return;
            }

            bundle.UserSettings.setProperty(UserSettingsConstants.InitialUserSetupComplete, true.ToString());
            bundle.UserManager.AsyncSaveSettings(bundle.UserSettings, _sessionDetails);
        }

        /// <summary>
        /// The window may always close; the current step stops listening first.
        /// </summary>
        public bool CanClose(IWindowManager windowManager)
        {
            (CurrentPage as IWizardPage)?.DisableVoiceCommands();
            return true;
        }

        private void ShowStep(int index)
        {
            if (index < 0 || index >= _steps.Length)
            {
                return;
            }

            (CurrentPage as IWizardPage)?.DisableVoiceCommands();
            if (_steps[index] == null)
            {
                var step = index;
                var fieldManagerGeneric = new FieldManagerGeneric(_recordingControl, _dictationResultManager, () => _currentStep == step);
                _steps[index] = _stepFactories[index](fieldManagerGeneric);
                ((IWizardPage)_steps[index]).PerformAction += Step_PerformAction;
            }

            _currentStep = index;
            NotifyPropertyChanged(nameof(CurrentPage));
            NotifyPropertyChanged(nameof(CurrentStep));
            if (_windowIdentifier != null)
            {
                (CurrentPage as IWizardPage)?.EnableVoiceCommands();
            }
        }

        private void Step_PerformAction(object sender, CancelEventArgs<WizardNavAction> args)
        {
            switch (args.Value)
            {
                case WizardNavAction.Next:
                    ShowStep(_currentStep + 1);
                    break;
                case WizardNavAction.Back:
                    ShowStep(_currentStep - 1);
                    break;
                case WizardNavAction.Finish:
                    // The page marks the setup done when it closes on the last step.
                    (CurrentPage as IWizardPage)?.DisableVoiceCommands();
                    Close?.Invoke();
                    break;
                case WizardNavAction.Cancel:
                    (CurrentPage as IWizardPage)?.DisableVoiceCommands();
                    Close?.Invoke();
                    break;
            }
        }
    }
}
