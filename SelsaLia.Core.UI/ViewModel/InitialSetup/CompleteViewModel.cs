using System;
using System.Windows.Input;

using WelreVan.Common;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.ViewModel.InitialSetup
{
    /// <summary>
    /// Last step of the first-run setup: finishing ends the setup.
    /// </summary>
    public class CompleteViewModel : BaseViewModel
    {
        public event EventHandler<CancelEventArgs<WizardNavAction>> PerformAction;

        public CompleteViewModel()
        {

        }

        /// <summary>
        /// This last step offers only Finish; there is no Back or Cancel command.
        /// </summary>
        public ICommand FinishCommand => new Command(() => Perform(WizardNavAction.Finish));

        private void Perform(WizardNavAction action)
        {
            // Does nothing when no handler is attached.
            PerformAction?.Invoke(this, new CancelEventArgs<WizardNavAction>(action));
        }
    }
}
