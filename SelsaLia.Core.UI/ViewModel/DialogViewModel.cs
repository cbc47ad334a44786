/*
 * Holds the display state of a simple dialog: title, message, an optional switch with its label
 * and state, two button captions and widths, and whether to show a title bar. Each setter stores
 * the value and raises change notification under the property's name. The dialog's outcome is
 * reported through events: OkCommand and CancelCommand raise OnResult with true or false, and
 * ClosePage raises CloseWindow without a result.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.ViewModel
{
    public class DialogViewModel : BaseViewModel
    {
        private string _title;
        /// <summary>
        /// The title bar is shown unless a caller turns it off; the strings start null and the
        /// widths start at 0.
        /// </summary>
        private bool _displayTitleBar = true;
        public bool DisplayTitleBar
        {
            get => _displayTitleBar;
            set
            {
                _displayTitleBar = value;
                NotifyPropertyChanged("DisplayTitleBar");
            }
        }

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                NotifyPropertyChanged("Title");
            }
        }

        private string _message;
        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                NotifyPropertyChanged("Message");
            }
        }

        private string _switchText;
        public string SwitchText
        {
            get { return _switchText; }
            set
            {
                _switchText = value;
                NotifyPropertyChanged("SwitchText");
            }
        }

        private bool _switchIsOn;
        public bool SwitchIsOn
        {
            get { return _switchIsOn; }
            set
            {
                _switchIsOn = value;
                NotifyPropertyChanged("SwitchIsOn");
            }
        }

        private string _positiveButtonText;
        public string PositiveButtonText
        {
            get { return _positiveButtonText; }
            set
            {
                _positiveButtonText = value;
                NotifyPropertyChanged("PositiveButtonText");
            }
        }

        private string _negativeButtonText;
        public string NegativeButtonText
        {
            get { return _negativeButtonText; }
            set
            {
                _negativeButtonText = value;
                NotifyPropertyChanged("NegativeButtonText");
            }
        }

        private double _positiveButtonWidth;
        public double PositiveButtonWidth
        {
            get { return _positiveButtonWidth; }
            set
            {
                _positiveButtonWidth = value;
                NotifyPropertyChanged("PositiveButtonWidth");
            }
        }

        private double _negativeButtonWidth;
        public double NegativeButtonWidth
        {
            get { return _negativeButtonWidth; }
            set
            {
                _negativeButtonWidth = value;
                NotifyPropertyChanged("NegativeButtonWidth");
            }
        }

        public event EventHandler CloseWindow;
        /// <summary>
        /// ClosePage, OkCommand and CancelCommand build a new Command on each read, and each does
        /// nothing when no handler is attached.
        /// </summary>
        public ICommand ClosePage => new Command(() =>
        {
            CloseWindow?.Invoke(this, EventArgs.Empty);
        });

        /// <summary>
        /// Carries true for the positive button and false for the negative; closing through
        /// ClosePage raises no result, so OnResult handlers see only explicit choices.
        /// </summary>
        public event EventHandler<bool> OnResult;
        public ICommand OkCommand => new Command(() =>
        {
            OnResult?.Invoke(this, true);
        });
        public ICommand CancelCommand => new Command(() =>
        {
            OnResult?.Invoke(this, false);
        });
    }
}
