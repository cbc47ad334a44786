using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelsaLia.Core.UI.Pages.Feedback
{
    /// <summary>
    /// General feedback buttons
    /// </summary>
    public partial class GeneralFeedbackButtons : ContentView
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
        /// Send button event
        /// </summary>
        public event EventHandler Send;

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="T:SelsaLia.Core.UI.Pages.Feedback.GeneralFeedbackButtons"/> class.
        /// </summary>
        public GeneralFeedbackButtons()
        {
            // The click handlers below only relay clicks; the owning view decides what Back,
            // Cancel and Send do.
            InitializeComponent();
        }

        /// <summary>
        /// HandleBackButtonClicked event, an event is sent to indicate the Back
        /// button has been clicked
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="eventArgs">EventArgs</param>
        private void Handle_BackButtonClicked(object sender, EventArgs eventArgs)
        {
            // The original sender is forwarded. With no subscriber the click is ignored.
            Back?.Invoke(sender, eventArgs);
        }

        /// <summary>
        /// HandleCancelButtonClicked event, an event is sent to indicate the
        /// Cancel button has been clicked
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="eventArgs">EventArgs</param>
        private void Handle_CancelButtonClicked(object sender, EventArgs eventArgs)
        {
            // With no subscriber the click is ignored.
            Cancel?.Invoke(sender, eventArgs);
        }

        /// <summary>
        /// HandleSendButtonClicked event, an event is sent to indicate the Send
        /// button has been clicked
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="eventArgs">EventArgs</param>
        private void Handle_SendButtonClicked(object sender, EventArgs eventArgs)
        {
            // With no subscriber the click is ignored.
            Send?.Invoke(sender, eventArgs);
        }
    }
}
