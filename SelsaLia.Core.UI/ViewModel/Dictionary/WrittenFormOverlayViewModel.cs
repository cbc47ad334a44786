using System;
using System.Reflection;
using System.Windows.Input;
using SelsaLia.Core.Dictionary;
using log4net;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.ViewModel.Dictionary
{
    /// <summary>
    /// The word editor's written-form tab: the pronunciation made from the word's written text.
    /// </summary>
    public class WrittenFormOverlayViewModel : BaseViewModel
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private string _writtenForm;
        private string _pronunciation;

        public event EventHandler CollectionCanceled;
        public event EventHandler CollectionSaved;

        /// <summary>
        /// A changed text makes the pronunciation again from it.
        /// </summary>
        public string WrittenForm
        {
            get => _writtenForm;
            set
            {
                // The change event is raised even for an unchanged value. The pronunciation is
                // remade only for a changed, non-blank text, so clearing the text keeps the old
                // pronunciation.
                var changed = value != _writtenForm;
                _writtenForm = value;
                NotifyPropertyChanged(nameof(WrittenForm));
                if (changed && !string.IsNullOrWhiteSpace(value))
                {
                    Pronunciation = DictionaryUtil.GenerateAutoPron(value);
                }
            }
        }

        public string Pronunciation
        {
            get => _pronunciation;
            set
            {
                _pronunciation = value;
                NotifyPropertyChanged(nameof(Pronunciation));
            }
        }

        /// <summary>
        /// Each read builds a new command, and saving is allowed only while the written text is not
        /// blank.
        /// </summary>
        public ICommand SaveCommand => new Command(_ =>
        {
            _log.Info("Save on WrittenForm overlay");
            CollectionSaved?.Invoke(this, EventArgs.Empty);
        }, _ => !string.IsNullOrWhiteSpace(WrittenForm));

        public ICommand CancelCommand => new Command(_ =>
        {
            _log.Info("Cancel on WrittenForm overlay");
            CollectionCanceled?.Invoke(this, EventArgs.Empty);
        });

        public void Reset()
        {
            // The field and Pronunciation are cleared separately, because a blank text never
            // clears the pronunciation.
            _writtenForm = null;
            NotifyPropertyChanged(nameof(WrittenForm));
            Pronunciation = null;
        }
    }
}
