using SelsaLia.Core.UI.ViewModel.MacroEditor.Actions;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Pages.MacroEditor
{
    /// <summary>
    /// Edits a key-press step: the keys are captured by the key box and can be cleared.
    /// </summary>
    public partial class KeyPressView : ContentView
    {
        public KeyPressView(KeyPressViewModel viewModel)
        {
            InitializeComponent();
            BindingContext = viewModel;
        }
    }
}
