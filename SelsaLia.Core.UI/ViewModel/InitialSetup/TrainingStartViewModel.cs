using System;
using System.Windows.Input;

using WelreVan.Common;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.ViewModel.InitialSetup
{
    /// <summary>
    /// Introduces the profile training of the first-run setup.
    /// </summary>
    public class TrainingStartViewModel : BaseViewModel
    {
        public event EventHandler<CancelEventArgs<WizardNavAction>> PerformAction;

        public TrainingStartViewModel()
        {

        }

        public ICommand BackCommand => new Command(() => Perform(WizardNavAction.Back));

        /// <summary>
        /// This introduction step has nothing to save, so Next only navigates.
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
