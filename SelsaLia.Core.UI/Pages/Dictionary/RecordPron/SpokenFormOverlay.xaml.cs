/*
 * Code-behind for a content view that only loads its XAML content.
 */
using SelsaLia.Core.UI.NativeWindow;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Pages.Dictionary.RecordPron
{
    public partial class SpokenFormOverlay : ContentView
    {
        public SpokenFormOverlay()
        {
            InitializeComponent();
        }
    }
}
