using System;

namespace SelsaLia.Core.UI.ViewModel
{
    /// <summary>
    /// The hint bubble next to the pill: its text, and the request to close it before its timer
    /// runs out.
    /// </summary>
    public class MessageBubblePageViewModel : BaseViewModel
    {
        public event EventHandler ClosePage;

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

        public void Close()
        {
            ClosePage?.Invoke(this, EventArgs.Empty);
        }
    }
}
