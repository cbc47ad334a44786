/*
 * Code-behind that builds its XAML layout and binds it to the CommentViewModel passed in; it has
 * no logic of its own.
 */
using SelsaLia.Core.UI.NativeWindow;
using SelsaLia.Core.UI.ViewModel.MacroEditor.Actions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ApplicationControl.Core;

namespace SelsaLia.Core.UI.Pages.MacroEditor
{
    public partial class CommentView : ContentView
    {
        public CommentView(CommentViewModel viewModel)
        {
            InitializeComponent();
            this.BindingContext = viewModel;
        }
    }
}
