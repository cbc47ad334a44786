/*
 * Opens itself as a modal window through the window manager and closes that window on request.
 * Show builds the window on the UI thread, keeps the identifier returned by OpenModal, and
 * subscribes Close to the view model's CloseWindow event. Close and that event both use the stored
 * identifier. Dispose passes through to the bound view model.
 */
using System;
using ApplicationControl.Core;
using SelsaLia.Contracts.UI;
using SelsaLia.Core.UI.NativeWindow;
using SelsaLia.Core.UI.ViewModel.Device;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelsaLia.Core.UI.Pages.MicrophoneSetup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DevicePairingPage : ContentPage, IClosablePage, IDisposable
    {
        private readonly IWindowManager _windowManager;
        /// <summary>
        /// Show opens a window only while this is still empty. Close does not reset it, so after
        /// the first window has been opened, later calls to Show do nothing.
        /// </summary>
        private string _windowIdentifier = String.Empty;

        public DevicePairingViewModel ViewModel => BindingContext as DevicePairingViewModel;

        public DevicePairingPage(IWindowManager windowManager)
        {
            InitializeComponent();
            _windowManager = windowManager;
        }

        public void Show(string parentIdentifier = null)
        {
            if (_windowIdentifier == string.Empty)
            {
                UiThreadUtil.Invoke(() =>
                {
                    var location = new WindowFrame(){Width = WidthRequest, Height = HeightRequest};
                    _windowIdentifier = _windowManager.OpenModal(this, location, parentIdentifier, null, null);
                    // The handler is attached to whichever view model is bound at this moment, so
                    // a view model must already be set before Show runs.
                    ViewModel.CloseWindow += (sender, e) =>
                    {
                        Close();
                    };
                });
            }
        }

        public bool Close()
        {
            if (!string.IsNullOrEmpty(_windowIdentifier))
            {
                _windowManager.CloseWindow(_windowIdentifier);
            }

            // Returns true whether or not a window was open.
            return true;
        }

        public void Dispose()
        {
            ViewModel?.Dispose();
        }
    }
}
