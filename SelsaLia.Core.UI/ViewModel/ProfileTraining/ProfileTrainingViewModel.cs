using System;
using System.Windows.Input;
using SelsaLia.Core.UI.Pages;
using SelsaLia.Core.UI.Pages.ProfiileTraining;
using SelsaLia.Core.UI.ViewModel.InitialSetup;
using WelreVan.Common;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.ViewModel.ProfileTraining
{
    /// <summary>
    /// The profile training window: an introduction, then the training pages read aloud. The
    /// window closes when the last page is read, or on skip or cancel.
    /// </summary>
    public class ProfileTrainingViewModel : BaseViewModel, IDisposable
    {
        public event Action OnClose;
        public event Action OnMinimize;

        private readonly IPageFactory _pageFactory;
        private View _currentView;
        private TrainingCaptureViewModel _trainingCaptureViewModel;

        public ProfileTrainingViewModel(IPageFactory pageFactory)
        {
            _pageFactory = pageFactory;
            // Each visit to the introduction gets a new BeginTrainingView bound to this view
            // model.
            CurrentView = new BeginTrainingView { BindingContext = this };
        }

        public View CurrentView
        {
            get => _currentView;
            set
            {
                _currentView = value;
                NotifyPropertyChanged(nameof(CurrentView));
            }
        }

        /// <summary>
        /// Each read builds a new Command without a can-execute test, so Begin is never disabled.
        /// </summary>
        public ICommand BeginCommand => new Command(Begin);

        public ICommand CloseCommand => new Command(() => OnClose?.Invoke());

        public ICommand MinimizeCommand => new Command(() => OnMinimize?.Invoke());

        public void Dispose()
        {
            // Before Begin has run there is no capture view model, and nothing is disposed.
            _trainingCaptureViewModel?.CaptureTrainingViewModel.EnrollmentController.Dispose();
        }

        private void Begin()
        {
            var view = _pageFactory.CreateContentView<TrainingCaptureView, TrainingCaptureViewModel>();
            _trainingCaptureViewModel = view.ViewModel;
            // Each Begin creates a new capture view and attaches this handler to its view model.
            _trainingCaptureViewModel.PerformAction += TrainingCapture_PerformAction;
            CurrentView = view;
            // The controller is enabled only after the view is shown; Back disables it again
            // before returning to the introduction.
            _trainingCaptureViewModel.CaptureTrainingViewModel.EnrollmentController.SetEnabled(true);
        }

        private void TrainingCapture_PerformAction(object sender, CancelEventArgs<WizardNavAction> args)
        {
            if (args.Value == WizardNavAction.Back)
            {
                _trainingCaptureViewModel.CaptureTrainingViewModel.EnrollmentController.SetEnabled(false);
                CurrentView = new BeginTrainingView { BindingContext = this };
                return;
            }

            // Reading the last page, skipping and cancelling all end the training.
            OnClose?.Invoke();
        }
    }
}
