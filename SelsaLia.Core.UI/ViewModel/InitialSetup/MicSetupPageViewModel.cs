using System;
using System.Windows.Input;

using WelreVan.Common;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.ViewModel.InitialSetup
{
    /// <summary>
    /// The microphone step of the first-run setup: the microphone setup (ViewModel) inside the wizard.
    /// </summary>
    public class MicSetupPageViewModel : BaseViewModel
    {
        public event EventHandler<CancelEventArgs<WizardNavAction>> PerformAction;

        public MicSetupPageViewModel(MicrophoneSetupPageViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        /// <summary>
        /// The wrapped microphone setup that this step shows.
        /// </summary>
        public MicrophoneSetupPageViewModel ViewModel { get; }

        public ICommand BackCommand => new Command(() => Perform(WizardNavAction.Back));

        /// <summary>
        /// Next moves on without saving or checking anything, unlike the account settings step.
        /// </summary>
        public ICommand NextCommand => new Command(() => Perform(WizardNavAction.Next));

        public ICommand CancelCommand => new Command(() => Perform(WizardNavAction.Cancel));

        private void Perform(WizardNavAction action)
        {
            // Does nothing when no handler is attached.
            PerformAction?.Invoke(this, new CancelEventArgs<WizardNavAction>(action));
        }
    }
}
