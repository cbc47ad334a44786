/*
 * Wraps the cancel button of the category-selection step and re-raises its click as the Cancel
 * event for the host to handle.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelsaLia.Core.UI.Pages.Feedback
{
    public partial class CategorySelectButtons : ContentView
    {
        public event EventHandler Cancel;

        public CategorySelectButtons()
        {
            InitializeComponent();
        }

        void Handle_CancelButtonClicked(object sender, EventArgs eventArgs)
        {
            Cancel?.Invoke(sender, eventArgs);
        }
    }
}
