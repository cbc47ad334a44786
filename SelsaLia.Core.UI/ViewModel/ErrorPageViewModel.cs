/*
 * Backs an error page with bindable title, message, switch state and switch text, plus a buttons
 * view built for a given button set. A result reported by the buttons' view model is stored in
 * DialogResult, and ClosePageTriggered is raised; the ClosePage command raises the same event.
 */
using System;
using System.Windows.Input;
using ApplicationControl.Core.NotificationDisplay;
using SelsaLia.Core.UI.Pages;
using SelsaLia.Core.UI.Pages.Error;
using SelsaLia.Core.UI.ViewModel.Error;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.ViewModel
{
    public class ErrorPageViewModel : BaseViewModel
    {
        private string _message;
        private bool _switchIsToggled;
        private string _switchText;
        private string _title;
        private ErrorPageButtonsView _buttons;

        public event EventHandler ClosePageTriggered;

        /// <summary>
        /// Each read creates a new Command; running it only raises ClosePageTriggered and leaves
        /// DialogResult unchanged.
        /// </summary>
        public ICommand ClosePage => new Command(ClosePageWindow);

        public string Message
        {
            get => _message;
            set
            {
                _message = value;
                NotifyPropertyChanged(nameof(Message));
            }
        }

        public bool SwitchIsToggled
        {
            get => _switchIsToggled;
            set
            {
                _switchIsToggled = value;
                NotifyPropertyChanged(nameof(SwitchIsToggled));
            }
        }

        public string SwitchText
        {
            get => _switchText;
            set
            {
                _switchText = value;
                NotifyPropertyChanged(nameof(SwitchText));
            }
        }

        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                NotifyPropertyChanged(nameof(Title));
            }
        }

        public ErrorPageButtonsView Buttons
        {
            get => _buttons;
            set
            {
                _buttons = value;
                NotifyPropertyChanged(nameof(Buttons));
            }
        }

        public DialogResult DialogResult { get; private set; }

        /// <summary>
        /// The page factory receives the button set and optional override texts as constructor
        /// arguments. The result is stored before the close event, so handlers can read
        /// DialogResult.
        /// </summary>
        public ErrorPageViewModel(IPageFactory pageFactory, MessageBoxButton buttons = MessageBoxButton.OK,
            string[] overrideButtonTexts = null)
        {
            Buttons =
                pageFactory.CreateContentView<ErrorPageButtonsView, ErrorPageButtonsViewModel>(new object[]
                    {buttons, overrideButtonTexts});
            Buttons.ViewModel.OnResult += r =>
            {
                DialogResult = r;
                ClosePageWindow();
            };
        }

        private void ClosePageWindow()
        {
            ClosePageTriggered?.Invoke(this, EventArgs.Empty);
        }
    }
}
