using SelsaLia.Core.UI.ViewModel.MacroEditor.Actions;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelsaLia.Core.UI.Pages.MacroEditor
{
    public partial class MouseView : ContentView
    {
        public MouseView(MouseViewModel mouseViewModel)
        {
            InitializeComponent();

            BindingContext = mouseViewModel;

            mouseViewModel.ChangeFocus += MouseViewModel_ChangeFocus;
        }

        /// <summary>
        /// Doing this to prevent the window from appearing like an initial dialog. 
        /// When changing the dropdown, the window appeared like the user is presented with dialog
        /// for the first time, and have to focus it explicitly.
        /// The true cause is not identified. Logs also does not show any cause for this behavior.
        /// </summary>
        private void MouseViewModel_ChangeFocus(object sender, EventArgs e)
        {
            ChangeFocus();
        }

        public void ChangeFocus()
        {
            dummyFocus.Focus();
        }
    }
}
