namespace SelsaLia.Core.UI.ViewModel
{
    /// <summary>
    /// The "processing" bubble: the text of the command being run and whether that text shows.
    /// </summary>
    public class SpinnerViewModel : BaseViewModel
    {
        private string _messageText;
        public string MessageText
        {
            get { return _messageText; }
            set
            {
                _messageText = value;
                NotifyPropertyChanged(nameof(MessageText));
            }
        }

        private bool _toolTipVisible;
        public bool ToolTipVisible
        {
            get { return _toolTipVisible; }
            set
            {
                _toolTipVisible = value;
                NotifyPropertyChanged(nameof(ToolTipVisible));
            }
        }
    }
}
