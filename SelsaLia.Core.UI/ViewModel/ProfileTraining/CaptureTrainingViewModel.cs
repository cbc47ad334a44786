namespace SelsaLia.Core.UI.ViewModel.ProfileTraining
{
    /// <summary>
    /// Reading the training text aloud: the controller shows the pages, starting at the page the
    /// user's settings say was reached last.
    /// </summary>
    public class CaptureTrainingViewModel : BaseViewModel
    {
        public CaptureTrainingViewModel(EnrollmentDictationControllerViewModel enrollmentController)
        {
            EnrollmentController = enrollmentController;
            EnrollmentController.LoadState();
        }

        public EnrollmentDictationControllerViewModel EnrollmentController { get; }
    }
}
