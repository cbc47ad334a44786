/*
 * A content view with no logic of its own; its constructor only loads the XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelsaLia.Core.UI.Pages.ProfiileTraining
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BeginTrainingView : ContentView
    {
        public BeginTrainingView()
        {
            InitializeComponent();
        }
    }
}
