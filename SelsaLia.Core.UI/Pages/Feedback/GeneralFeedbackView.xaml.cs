/*
 * Shows the general feedback form and keeps its yes and no contact-permission radio buttons
 * mutually exclusive. The view creates its own view model and listens to its property changes:
 * when the yes or no property changes and that button is checked, it sets ContactPermissionChecked
 * and clears the other button. Dispose forwards disposal to the view model once.
 */
using Xamarin.Forms.Xaml;

namespace SelsaLia.Core.UI.Pages.Feedback
{
    using System;
    using System.ComponentModel;
    using SelsaLia.Core.UI.ViewModel.Feedback;
    using Xamarin.Forms;

    /// <summary>
    /// General Feedback View
    /// </summary>
    public partial class GeneralFeedbackView : ContentView
    {
        /// <summary>
        /// Set after the first disposal so later calls do nothing.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Gets the general feedback view view model
        /// </summary>
        public GeneralFeedbackViewViewModel ViewModel => BindingContext as GeneralFeedbackViewViewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="GeneralFeedbackView"/> class.
        /// </summary>
        public GeneralFeedbackView()
        {
            // InitializeComponent must run first, because the change handler reads the
            // yesRadioButton and noRadioButton fields it creates.
            this.InitializeComponent();
            // The view always builds its own view model, replacing any inherited binding context.
            this.BindingContext = new GeneralFeedbackViewViewModel();
            // Subscribed after BindingContext is set, since ViewModel would otherwise be null.
            this.ViewModel.PropertyChanged += this.HandleViewModelPropertyChanged;
        }

        private void HandleViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Example: checking yes raises YesRadioButtonChecked, ContactPermissionChecked becomes
            // true and the no button is cleared; a change that leaves yes unchecked is ignored.
            if (e.PropertyName == "YesRadioButtonChecked" && this.yesRadioButton.IsChecked)
            {
                this.ViewModel.ContactPermissionChecked = true;
                this.noRadioButton.IsChecked = false;
            }

            // Mirror of the yes case: no sets permission to false and clears the yes button.
            if (e.PropertyName == "NoRadioButtonChecked" && this.noRadioButton.IsChecked)
            {
                this.ViewModel.ContactPermissionChecked = false;
                this.yesRadioButton.IsChecked = false;
            }
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // A disposing value of false, or a repeated call, does nothing.
            if (disposing && !_disposed)
            {
                // The null-conditional call covers a binding context later replaced by a value
                // that is not a GeneralFeedbackViewViewModel.
                ViewModel?.Dispose();
                _disposed = true;
            }
        }
    }
}
