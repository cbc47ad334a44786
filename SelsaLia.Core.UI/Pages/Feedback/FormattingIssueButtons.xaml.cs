using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelsaLia.Core.UI.Pages.Feedback
{
    /// <summary>
    /// Formatting Issue Buttons
    /// </summary>
    public partial class FormattingIssueButtons : ContentView
    {
        /// <summary>
        /// Back button event
        /// </summary>
        public event EventHandler Back;

        /// <summary>
        /// Cancel button event
        /// </summary>
        public event EventHandler Cancel;

        /// <summary>
        /// Next button event
        /// </summary>
        public event EventHandler Next;

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="T:SelsaLia.Core.UI.Pages.Feedback.FormattingIssueButtons"/> class.
        /// </summary>
        public FormattingIssueButtons()
        {
            // The click handlers below only relay clicks; the owning view decides what Back,
            // Cancel and Next do.
            InitializeComponent();
        }

        /// <summary>
        /// HandleBackButtonClicked event, an event is sent to indicate the back
        /// button has been clicked
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="args">EventArgs</param>
        private void Handle_BackButtonClicked(object sender, EventArgs args)
        {
            // The original sender is forwarded. With no subscriber the click is ignored.
            Back?.Invoke(sender, args);
        }

        /// <summary>
        /// HandleCancelButtonClicked event, an event is sent to indicate the
        /// cancel button has been clicked
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="args">EventArgs</param>
        private void Handle_CancelButtonClicked(object sender, EventArgs args)
        {
            // With no subscriber the click is ignored.
            Cancel?.Invoke(sender, args);
        }

        /// <summary>
        /// HandleNextButtonClicked event, an event is sent to indicate the Next
        /// button has been clicked
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="args">EventArgs</param>
        private void Handle_NextButtonClicked(object sender, EventArgs args)
        {
            // With no subscriber the click is ignored.
            Next?.Invoke(sender, args);
        }
    }
}
