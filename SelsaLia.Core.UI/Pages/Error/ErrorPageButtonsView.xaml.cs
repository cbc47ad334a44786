using Xamarin.Forms.Xaml;

namespace SelsaLia.Core.UI.Pages.Error
{
    using SelsaLia.Core.UI.ViewModel.Error;
    using Xamarin.Forms;

    /// <summary>
    /// Error Page Buttons View
    /// </summary>
    public partial class ErrorPageButtonsView : ContentView
    {
        /// <summary>
        /// Gets the error page buttons view view model
        /// </summary>
        public ErrorPageButtonsViewModel ViewModel => BindingContext as ErrorPageButtonsViewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="ErrorPageButtonsView"/> class.
        /// </summary>
        public ErrorPageButtonsView()
        {
            // BindingContext is not set here, so ViewModel stays null until the owner assigns an
            // ErrorPageButtonsViewModel.
            InitializeComponent();
        }
    }
}
