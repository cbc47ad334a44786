/*
 * Code-behind for a view bound to a BuiltInCommandViewModel: the constructor stores the model as
 * the binding context, and the selection handler reads it back to ask it to refresh its list.
 */
using System;
using SelsaLia.Core.UI.NativeWindow;
using SelsaLia.Core.UI.ViewModel.MacroEditor.Actions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ApplicationControl.Core;

namespace SelsaLia.Core.UI.Pages.MacroEditor
{
    public partial class BuiltInCommandView : ContentView
    {
        public BuiltInCommandViewModel ViewModel
        {
            get
            {
                return this.BindingContext as BuiltInCommandViewModel;
            }
        }
        public BuiltInCommandView(BuiltInCommandViewModel viewModel)
        {
            InitializeComponent();
            this.BindingContext = viewModel;
        }  
        public void HandleCommandSelection(object sender, EventArgs e)
        {
            // The cast in ViewModel yields null if the binding context is not a
            // BuiltInCommandViewModel, so this line then throws instead of refreshing.
            UiThreadUtil.DelayedInvokeIfRequired(ViewModel.NotifyListRefresh, 0);
        }      
    }
}
