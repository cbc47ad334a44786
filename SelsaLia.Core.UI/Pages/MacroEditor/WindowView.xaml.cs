/*
 * Sets the given window view model as its binding context right after loading its XAML, and adds
 * no code-behind logic of its own.
 */
using SelsaLia.Core.UI.ViewModel.MacroEditor.Actions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelsaLia.Core.UI.Pages.MacroEditor
{
    public partial class WindowView : ContentView
    {
        public WindowView(WindowViewModel viewModel)
        {
            InitializeComponent();

            BindingContext = viewModel;
        }
    }
}
