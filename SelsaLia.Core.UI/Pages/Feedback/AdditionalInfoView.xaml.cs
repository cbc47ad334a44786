/*
 * Hosts the additional-info feedback form with its own view model. It keeps the yes and no
 * contact-permission radio buttons mutually exclusive by listening to the view model's
 * property-change notifications. It also stores the pressed frequency button's text and
 * deactivates the other two buttons.
 */
using System.ComponentModel;
using SelsaLia.Core.UI.ViewModel.Feedback;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelsaLia.Core.UI.Pages.Feedback
{
    public partial class AdditionalInfoView : ContentView
    {
        public AdditionalInfoViewViewModel ViewModel => BindingContext as AdditionalInfoViewViewModel;

        public AdditionalInfoView()
        {
            InitializeComponent();
            // Setting the binding context here triggers OnBindingContextChanged, which subscribes
            // this view to the view model's notifications.
            this.BindingContext = new AdditionalInfoViewViewModel();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            (this.BindingContext as INotifyPropertyChanged).PropertyChanged += BindingContextPropertyChanged;
        }

        /// <summary>
        /// Acts only when the named property changes and its button is now checked. For example,
        /// checking yes sets ContactPermissionChecked to true and unchecks no, and any notification
        /// for no then fails the IsChecked test.
        /// </summary>
        private void BindingContextPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "YesRadioButtonChecked" && yesRadioButton.IsChecked)
            {
                ViewModel.ContactPermissionChecked = true;
                noRadioButton.IsChecked = false;
            }
            if (e.PropertyName == "NoRadioButtonChecked" && noRadioButton.IsChecked)
            {
                ViewModel.ContactPermissionChecked = false;
                yesRadioButton.IsChecked = false;
            }
        }

        void Handle_FrequencyClicked(object sender, System.EventArgs eventArgs)
        {
            var thisButton = (Button)sender;
            var buttonText = thisButton.Text;

            ViewModel.Frequency = buttonText;

            // Text that matches none of the three cases is still stored as Frequency but
            // deactivates no button.
            switch (buttonText)
            {
                case "Once":
                    frequencySometimes.Deactivate();
                    frequencyEveryTime.Deactivate();
                    break;
                case "Sometimes":
                    frequencyOnce.Deactivate();
                    frequencyEveryTime.Deactivate();
                    break;
                case "Every time":
                    frequencyOnce.Deactivate();
                    frequencySometimes.Deactivate();
                    break;
            }
        }
    }
}
