using System;
using System.Windows.Input;
using SelsaLia.Core.UI.ViewModel.Settings;
using WelreVan.Common;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.ViewModel.InitialSetup
{
    /// <summary>
    /// The account settings step of the first-run setup; Next saves the settings first.
    /// </summary>
    public class AccountSettingsPageViewModel : BaseViewModel
    {
        public event EventHandler<CancelEventArgs<WizardNavAction>> PerformAction;

        public AccountSettingsPageViewModel(AccountSettingsViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public AccountSettingsViewModel ViewModel { get; }

        /// <summary>
        /// Back and Cancel leave without saving.
        /// </summary>
        public ICommand BackCommand => new Command(() => Perform(WizardNavAction.Back));

        public ICommand NextCommand => new Command(() =>
        {
            // When Save returns false no action is raised, so the wizard stays on this step.
            if (ViewModel.Save())
            {
                Perform(WizardNavAction.Next);
            }
        });

        public ICommand CancelCommand => new Command(() => Perform(WizardNavAction.Cancel));

        private void Perform(WizardNavAction action)
        {
            // Does nothing when no handler is attached.
            PerformAction?.Invoke(this, new CancelEventArgs<WizardNavAction>(action));
        }
    }
}
