/*
 * A content view that loads its XAML layout and exposes its binding context as a
 * CaptureTrainingViewModel. That property is null when the context is of any other type.
 */
using SelsaLia.Core.UI.ViewModel.ProfileTraining;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelsaLia.Core.UI.Pages.ProfiileTraining
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CaptureTrainingView : ContentView
    {
        public CaptureTrainingViewModel ViewModel => BindingContext as CaptureTrainingViewModel;
        public CaptureTrainingView()
        {
            InitializeComponent();
        }
    }
}
