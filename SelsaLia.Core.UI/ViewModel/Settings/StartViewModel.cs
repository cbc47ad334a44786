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
    /// First step of the account setup: says what follows and moves on or cancels.
    /// </summary>
    public class StartViewModel : BaseViewModel, IWizardPage
    {
        /// <summary>
        /// Raised with Next or Cancel; the subscriber gets the requested navigation in
        /// CancelEventArgs.
        /// </summary>
        public event EventHandler<CancelEventArgs<WizardNavAction>> PerformAction;

        private readonly FieldManagerGeneric _fieldManagerGeneric;

        public StartViewModel(IRecordingControl recordingControl)
        {
            _fieldManagerGeneric = new FieldManagerGeneric(recordingControl, AppContainer.Container.Resolve<DictationResultManager>(), FieldCommand.Priority.Normal);
        }

        public HelpTopicIds HelpTopicID => HelpTopicIds.GettingStartedMac;

        public ICommand NextCommand => new Command(() => PerformAction?.Invoke(this, new CancelEventArgs<WizardNavAction>(WizardNavAction.Next)));

        /// <summary>
        /// Unlike the settings step, cancelling is always allowed here, so the cancel phrase is
        /// always registered.
        /// </summary>
        public ICommand CancelCommand => new Command(() => PerformAction?.Invoke(this, new CancelEventArgs<WizardNavAction>(WizardNavAction.Cancel)));

        public void EnableVoiceCommands()
        {
            // Each command property returns a new Command on every read; the phrase and the button
            // run separate instances with the same action.
            _fieldManagerGeneric.Add(new FieldCommand("(next)", o => NextCommand.Execute(null)));
            _fieldManagerGeneric.Add(new FieldCommand("(cancel | close window)", o => CancelCommand.Execute(null)));
        }

        public void DisableVoiceCommands()
        {
            _fieldManagerGeneric.RemoveAll(true, false);
        }
    }
}
