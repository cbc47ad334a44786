/*
 * A content view with no logic of its own; its constructor only loads the XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelsaLia.Core.UI.Pages.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StartPage : ContentView
    {
        public StartPage()
        {
            InitializeComponent();
        }
    }
}
