/*
 * Wizard step for microphone setup. It relays its view model's navigation requests as
 * PerformAction, registers spoken next, back and cancel commands, and opens a calibration page on
 * request. The calibration page copies its IsDeviceCalibrated result back to the nested view model
 * when it closes.
 */
using System;
using System.ComponentModel;
using SelsaLia.Core.DictationTarget;
using SelsaLia.Core.UI.Pages.MicrophoneSetup;
using SelsaLia.Core.UI.ViewModel;
using SelsaLia.Core.UI.ViewModel.InitialSetup;
using WelreVan.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static SelsaLia.Core.DictationTarget.DelayedCommandOrchestrator;

namespace SelsaLia.Core.UI.Pages.InitialSetup
{
    public partial class MicSetupPage : ContentView, IWizardPage, INotifyPropertyChanged, IHelp
    {
        public event EventHandler<CancelEventArgs<WizardNavAction>> PerformAction;

        public HelpTopicIds HelpTopicID => HelpTopicIds.MicSetupPage;

        private string _windowIdentifier;
        /// <summary>
        /// The setter writes through to ViewModel.ViewModel, so the binding context must already be
        /// a MicSetupPageViewModel before it is assigned.
        /// </summary>
        public string WindowIdentifier
        {
            get => _windowIdentifier;
            set
            {
                _windowIdentifier = value;
                ViewModel.ViewModel.WindowIdentifier = value;
            }
        }

        private MicSetupPageViewModel ViewModel => BindingContext as MicSetupPageViewModel;
        private FieldManagerGeneric _fieldManagerGeneric;

        private readonly IPageFactory pageFactory;

        public MicSetupPage(FieldManagerGeneric fieldManagerGeneric, IPageFactory pageFactory)
        {
            _fieldManagerGeneric = fieldManagerGeneric;
            this.pageFactory = pageFactory;
            InitializeComponent();
        }

        public void EnableVoiceCommands()
        {
            // Makes the same RemoveAll call that DisableVoiceCommands makes, then adds this step's
            // three phrases.
            _fieldManagerGeneric.RemoveAll(removeNonGenericCommands: true);

            // Each phrase runs its view-model command with a null parameter, and the command is
            // looked up from BindingContext when the phrase is spoken.
            _fieldManagerGeneric.Add(new FieldCommand("(next)", o => ViewModel.NextCommand.Execute(null)));
            _fieldManagerGeneric.Add(new FieldCommand("(back)", o => ViewModel.BackCommand.Execute(null)));
            _fieldManagerGeneric.Add(new FieldCommand("(cancel | close window)", o => ViewModel.CancelCommand.Execute(null)));
        }

        public void DisableVoiceCommands()
        {
            _fieldManagerGeneric.RemoveAll(removeNonGenericCommands: true);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // All hookups are skipped when the new binding context is not a MicSetupPageViewModel,
            // including when it is cleared.
            if (ViewModel != null)
            {
                    ViewModel.PerformAction += (sender, e) => PerformAction?.Invoke(sender, e);

                   // Routes the static DeviceConfiguration.KeyMapTB enable and disable events to
                   // the nested view model's handlers.
                   DeviceConfiguration.KeyMapTB.EnableRecordingAndMappings += ViewModel.ViewModel.HandleEnableRecordingAndMappings;
                   DeviceConfiguration.KeyMapTB.DisableRecordingAndMappings += ViewModel.ViewModel.HandleDisableRecordingAndMappings;
                
                ViewModel.ViewModel.OnOpenCalibration += (s, e) =>
                {
                    // A new calibration page is built for each request and shown with this page's
                    // window identifier.
                    var microphoneCalibrationPage = pageFactory.Create<MicrophoneCalibrationPage, MicrophoneCalibrationPageViewModel>();
                    microphoneCalibrationPage.ViewModel.OnClosePage += (sender, args) =>
                    {
                        ViewModel.ViewModel.IsDeviceCalibrated = microphoneCalibrationPage.ViewModel.IsDeviceCalibrated;
                    };
                    microphoneCalibrationPage.Show(WindowIdentifier);
                };
            }
        }
    }
}
