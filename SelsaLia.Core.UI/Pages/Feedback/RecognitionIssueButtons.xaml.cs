using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelsaLia.Core.UI.Pages.Feedback
{
    /// <summary>
    /// Recognition issue buttons
    /// </summary>
    public partial class RecognitionIssueButtons : ContentView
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
        /// <see cref="T:SelsaLia.Core.UI.Pages.Feedback.RecognitionIssueButtons"/> class.
        /// </summary>
        public RecognitionIssueButtons()
        {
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
            Next?.Invoke(sender, args);
        }
    }
}
