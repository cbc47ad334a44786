using SelsaLia.Core.UI.ViewModel.InitialSetup;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelsaLia.Core.UI.Pages.ProfiileTraining
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TrainingCaptureView : ContentView
    {
        /// <summary>
        /// Null when the binding context is not a TrainingCaptureViewModel.
        /// </summary>
        public TrainingCaptureViewModel ViewModel => BindingContext as TrainingCaptureViewModel;

        public TrainingCaptureView()
        {
            InitializeComponent();
        }
    }
}
