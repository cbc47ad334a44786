using SelsaLia.Contracts.UI;
using SelsaLia.Core.UI.NativeWindow;
using SelsaLia.Core.UI.ViewModel.InitialSetup;
using WelreVan.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelsaLia.Core.UI.Pages.InitialSetup
{
    public partial class InitialSetupPage : ContentPage, IFluencyFormLogoutBlocker, IClosablePage
    {
        /// <summary>
        /// Set only by ForceClose; it bypasses the Done and CanClose steps in Close.
        /// </summary>
        private bool forceClose;

        /// <summary>
        /// Static, so a second setup page brings the existing window forward instead of opening
        /// another.
        /// </summary>
        private static string windowIdentifier;
        private readonly IWindowManager windowManager;


        public InitialSetupPage(IWindowManager windowManager)
        {
            InitializeComponent();

            this.windowManager = windowManager;
        }

        public void Show()
        {
            // An empty or whitespace identifier counts as no window.
            if (!string.IsNullOrWhiteSpace(windowIdentifier) && windowManager.IsWindowAlive(windowIdentifier))
            {
                windowManager.MakeWindowFrontAndKey(windowIdentifier);
                return;
            }

            var options = ModalWindowOptions.StandardDialog;
            ((InitialSetupViewModel) BindingContext).Close += () => { Close(); };

            windowIdentifier = windowManager.ShowModalWindow(this,
                new WindowFrame {Width = WidthRequest, Height = HeightRequest}, options);

            ((InitialSetupViewModel) BindingContext).WindowIdentifier = windowIdentifier;
        }

        /// <summary>
        /// Force the window to close
        /// </summary>
        public void ForceClose()
        {
            forceClose = true;

            Close();
        }


        /// <summary>
        /// It's ok to close this window
        /// </summary>
        public bool HasUnsavedChanges()
        {
            // Always false, so logout is never blocked by this window.
            return false;
        }

        /// <summary>
        /// Request to close this window if we're ok with closing
        /// </summary>
        /// <returns></returns>
        public bool Close()
        {
            if (forceClose)
            {
                windowManager.CloseWindow(windowIdentifier);
                return true;
            }

            var viewModel = BindingContext as InitialSetupViewModel;

            // With no setup view model bound, the window closes without any checks.
            if (viewModel == null)
            {
                windowManager.CloseWindow(windowIdentifier);
                return true;
            }

            //sooooo very obtuse
            //The Done method is really for that page to do anything needed on close, but since this window is only
            //party of this screen, we need to treat it as if it has been closed.
            //The main reason was because the various voice command pages were showing up for a brief period when the command
            //processing window was shown.
            //This allows us to handle it within the page itself.
            if (viewModel.CurrentPage is CompletePage)
                viewModel.Done();


            if (viewModel.CanClose(windowManager))
            {
                windowManager.CloseWindow(windowIdentifier);
                return true;
            }

            return false;
        }
    }
}
