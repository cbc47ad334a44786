/*
 * Sets the given text snippet view model as its binding context right after loading its XAML, and
 * adds no code-behind logic of its own.
 */
using SelsaLia.Core.UI.ViewModel.MacroEditor.Actions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelsaLia.Core.UI.Pages.MacroEditor
{
    public partial class TextSnippetView : ContentView
    {
        public TextSnippetView(TextSnippetViewModel viewModel)
        {
            InitializeComponent();

            BindingContext = viewModel;
        }
    }
}
