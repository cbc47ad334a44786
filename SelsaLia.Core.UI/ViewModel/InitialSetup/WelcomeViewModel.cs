using System;
using System.Windows.Input;

using WelreVan.Common;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.ViewModel.InitialSetup
{
    /// <summary>
    /// First step of the first-run setup: begin or cancel.
    /// </summary>
    public class WelcomeViewModel : BaseViewModel
    {
        public event EventHandler<CancelEventArgs<WizardNavAction>> PerformAction;

        public WelcomeViewModel()
        {

        }

        /// <summary>
        /// Each read builds a new Command. Both commands only raise PerformAction, so what Next and
        /// Cancel do is left to whoever listens.
        /// </summary>
        public ICommand BeginCommand => new Command(() => Perform(WizardNavAction.Next));

        public ICommand CancelCommand => new Command(() => Perform(WizardNavAction.Cancel));

        private void Perform(WizardNavAction action)
        {
            PerformAction?.Invoke(this, new CancelEventArgs<WizardNavAction>(action));
        }
    }
}
