using SelsaLia.Core.UI.ViewModel.MacroEditor.Actions;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Pages.MacroEditor
{
    /// <summary>
    /// Edits a wait step: a time in seconds, or a window title with the longest time to wait for it.
    /// </summary>
    public partial class DelayView : ContentView
    {
        public DelayView(DelayViewModel viewModel)
        {
            InitializeComponent();
            BindingContext = viewModel;
        }
    }
}
