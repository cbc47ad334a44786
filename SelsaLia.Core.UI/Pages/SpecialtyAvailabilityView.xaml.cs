/*
 * Shows the specialty availability view model in a modal window under a given parent. Show closes
 * the earlier window, if it is still alive, before opening a new one.
 */
using SelsaLia.Contracts.UI;
using SelsaLia.Core.UI.Element;
using SelsaLia.Core.UI.NativeWindow;
using SelsaLia.Core.UI.ViewModel;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Pages
{
    public partial class SpecialtyAvailabilityView : ContentPage
    {
        private readonly IWindowManager _windowManager;
        /// <summary>
        /// This identifier is shared by all instances and never cleared. Close checks only that it
        /// is non-null, not that the window is still alive.
        /// </summary>
        private static string _identifier;

        public SpecialtyAvailabilityView(IWindowManager windowManager)
        {
            InitializeComponent();
            _windowManager = windowManager;
        }

        public SpecialtyAvailabilityViewModel ViewModel => BindingContext as SpecialtyAvailabilityViewModel;

        public void Show(string parentIdentifier)
        {
            if (_identifier != null && _windowManager.IsWindowAlive(_identifier))
            {
                Close();
            }

            ViewModel.CloseWindow += (sender, e) => { Close(); };
            // No focus or unfocus callbacks are passed, so focus changes trigger nothing on this
            // page.
            _identifier = _windowManager.OpenModal(this, new WindowFrame { Width = WidthRequest, Height = HeightRequest }, parentIdentifier, null, null);
        }

        public void Close()
        {
            if (_identifier != null)
            {
                _windowManager.CloseWindow(_identifier);
            }
        }
    }
}
