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
    /// Last step of the account setup: finishing closes the wizard.
    /// </summary>
    public class DoneViewModel : BaseViewModel, IWizardPage
    {
        /// <summary>
        /// Raised with Finish by the button or by voice; the subscriber gets the requested
        /// navigation in CancelEventArgs.
        /// </summary>
        public event EventHandler<CancelEventArgs<WizardNavAction>> PerformAction;

        private readonly FieldManagerGeneric _fieldManagerGeneric;

        public DoneViewModel(IRecordingControl recordingControl)
        {
            _fieldManagerGeneric = new FieldManagerGeneric(recordingControl, AppContainer.Container.Resolve<DictationResultManager>(), FieldCommand.Priority.Normal);
        }

        public HelpTopicIds HelpTopicID => HelpTopicIds.GettingStartedMac;

        public ICommand FinishCommand => new Command(() => PerformAction?.Invoke(this, new CancelEventArgs<WizardNavAction>(WizardNavAction.Finish)));

        public void EnableVoiceCommands()
        {
            // Saying finish, done or close window runs the same command as the Finish button.
            _fieldManagerGeneric.Add(new FieldCommand("(finish | done | close window)", o => FinishCommand.Execute(null)));
        }

        public void DisableVoiceCommands()
        {
            // Removes the phrases added in EnableVoiceCommands, so they stop matching once this
            // page is left.
            _fieldManagerGeneric.RemoveAll(true, false);
        }
    }
}
