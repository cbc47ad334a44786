using System;
using System.Windows.Input;
using Autofac;
using ApplicationControl.Core.Recording;
using SelsaLia.Core.DictationTarget;
using WelreVan.Common;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.ViewModel.Settings
{
    /// <summary>
    /// The settings step: shows the account settings (ViewModel) and saves them on Next.
    /// </summary>
    public class SettingsViewModel : BaseViewModel, IWizardPage
    {
        public event EventHandler<CancelEventArgs<WizardNavAction>> PerformAction;

        private readonly FieldManagerGeneric _fieldManagerGeneric;
        private readonly bool _canCancel;

        /// <summary>
        /// canCancel decides both whether the Cancel button is enabled and whether the cancel
        /// phrase is registered.
        /// </summary>
        public SettingsViewModel(AccountSettingsViewModel viewModel, IRecordingControl recordingControl, bool canCancel)
        {
            ViewModel = viewModel;
            _canCancel = canCancel;
            _fieldManagerGeneric = new FieldManagerGeneric(recordingControl, AppContainer.Container.Resolve<DictationResultManager>(), FieldCommand.Priority.Normal);
        }

        public AccountSettingsViewModel ViewModel { get; }

        public HelpTopicIds HelpTopicID => HelpTopicIds.Options;

        /// <summary>
        /// Moves on only once the settings are saved.
        /// </summary>
        public ICommand NextCommand => new Command(() =>
        {
            // When Save returns false no event is raised, so the wizard stays on this page.
            if (ViewModel.Save())
            {
                PerformAction?.Invoke(this, new CancelEventArgs<WizardNavAction>(WizardNavAction.Next));
            }
        });

        public ICommand CancelCommand => new Command(() => PerformAction?.Invoke(this, new CancelEventArgs<WizardNavAction>(WizardNavAction.Cancel)), () => _canCancel);

        public void EnableVoiceCommands()
        {
            _fieldManagerGeneric.Add(new FieldCommand("(next)", o => NextCommand.Execute(null)));
            // Executing a command from a voice phrase does not consult CanExecute, so the cancel
            // phrase is registered only when cancelling is allowed.
            if (_canCancel)
            {
                _fieldManagerGeneric.Add(new FieldCommand("(cancel | close window)", o => CancelCommand.Execute(null)));
            }
        }

        public void DisableVoiceCommands()
        {
            _fieldManagerGeneric.RemoveAll(true, false);
        }
    }
}
