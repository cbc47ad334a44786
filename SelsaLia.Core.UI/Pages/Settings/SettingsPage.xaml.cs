/*
 * A content view with no logic of its own; its constructor only loads its XAML layout.
 */
using SelsaLia.Core.UI.Element;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelsaLia.Core.UI.Pages.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentView
    {
        public SettingsPage()
        {
            InitializeComponent();
        }
    }
}
