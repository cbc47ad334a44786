using System;
using System.Windows.Input;
using SelsaLia.Core.UI.ViewModel.ProfileTraining;
using WelreVan.Common;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.ViewModel.InitialSetup
{
    /// <summary>
    /// The profile training step: reading the training pages aloud. Finishing the last page moves on; skip moves on without it.
    /// </summary>
    public class TrainingCaptureViewModel : BaseViewModel
    {
        public event EventHandler<CancelEventArgs<WizardNavAction>> PerformAction;

        public TrainingCaptureViewModel(CaptureTrainingViewModel captureTrainingViewModel)
        {
            CaptureTrainingViewModel = captureTrainingViewModel;
            // Completing enrollment raises the same Next as Skip. This handler stays attached for
            // as long as the controller raises events.
            CaptureTrainingViewModel.EnrollmentController.EnrollmentComplete += (s, e) => Perform(WizardNavAction.Next);
        }

        public CaptureTrainingViewModel CaptureTrainingViewModel { get; }

        public ICommand BackCommand => new Command(() => Perform(WizardNavAction.Back));

        /// <summary>
        /// Raises the same action as completion, so the wizard cannot tell a skipped training from
        /// a finished one.
        /// </summary>
        public ICommand SkipCommand => new Command(() => Perform(WizardNavAction.Next));

        public ICommand CancelCommand => new Command(() => Perform(WizardNavAction.Cancel));

        private void Perform(WizardNavAction action)
        {
            // Does nothing when no handler is attached.
            PerformAction?.Invoke(this, new CancelEventArgs<WizardNavAction>(action));
        }
    }
}
