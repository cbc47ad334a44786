using SelsaLia.Core.UI.ViewModel.Feedback;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelsaLia.Core.UI.Pages.Feedback
{
    /// <summary>
    /// RecognitionIssueView
    /// </summary>
    public partial class RecognitionIssueView : ContentView
    {
        /// <summary>
        /// Gets the recognition issue view view model
        /// </summary>
        public RecognitionIssueViewViewModel ViewModel => (RecognitionIssueViewViewModel)BindingContext;

        /// <summary>
        /// Initializes a new instance of the <see cref="RecognitionIssueView"/> class.
        /// </summary>
        public RecognitionIssueView()
        {
            // Direct cast: a BindingContext of another type makes ViewModel throw, and a null one
            // yields null.
            InitializeComponent();
        }
    }
}
