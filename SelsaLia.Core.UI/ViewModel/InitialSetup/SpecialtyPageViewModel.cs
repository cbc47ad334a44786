using System;
using System.Windows.Input;

using WelreVan.Common;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.ViewModel.InitialSetup
{
    /// <summary>
    /// The specialty step of the first-run setup: the specialty choice (ViewModel) inside the wizard; Next applies the chosen specialty.
    /// </summary>
    public class SpecialtyPageViewModel : BaseViewModel
    {
        public event EventHandler<CancelEventArgs<WizardNavAction>> PerformAction;

        public SpecialtyPageViewModel(MedicalSpecialtyViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public MedicalSpecialtyViewModel ViewModel { get; }

        public ICommand BackCommand => new Command(() => Perform(WizardNavAction.Back));

        public ICommand NextCommand => new Command(() =>
        {
            ViewModel.OkCommand.Execute(null);
            Perform(WizardNavAction.Next);
        });

        public ICommand CancelCommand => new Command(() => Perform(WizardNavAction.Cancel));

        private void Perform(WizardNavAction action)
        {
            PerformAction?.Invoke(this, new CancelEventArgs<WizardNavAction>(action));
        }
    }
}
