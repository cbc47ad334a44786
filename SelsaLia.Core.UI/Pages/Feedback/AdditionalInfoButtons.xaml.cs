/*
 * Bundles the back, cancel and send buttons of the additional-info step and re-raises each click
 * as a public event, so the hosting page decides what each button does.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelsaLia.Core.UI.Pages.Feedback
{
    public partial class AdditionalInfoButtons : ContentView
    {
        public event EventHandler Back;
        public event EventHandler Cancel;
        public event EventHandler Send;

        public AdditionalInfoButtons()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The clicked button is passed on as sender, and nothing is raised when no handler is
        /// attached.
        /// </summary>
        void Handle_BackButtonClicked(object sender, EventArgs eventArgs)
        {
            Back?.Invoke(sender, eventArgs);
        }

        void Handle_CancelButtonClicked(object sender, EventArgs eventArgs)
        {
            Cancel?.Invoke(sender, eventArgs);
        }

        void Handle_SendButtonClicked(object sender, EventArgs eventArgs)
        {
            Send?.Invoke(sender, eventArgs);
        }
    }
}
