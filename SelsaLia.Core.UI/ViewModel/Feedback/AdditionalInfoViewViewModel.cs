namespace SelsaLia.Core.UI.ViewModel.Feedback
{
    /// <summary>
    /// The last feedback step: how often the problem happens, any details, and whether the user
    /// may be contacted. The No option starts checked, as in the general feedback.
    /// </summary>
    public class AdditionalInfoViewViewModel : BaseViewModel
    {
        private string _frequency;
        private string _message;
        private bool _yesRadioButtonChecked;
        private bool _noRadioButtonChecked = true;

        public string Frequency
        {
            get => _frequency;
            set
            {
                _frequency = value;
                NotifyPropertyChanged(nameof(Frequency));
            }
        }

        public string Message
        {
            get => _message;
            set
            {
                _message = value;
                NotifyPropertyChanged(nameof(Message));
            }
        }

        public bool YesRadioButtonChecked
        {
            get => _yesRadioButtonChecked;
            set
            {
                _yesRadioButtonChecked = value;
                NotifyPropertyChanged(nameof(YesRadioButtonChecked));
            }
        }

        public bool NoRadioButtonChecked
        {
            get => _noRadioButtonChecked;
            set
            {
                _noRadioButtonChecked = value;
                NotifyPropertyChanged(nameof(NoRadioButtonChecked));
            }
        }

        public bool ContactPermissionChecked { get; set; }
    }
}
