using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using ApplicationControl.Core;
using DesktopDictation.DictationTarget;
using SelsaLia.Core.Dictionary;
using SelsaLia.Core.DictationTarget;
using SelsaLia.Core.RecognizerMonitoring;
using SelsaLia.Core.UI.Pages;
using SelsaLia.Core.UI.Pages.Dictionary;
using log4net;
using ResourceManagement;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.ViewModel.Dictionary
{
    /// <summary>
    /// The user's dictionary by category (names, locations, diagnoses, medications, procedures,
    /// other words and excluded words), narrowed by the search text. Adding or editing opens the
    /// word editor (the excluded-word editor for excluded words) over this window; what it saves
    /// goes into the user's settings.
    /// </summary>
    public class MainDictionaryViewModel : BaseViewModel, IDisposable
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The categories in the order they are listed.
        /// </summary>
        private static readonly Category[] ListedCategories =
        {
            Category.Names, Category.Locations, Category.Diagnoses, Category.Medications, Category.Procedures, Category.Other, Category.ExcludedWord
        };

        private readonly IPageFactory _pageFactory;
        private readonly UserSettingsMonitor _settingsMonitor;
        private readonly UserSessionDetails _sessionDetails;
        private readonly RecordingDevicesMonitor _devicesMonitor;
        private readonly IApplicationTextFieldMonitor _textFieldMonitor;
        private readonly RecordingControl _recordingControl;
        private readonly DictationResultManager _dictationResultManager;
        private List<DDUserWord> _words = new List<DDUserWord>();
        private DictionaryCategory _currentCategory;
        private string _searchText;
        private bool _isMaximized;

        /// <summary>
        /// One category of the list and its words that match the search.
        /// </summary>
        public class DictionaryCategory
        {
            /// <summary>
            /// Falls back to the enum name when no localized text is found.
            /// </summary>
            public DictionaryCategory(Category category)
            {
                Category = category;
                // No text is stored for the excluded words; the category name stands in for it.
                Name = Localization.Get(NameKey(category)) ?? category.ToString();
            }

            /// <summary>
            /// Every category not listed here, Other included, uses the "Other.Alt" key.
            /// </summary>
            private static string NameKey(Category category)
            {
                switch (category)
                {
                    case Category.Names:
                        return "Dictionary.Category.Names";
                    case Category.Locations:
                        return "Dictionary.Category.Locations";
                    case Category.Diagnoses:
                        return "Dictionary.Category.Diagnoses";
                    case Category.Medications:
                        return "Dictionary.Category.Medications";
                    case Category.Procedures:
                        return "Dictionary.Category.Procedures";
                    case Category.ExcludedWord:
                        return "Dictionary.Category.ExcludedWords";
                    default:
                        return "Dictionary.Category.Other.Alt";
                }
            }

            public Category Category { get; }

            public string Name { get; }

            /// <summary>
            /// The same collection is cleared and refilled on each search, so views bound to it
            /// stay attached.
            /// </summary>
            public ObservableCollection<DDUserWord> Entries { get; } = new ObservableCollection<DDUserWord>();

            public override string ToString()
            {
                return Name;
            }
        }

        public event EventHandler CloseWindow;
        public event EventHandler MinimizeWindow;
        public event EventHandler ResizeWindow;

        public string WindowIdentifier { get; set; }

        public bool IsMaximized
        {
            get => _isMaximized;
            set
            {
                _isMaximized = value;
                NotifyPropertyChanged(nameof(IsMaximized));
            }
        }

        /// <summary>
        /// Always holds every listed category, even when empty; only their entries are filtered.
        /// </summary>
        public ObservableCollection<DictionaryCategory> CategoriesFiltered { get; } = new ObservableCollection<DictionaryCategory>();

        public DictionaryCategory CurrentCategory
        {
            get => _currentCategory;
            set
            {
                _currentCategory = value;
                NotifyPropertyChanged(nameof(CurrentCategory));
            }
        }

        /// <summary>
        /// Words whose written or spoken form contains the search text, ignoring case.
        /// </summary>
        public string SearchText
        {
            get => _searchText;
            set
            {
                _searchText = value;
                NotifyPropertyChanged(nameof(SearchText));
                // Each change rebuilds the entries of all categories.
                ApplySearch();
            }
        }

        /// <summary>
        /// Adds an entry to the current category.
        /// </summary>
        public ICommand AddEntryCommand => new Command(() =>
        {
            // Without a current category the ordinary word editor opens and the new word defaults
            // to Other.
            if (CurrentCategory?.Category == Category.ExcludedWord)
                ShowExcludedWord(null);
            else
                ShowWord(null);
        });

        /// <summary>
        /// The cast relies on the can-execute check that the item is a DDUserWord.
        /// </summary>
        public ICommand EditEntryCommand => new Command<object>(item =>
        {
            var word = (DDUserWord)item;
            if (word.GetCategory() == Category.ExcludedWord)
                ShowExcludedWord(word);
            else
                ShowWord(word);
        }, item => item is DDUserWord);

        public ICommand ClosePage => new Command(() => CloseWindow?.Invoke(this, EventArgs.Empty));

        public ICommand MinimizePage => new Command(() => MinimizeWindow?.Invoke(this, EventArgs.Empty));

        public ICommand MaximizePage => new Command(() => ResizeWindow?.Invoke(this, EventArgs.Empty));

        public MainDictionaryViewModel(IPageFactory pageFactory, UserSettingsMonitor settingsMonitor, UserSessionDetails sessionDetails,
            RecordingDevicesMonitor devicesMonitor, IApplicationTextFieldMonitor textFieldMonitor, RecordingControl recordingControl,
            DictationResultManager dictationResultManager)
        {
            _pageFactory = pageFactory;
            _settingsMonitor = settingsMonitor;
            _sessionDetails = sessionDetails;
            _devicesMonitor = devicesMonitor;
            _textFieldMonitor = textFieldMonitor;
            _recordingControl = recordingControl;
            _dictationResultManager = dictationResultManager;

            // The order of ListedCategories fixes the order of the list.
            foreach (var category in ListedCategories)
            {
                CategoriesFiltered.Add(new DictionaryCategory(category));
            }

            // Subscribed before the first load, so a change made while loading still triggers a
            // reload.
            _settingsMonitor.ChangeDetected += SettingsMonitor_ChangeDetected;
            LoadWords();
        }

        public void SwitchToCategory(Category category)
        {
            // An unlisted category keeps the current selection instead of clearing it.
            CurrentCategory = CategoriesFiltered.FirstOrDefault(c => c.Category == category) ?? CurrentCategory;
        }

        /// <summary>
        /// Reads the words again from the current settings; hidden words are not listed.
        /// </summary>
        public void LoadWords()
        {
            // Hidden words stay in _words; ApplySearch leaves them out.
            _words = _settingsMonitor.GetWords();
            ApplySearch();
        }

        public void Dispose()
        {
            // Only detaches from the monitor; editor windows opened from here stay open.
            _settingsMonitor.ChangeDetected -= SettingsMonitor_ChangeDetected;
        }

        private void SettingsMonitor_ChangeDetected(object sender, EventArgs e)
        {
            // The change can be reported off the UI thread; the reload is moved there because it
            // rebuilds bound collections.
            UiThreadUtil.BeginInvokeIfRequired(LoadWords);
        }

        private void ApplySearch()
        {
            // Null or whitespace-only search text trims to null or empty, which matches every
            // word.
            var search = SearchText?.Trim();
            foreach (var category in CategoriesFiltered)
            {
                category.Entries.Clear();
                // Sorted by written form using the current culture, ignoring case: "apple" comes
                // before "Banana".
                _words.Where(w => !w.IsHidden && w.GetCategory() == category.Category && Matches(w, search))
                    .OrderBy(w => w.WrittenForm, StringComparer.CurrentCultureIgnoreCase)
                    .ToList()
                    .ForEach(category.Entries.Add);
            }
        }

        private static bool Matches(DDUserWord word, string search)
        {
            // A null written or spoken form counts as empty and so never matches a non-empty
            // search.
            return string.IsNullOrEmpty(search)
                   || (word.WrittenForm ?? string.Empty).IndexOf(search, StringComparison.CurrentCultureIgnoreCase) >= 0
                   || (word.SpokenForm ?? string.Empty).IndexOf(search, StringComparison.CurrentCultureIgnoreCase) >= 0;
        }

        /// <summary>
        /// Opens the word editor for a new word of the current category, or for word. Saving
        /// replaces the edited word in the settings.
        /// </summary>
        private void ShowWord(DDUserWord word)
        {
            var wordView = _pageFactory.Create<WordView>();
            // Takes a fresh word list from the monitor, hidden words included, not the filtered
            // _words.
            var vm = new WordViewModel(word, _settingsMonitor.GetWords(), _settingsMonitor, _devicesMonitor, _sessionDetails,
                _textFieldMonitor, _recordingControl, _dictationResultManager);
            if (word == null)
            {
                // A new word takes the current category, or Other when none is selected.
                vm.Category = CurrentCategory?.Category ?? Category.Other;
            }

            // A null value means the editor was left without saving; the window closes either way.
            vm.WordSaved += (sender, args) =>
            {
                if (args.Value != null)
                {
                    // The original word is passed so its entry is removed before the new one is
                    // configured.
                    SaveWord(vm, word);
                }

                wordView.Close();
            };

            wordView.BindingContext = vm;
            wordView.Show(WindowIdentifier);
        }

        private void ShowExcludedWord(DDUserWord word)
        {
            var excludedWordView = _pageFactory.Create<ExcludedWordView>();
            var vm = new ExcludedWordViewModel(_sessionDetails, _settingsMonitor.GetWords(), word);
            // The excluded-word editor writes the settings itself; this only reloads the list.
            vm.WordSaved += (sender, args) => LoadWords();
            excludedWordView.BindingContext = vm;
            excludedWordView.Show(WindowIdentifier);
        }

        /// <summary>
        /// Builds the word the way the add-word command does: the word class of its category
        /// starts its internal form, a spoken form is kept only when given, a recorded
        /// pronunciation is attached, and it gets the custom word cost.
        /// </summary>
        private void SaveWord(WordViewModel vm, DDUserWord originalWord)
        {
            var bundle = CommonResourceProvider.Instance.GetBundle();
            var settings = bundle.UserSettings;

            var spelling = vm.WordText.Trim();
            // A blank spoken form is stored as null, not as an empty string.
            var displayAs = string.IsNullOrWhiteSpace(vm.SpokenForm) ? null : vm.SpokenForm.Trim();
            // With no category, null concatenates as empty, so the internal form is just the
            // spelling: "Smith" stays "Smith".
            var newWord = new DDUserWord(AmccFactories.RecognizerFactory.constructWord(vm.Category?.ToWordClass() + spelling, displayAs, spelling, null, 0));
            if (!string.IsNullOrWhiteSpace(vm._voiceRecordedPron))
            {
                newWord.setPronunciations(new[] { vm._voiceRecordedPron });
            }
            newWord.setActiveForDictation(true);
            newWord.setWordClass(vm.Category?.ToWordClass());
            // Every word saved here gets the same fixed cost.
            newWord.setWordCost(-2.3f);
            newWord.IsHidden = vm.IsHidden;

            // Removal happens after the new word is built and before it is configured, so an edit
            // replaces the entry with the old written form.
            if (originalWord != null)
            {
                settings.removeWord(originalWord.WrittenForm);
            }
            settings.configureWord(newWord.getWrapped());
            _log.Info("dictionary word saved");

            bundle.UserManager.AsyncSaveSettings(settings, _sessionDetails);
            // Reloads at once instead of waiting for the settings monitor to report the change.
            LoadWords();
        }
    }
}
