using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using ApplicationControl.Core;
using SelsaLia.Core.Dictionary;
using log4net;
using ResourceManagement;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.ViewModel.Dictionary
{
    /// <summary>
    /// A word the recognizer must never write: kept in the user's settings as a word of the
    /// excluded-word class that is not active for dictation.
    /// </summary>
    public class ExcludedWordViewModel : BaseViewModel
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly UserSessionDetails _sessionDetails;
        private readonly Dictionary<string, DDUserWord> _otherWords = new Dictionary<string, DDUserWord>();
        private readonly DDUserWord _word;
        private string _wordText;
        private string _errorMessage;

        public event EventHandler CloseWindow;

        /// <summary>
        /// Raised after the word has been written into the settings.
        /// </summary>
        public event EventHandler WordSaved;

        public string WordText
        {
            get => _wordText;
            set
            {
                _wordText = value;
                NotifyPropertyChanged(nameof(WordText));
            }
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                _errorMessage = value;
                NotifyPropertyChanged(nameof(ErrorMessage));
            }
        }

        /// <summary>
        /// An empty text, or the text of another dictionary word, is refused.
        /// </summary>
        public ICommand SaveCommand => new Command(() =>
        {
            if (string.IsNullOrWhiteSpace(WordText))
            {
                ErrorMessage = Localization.Get("Dictionary.Edit.Error.NoWord").Replace("[category]", Category.ExcludedWord.ToSingularForm());
                return;
            }

            ErrorMessage = DictionaryUtil.IsWordTextADuplicate(WordText.Trim(), _word?.WrittenForm, _otherWords);
            if (ErrorMessage != null)
            {
                return;
            }

            Save();
            CloseWindow?.Invoke(this, EventArgs.Empty);
        });

        public ICommand CancelCommand => new Command(() => CloseWindow?.Invoke(this, EventArgs.Empty));

        /// <param name="words">The dictionary's words, whose texts the excluded word may not repeat.</param>
        /// <param name="word">The excluded word to edit; null to add one.</param>
        public ExcludedWordViewModel(UserSessionDetails sessionDetails, List<DDUserWord> words, DDUserWord word = null)
        {
            _sessionDetails = sessionDetails;
            _word = word;
            (words ?? new List<DDUserWord>()).ForEach(w => _otherWords[w.WrittenForm.ToLowerInvariant()] = w);
            _wordText = word?.WrittenForm;
        }

        private void Save()
        {
            var bundle = CommonResourceProvider.Instance.GetBundle();
            var settings = bundle.UserSettings;
            var spelling = WordText.Trim();

            if (_word != null)
            {
                settings.removeWord(_word.WrittenForm);
            }

            var newWord = new DDUserWord(AmccFactories.RecognizerFactory.constructWord(Category.ExcludedWord.ToWordClass() + spelling, null, spelling, null, 0));
            newWord.setWordClass(Category.ExcludedWord.ToWordClass());
            newWord.setActiveForDictation(false);
            settings.configureWord(newWord.getWrapped());
            _log.Info("excluded word saved");

            bundle.UserManager.AsyncSaveSettings(settings, _sessionDetails);
            WordSaved?.Invoke(this, EventArgs.Empty);
        }
    }
}
