using Xamarin.Forms.Xaml;

namespace SelsaLia.Core.UI.Pages.Feedback
{
    using SelsaLia.Core.UI.ViewModel.Feedback;
    using Xamarin.Forms;

    /// <summary>
    /// FormattingIssueView
    /// </summary>
    public partial class FormattingIssueView : ContentView
    {
        /// <summary>
        /// Gets the formatting issue view view model
        /// </summary>
        public FormattingIssueViewViewModel ViewModel => BindingContext as FormattingIssueViewViewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="FormattingIssueView"/> class.
        /// </summary>
        public FormattingIssueView()
        {
            // BindingContext is not set here, so ViewModel stays null until the owner assigns a
            // FormattingIssueViewViewModel.
            this.InitializeComponent();
        }
    }
}
