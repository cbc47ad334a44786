/*
 * Backs a correction page for one piece of dictated text. The constructor flattens the original
 * text, gathers up to five alternative phrasings and, when the dictionary feature is on, every
 * change to CorrectedText starts a background lookup of words that could be added to the user
 * dictionary. Case and hyphen commands rewrite CorrectedText, style commands toggle Bold, Italic
 * and Underline, and choosing an alternative replaces the text and saves at once. Save copies the
 * edited state into the shared CorrectionData, Cancel marks it as not to be inserted, and both
 * raise CorrectionComplete and then ClosePageTriggered. Suggestion lookups run on a dedicated
 * scheduler thread and publish their results on the UI thread.
 */
using DesktopDictation.Config;
using DesktopDictation.DictationTarget;
using SelsaLia.Core.Correction;
using SelsaLia.Core.UI.Validations;
using WelreVan.Common;
using ResourceManagement;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using ApplicationControl.Core;
using SelsaLia.Core.Dictionary;
using Xamarin.Forms;
using FluentValidation;

namespace SelsaLia.Core.UI.ViewModel
{
    public class CorrectionPageViewModel : BaseViewModel
    {
        private string _alternativesText;
        public string AlternativesText
        {
            get { return _alternativesText; }
            set
            {
                _alternativesText = value;
                NotifyPropertyChanged("AlternativesText");
            }
        }

        private bool _richStylingSupported;
        public bool RichStylingSupported
        {
            get { return _richStylingSupported; }
            set
            {
                _richStylingSupported = value;
                NotifyPropertyChanged("RichStylingSupported");
            }
        }

        /// <summary>
        /// Read from settings on every access, defaulting to true; the CorrectedText setter checks
        /// it, so while it is off no new suggestion lookups start.
        /// </summary>
        public bool DictionaryEnabled => AppSettings.Get(SettingKeys.FeatureDictionary, true);

        readonly IApplicationTextFieldMonitor _textFieldMonitor;
        readonly IGraphicalUserInterface _gui;
        readonly List<DDUserWord> _dictionaryWords;
        /// <summary>
        /// Holds only the most recent lookup started by the CorrectedText setter; each edit
        /// replaces it with a new task.
        /// </summary>
        public Task _lastSuggestionLookupTask;
        /// <summary>
        /// Original text with line breaks flattened; it is both the starting CorrectedText and the
        /// text that alternatives are compared against to drop repeats of it.
        /// </summary>
        readonly string _preCorrectionText;
        static readonly log4net.ILog _log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public CorrectionData CorrectionData { get; }
        public ICorrectionAlternativesProvider CurrentCorrectionAlternativesProvider { get; }
        public event EventHandler<EventArgs<CorrectionData>> CorrectionComplete;

        /// <summary>
        /// Throws ArgumentNullException for a null CorrectionData, an empty OriginalText or a null
        /// monitor; the other arguments are not checked, and a null alternatives provider just
        /// skips that source in GetAlternatives.
        /// </summary>
        public CorrectionPageViewModel(CorrectionData correctionData, IApplicationTextFieldMonitor textFieldMonitor, List<DDUserWord> dictionaryWords, IGraphicalUserInterface gui, ICorrectionAlternativesProvider alternativesProvider)
        {
            if (correctionData == null)
            {
                throw new ArgumentNullException("correctionData");
            }

            if (string.IsNullOrEmpty(correctionData.OriginalText))
            {
                throw new ArgumentNullException("correctionData", "originalText is empty");
            }

            if (textFieldMonitor == null)
            {
                throw new ArgumentNullException("textFieldMonitor");
            }

            _dictionaryWords = dictionaryWords;
            _textFieldMonitor = textFieldMonitor;
            _textFieldMonitor.ActiveAppLoaded += ApplicationMonitor_ActiveAppLoaded;
            _gui = gui;
            CurrentCorrectionAlternativesProvider = alternativesProvider;
            CorrectionData = correctionData;
            // Each CR and LF becomes a space before trimming, so "Hello\r\nworld " becomes "Hello
            // world" with two spaces; this must run before UpdateAlternatives, whose filter
            // compares against it.
            _preCorrectionText = CorrectionData.OriginalText.Replace("\r", " ").Replace("\n", " ").Trim();
            // Going through the setter raises the button-state notifications and, with the
            // dictionary feature on, starts the first suggestion lookup.
            CorrectedText = _preCorrectionText;
            UpdateAlternatives(CorrectionData);
            WindowTitle = Localization.Get("Correction.WindowTitle");
            // Relies on UpdateAlternatives having filled Alternatives just above; with no
            // alternatives the header is blank.
            AlternativesText = Alternatives.Count > 0 ? Localization.Get("Correction.AlternativesHeader") : string.Empty;
            // Without a target app RichStylingSupported stays false, which keeps the bold, italic
            // and underline commands unavailable.
            if (correctionData?.TargetApp != null)
            {
                RichStylingSupported = correctionData.TargetApp.CanBoldItalicUnderline;
            }
        }

        /// <summary>
        /// When the field that loaded is the correction box, turns off automatic capitalisation and
        /// hands the field the text that surrounded the original words as its virtual left and
        /// right context.
        /// </summary>
        private void ApplicationMonitor_ActiveAppLoaded(IApplicationTextFieldMonitor appTextFieldMonitor, IAppWindow focusAppWin, IAppWindow dictationAppWin, ApplicationInterfaceLib.Core.IApplicationTextField activeApp)
        {
            try
            {
                if (activeApp.IsCorrectionBox)
                {
                    activeApp.IsAutoCapitalizationEnabled = false;
                    activeApp.VirtualLeftContext = CorrectionData.LeftContext;
                    activeApp.VirtualRightContext = CorrectionData.RightContext;
                }
            }
            catch 
            {

            }
        }

        private string _windowTitle;
        public string WindowTitle
        {
            get { return _windowTitle; }
            set
            {
                _windowTitle = value;
                NotifyPropertyChanged("WindowTitle");
            }
        }

        private string _correctedText;
        public string CorrectedText
        {
            get { return _correctedText; }
            // Besides its own notification, raises the four Enabled notifications because those
            // getters derive their values from this text.
            set
            {
                _correctedText = value;
                NotifyPropertyChanged("CorrectedText");
                NotifyPropertyChanged("UppercaseEnabled");
                NotifyPropertyChanged("LowercaseEnabled");
                NotifyPropertyChanged("CapitalizeEnabled");
                NotifyPropertyChanged("HyphenateEnabled");
                if (DictionaryEnabled)
                {
                    // Each assignment queues a new lookup for the current text on the suggestion
                    // thread.
                    _lastSuggestionLookupTask = execAsyncUpdatePostCorrectionActions(CorrectedText);
                }
            }
        }

        private ObservableCollection<Item>  _alternatives = new ObservableCollection<Item>();
        public ObservableCollection<Item> Alternatives
        {
            get { return _alternatives; }
            set
            {
                _alternatives = value;
                NotifyPropertyChanged("Alternatives");
            }
        }

        private ObservableCollection<AddWordSuggestion>  _addWordSuggestions = new ObservableCollection<AddWordSuggestion>();
        public ObservableCollection<AddWordSuggestion> AddWordSuggestions
        {
            get =>  _addWordSuggestions;
            set
            {
                _addWordSuggestions = value;
                NotifyPropertyChanged("AddWordSuggestions");

                // After the delay, visibility is true only for a non-null, non-empty list, so a
                // lookup that finds no words hides the section.
                UiThreadUtil.Invoke(async () =>
                {
                    // A small hack to fix addWord suggestions not updating visually.
                    await Task.Delay(100);
                    IsAddWordSuggestionsVisible = _addWordSuggestions != null && _addWordSuggestions.Count > 0;
                });
            }
        }

        bool _isAddwordSuggestionsVisible;
        public bool IsAddWordSuggestionsVisible
        {

            get { return _isAddwordSuggestionsVisible; }
            set
            {
                _isAddwordSuggestionsVisible = value;
                NotifyPropertyChanged("IsAddWordSuggestionsVisible");
            }
        }

        private bool _bold;
        public bool Bold
        {
            get { return _bold; }
            set
            {
                _bold = value;
                NotifyPropertyChanged("Bold");
            }
        }

        private bool _italic;
        public bool Italic
        {
            get { return _italic; }
            set
            {
                _italic = value;
                NotifyPropertyChanged("Italic");
            }
        }

        private bool _underline;
        public bool Underline
        {
            get { return _underline; }
            set
            {
                _underline = value;
                NotifyPropertyChanged("Underline");
            }
        }

        private bool _uppercaseEnabled;
        public bool UppercaseEnabled
        {
            // Recomputed from CorrectedText on every read, so a value given to the setter lasts
            // only until the next read; "ABC" gives false because uppercasing changes nothing.
            get
            {
                _uppercaseEnabled = this.CorrectedText != CorrectedText?.ToUpper();
                return _uppercaseEnabled;
            }
            set
            {
                _uppercaseEnabled = value;
                NotifyPropertyChanged("UppercaseEnabled");
            }
        }

        private bool _lowercaseEnabled;
        public bool LowercaseEnabled
        {
            // Same pattern as UppercaseEnabled: "abc" gives false, "aBc" gives true.
            get
            {
                _lowercaseEnabled = this.CorrectedText != CorrectedText?.ToLower();
                return _lowercaseEnabled;
            }
            set
            {
                _lowercaseEnabled = value;
                NotifyPropertyChanged("LowercaseEnabled");
            }
        }

        private bool _capitalizeEnabled;
        public bool CapitalizeEnabled
        {
            // True when title-casing would change the text: "Hello World" gives false, "hello
            // world" gives true.
            get
            {
                _capitalizeEnabled = this.CorrectedText != Capitalize(CorrectedText);
                return _capitalizeEnabled;
            }
            set
            {
                _capitalizeEnabled = value;
                NotifyPropertyChanged("CapitalizeEnabled");
            }
        }

        private bool _hyphenateEnabled;
        public bool HyphenateEnabled
        {
            // True only when some space sits directly between two letters, as in "ice cream" but
            // not "ice - cream".
            get
            {
                _hyphenateEnabled = this.CorrectedText != Hyphenate(CorrectedText);
                return _hyphenateEnabled;
            }
            set
            {
                _hyphenateEnabled = value;
                NotifyPropertyChanged("HyphenateEnabled");
            }
        }

        /// <summary>
        /// A new Command is built on every read; it only raises ClosePageTriggered, without
        /// touching CorrectionData or raising CorrectionComplete.
        /// </summary>
        public ICommand ClosePage => new Command(() =>
        {
            ClosePageWindow();
        });

        public event EventHandler ClosePageTriggered;
        private void ClosePageWindow()
        {
            ClosePageTriggered?.Invoke(this, EventArgs.Empty);
        }

        ICommand _selectChoiceCommand;
        /// <summary>
        /// Picking an alternative replaces CorrectedText and commits through Save at once, with no
        /// further confirmation.
        /// </summary>
        public virtual ICommand SelectChoiceCommand => _selectChoiceCommand ?? (
            _selectChoiceCommand = new Command<Item>((Item vm) =>
            {
                CorrectedText = vm.Text;
                Save();
            }));

        ICommand _saveCommand;
        public virtual ICommand SaveCommand => _saveCommand ?? (_saveCommand = new Command<object>((_) => Save()));

        private ICommand _cancelCommand;
        public ICommand CancelCommand => _cancelCommand ?? (_cancelCommand = new Command<object>(_ => Cancel()));

        private ICommand _uppercaseCommand;
        /// <summary>
        /// The can-execute test mirrors UppercaseEnabled; the lowercase, capitalize and hyphenate
        /// commands below follow the same pattern.
        /// </summary>
        public ICommand UppercaseCommand => _uppercaseCommand ?? (_uppercaseCommand = new Command(_ => CorrectedText = CorrectedText.ToUpper(), _ => CorrectedText != CorrectedText?.ToUpper()));

        private ICommand _lowercaseCommand;
        public ICommand LowercaseCommand => _lowercaseCommand ?? (_lowercaseCommand = new Command(_ => CorrectedText = CorrectedText.ToLower(), _ => CorrectedText != CorrectedText?.ToLower()));

        private ICommand _capitalizeCommand;
        public ICommand CapitalizeCommand => _capitalizeCommand ?? (_capitalizeCommand = new Command(_ => CorrectedText = Capitalize(CorrectedText), _ => CorrectedText != Capitalize(CorrectedText)));

        private ICommand _hyphenateCommand;
        public ICommand HyphenateCommand => _hyphenateCommand ?? (_hyphenateCommand = new Command(_ => CorrectedText = Hyphenate(CorrectedText), _ => CorrectedText != Hyphenate(CorrectedText)));

        private ICommand _boldCommand;
        /// <summary>
        /// Style commands are available only when the target app reported bold, italic and
        /// underline support; they just flip the flags, which Save later copies into
        /// CorrectionData.
        /// </summary>
        public ICommand BoldCommand => _boldCommand ?? (_boldCommand = new Command(_ => Bold = !Bold, _ => RichStylingSupported));

        private ICommand _italicCommand;
        public ICommand ItalicCommand => _italicCommand ?? (_italicCommand = new Command(_ => Italic = !Italic, _ => RichStylingSupported));

        private ICommand _underlineCommand;
        public ICommand UnderlineCommand => _underlineCommand ?? (_underlineCommand = new Command(_ => Underline = !Underline, _ => RichStylingSupported));

        /// <summary>
        /// Lowercases first because ToTitleCase leaves words that are entirely uppercase unchanged:
        /// "HELLO world" becomes "hello world" and then "Hello World". Null, empty or
        /// whitespace-only text is returned as given.
        /// </summary>
        private string Capitalize(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return text;
            }

            return CultureInfo.CurrentCulture.TextInfo.ToTitleCase(text.ToLower());
        }

        /// <summary>
        /// Replaces a space with a hyphen only when both neighbours are letters, reading the
        /// unmodified input so earlier replacements never affect later checks: "new york city"
        /// becomes "new-york-city", while "a  b" with two spaces and "room 5" stay as they are.
        /// </summary>
        private string Hyphenate(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return text;
            }

            var correctedText = new StringBuilder(text);
            // Starting at 1 and stopping before the last index keeps both neighbour lookups in
            // range; the first and last characters are never replaced.
            for (var i = 1; i < text.Length - 1; i++)
            {
                if (char.IsLetter(text[i - 1]) && text[i] == ' ' && char.IsLetter(text[i + 1]))
                {
                    correctedText[i] = '-';
                }
            }

            return correctedText.ToString();
        }

        /// <summary>
        /// When Validate reports the page invalid, HasErrors is set and the method returns without
        /// raising any event, so nothing is handed on and no close is requested.
        /// </summary>
        private void Save()
        {
            HasErrors = false;
            if (!Validate(true).IsValid)
            {
                HasErrors = true;
                return;
            }

            _log.Info("Correction page saved");

            CorrectionData.InsertIntoTargetApp = true;
            CorrectionData.CorrectedText = CorrectedText;
            // Only checked suggestions are passed on; as a deferred query, their IsChecked values
            // are read when the consumer enumerates it.
            CorrectionData.AddToDictionary = AddWordSuggestions.Where(w => w.IsChecked).Select(w=>w.Text);
            CorrectionData.Bold = Bold;
            CorrectionData.Italic = Italic;
            CorrectionData.Underline = Underline;

            // CorrectionComplete fires before the close request, so handlers receive the filled
            // CorrectionData first.
            CorrectionComplete?.Invoke(this, new EventArgs<CorrectionData>(CorrectionData));

            ClosePageTriggered?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Skips validation and leaves the style flags untouched; it marks the result as not to
        /// insert, with empty text and no dictionary words, yet still raises CorrectionComplete
        /// before the close request.
        /// </summary>
        private void Cancel()
        {
            _log.Info("Correction page cancelled");

            CorrectionData.InsertIntoTargetApp = false;
            CorrectionData.CorrectedText = string.Empty;
            CorrectionData.AddToDictionary = null;
            CorrectionComplete?.Invoke(this, new EventArgs<CorrectionData>(CorrectionData));

            ClosePageTriggered?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Takes a zero-based index while each Item's Num is one-based, so the entry shown as "2"
        /// is index 1; an index at or past the count is ignored.
        /// </summary>
        public void SelectAlternative(int selection)
        {
            if (selection >= Alternatives.Count)
            {
                return;
            }

            var selectedItem = Alternatives[selection]; // zero-based
            _log.Info($"selected alternative {selection} via voice");

            SelectedAlternative = selectedItem;
        }

        /// <summary>
        /// Reading always gives null; setting a non-null item replaces CorrectedText with its text
        /// and saves, the same as SelectChoiceCommand.
        /// </summary>
        public Item SelectedAlternative
        {
            get
            {
                return null;
            }
            set
            {
                if (value == null)
                {
                    return;
                }

                CorrectedText = value.Text;
                
                Save();
            }
        }

        /// <summary>
        /// Uses the same zero-based indexing as SelectAlternative; each call flips the box, so two
        /// calls with the same index restore its state.
        /// </summary>
        public void CheckAddWord(int zeroIndex)
        {
            if (zeroIndex >= AddWordSuggestions.Count)
            {
                return;
            }

            var checkBox = AddWordSuggestions[zeroIndex];
            checkBox.IsChecked = !checkBox.IsChecked;
            _log.Info($"Toggling addWord box {zeroIndex} via voice. new state is {checkBox.IsChecked}");
        }

        /// <summary>
        /// Dedicated scheduler for suggestion lookups, so the recognizer work runs off the UI
        /// thread.
        /// </summary>
        readonly ThreadTaskScheduler _suggestionLookupScheduler = new ThreadTaskScheduler("CorrectionViewModel|SuggestionLookupThread", true);

        /// <summary>
        /// Runs the lookup and the merge of checked states on the suggestion thread, then on the UI
        /// thread keeps the first five results, numbers them "1" to "5" and replaces
        /// AddWordSuggestions; with seven suggestions the last two are dropped. The returned task
        /// is the continuation, so awaiting it covers the publishing step too.
        /// </summary>
        Task execAsyncUpdatePostCorrectionActions(string text)
        {
            var _ = _suggestionLookupScheduler
                .RunTask(() =>
                {
                    var newSuggestions = updatePostCorrectionActions(text);
                    MergeCheckedStatusForNewSuggestions(newSuggestions);
                    return newSuggestions;
                })
                .ContinueWith((prevTask) =>
                {
                    var suggestions = prevTask.Result;

                    var obsvColl = new ObservableCollection<AddWordSuggestion>();

                    // limit to top 5
                    for (var i = 0; i < suggestions.Count && i < 5; i++)
                    {
                        suggestions[i].Num = (i + 1).ToString();
                        obsvColl.Add(suggestions[i]);
                    }

                    AddWordSuggestions = obsvColl;
                }, UiThreadUtil.MainTaskScheduler);
    
            return _;
        }

        /// <summary>
        /// Asks SuggestNewWords for candidate words in the corrected text, given the shared
        /// recognizer and the user's dictionary words, and wraps each as an unchecked
        /// AddWordSuggestion.
        /// </summary>
        public List<AddWordSuggestion> updatePostCorrectionActions(string correctedText)
        {
            var asyncRecognizer = CommonResourceProvider.Instance.GetBundle().AsyncRecognizer;
            return SuggestNewWords.Suggest(correctedText, asyncRecognizer, _dictionaryWords).Select(w =>new AddWordSuggestion { Text = w }).ToList();
        }

        /// <summary>
        /// Carries the checked state of the list currently shown over to a fresh lookup result,
        /// matching text case-insensitively and taking the first match, so a box ticked for "Kayak"
        /// stays ticked when the new list holds "kayak"; words with no match stay unchecked.
        /// </summary>
        private void MergeCheckedStatusForNewSuggestions(List<AddWordSuggestion> newSuggestions)
        {
            newSuggestions.ForEach(w =>
            {
                var match = AddWordSuggestions.FirstOrDefault(m => m.Text.Equals(w.Text, StringComparison.InvariantCultureIgnoreCase));
                if (match == null)
                {
                    return;
                }

                // copy status
                w.IsChecked = match.IsChecked;
            });
        }

        /// <summary>
        /// Drops empty entries and any that equal the pre-correction text ignoring case, then
        /// removes exact duplicates, which Distinct compares case-sensitively, and numbers the rest
        /// from 1: with original "their" and candidates "there", "Their" and "there", only "there"
        /// remains, numbered "1".
        /// </summary>
        private void UpdateAlternatives(CorrectionData data)
        {
            var alternatives = GetAlternatives(data.LeftContext, data.OriginalText, data.RightContext)
                                .Where(alt => !string.IsNullOrEmpty(alt) && !_preCorrectionText.Equals(alt, StringComparison.InvariantCultureIgnoreCase))
                                .Distinct().ToList();
            var alternativesCollection = new ObservableCollection<Item>();
            for (var i = 0; i < alternatives.Count; i++)
            {
                alternativesCollection.Add(new Item { Text = alternatives[i], Num = (i + 1).ToString() });
            }
            Alternatives = alternativesCollection;
        }

        /// <summary>
        /// Collects candidates from two sources in order: first the alternatives provider, if set
        /// and not turned off by the DisableAME setting, asked for five; then the recognizer's text
        /// alternatives. A failure in either source is logged, and that source adds nothing past
        /// the point of failure. The combined list is cut to its first five, so provider results
        /// take precedence: five from the provider and three from the recognizer leave only the
        /// provider's five.
        /// </summary>
        private List<string> GetAlternatives(string leftContext, string selectedText, string rightContext)
        {
            var alternatives = new List<string>();

			_log.Info($"DictationControl.getAlternatives({selectedText}):");
			
            if (CurrentCorrectionAlternativesProvider != null)
            {
                try
                {
                    if (!AppSettings.Get(SettingKeys.DisableAME, false))
                    {
                        var results = CurrentCorrectionAlternativesProvider.GetAlternatives(leftContext, selectedText, rightContext, 5);
                        if (results != null && results.Length > 0)
                        {
                            alternatives.AddRange(results.Where(alt => !string.IsNullOrEmpty(alt)));
                        }
                    }
                }
                catch (Exception exc)
                {
                    _log.Error(exc);
                }
            }

            try
            {
                var result = CommonResourceProvider.Instance.GetBundle().AsyncRecognizer.getTextAlternatives(leftContext, selectedText, rightContext);

                var sb = new StringBuilder("AsyncRecognizer.getTextAlternatives returned " + result.Length + " alternatives:");

                foreach (string s in result)
                {
                    alternatives.Add(s);
                    sb.Append(Environment.NewLine + "  " + s);
                }
                _log.Info(sb.ToString());
            }
            catch (Exception e)
            {
                _log.Error("Exception in getTextAlternatives", e);
            }

            // Trimming happens before UpdateAlternatives filters and deduplicates, so the page can
            // show fewer than five even when more candidates existed.
            if (alternatives.Count > 5)
            {
                alternatives.RemoveRange(5, alternatives.Count - 5);
            }

            return alternatives;
        }
    }

    /// <summary>
    /// Text and Num raise no change notification; the code here sets both before adding an item to
    /// a collection.
    /// </summary>
    public class Item : BaseViewModel
    {
        public string Text { get; set; }
        public string Num { get; set; }
    }

    /// <summary>
    /// Unlike Text and Num, IsChecked notifies on change; CheckAddWord flips it, and Save and
    /// MergeCheckedStatusForNewSuggestions read it.
    /// </summary>
    public class AddWordSuggestion : Item
    {
        private bool _isChecked;
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                NotifyPropertyChanged("IsChecked");
            }
        }
    }

    /// <summary>
    /// The only rule is that CorrectedText must not be empty, which in FluentValidation also fails
    /// null and whitespace-only strings; the localised message is fetched once, when the validator
    /// is built.
    /// </summary>
    public class CorrectionPageViewModelValidator : ViewModelValidator<CorrectionPageViewModel>
    {
        public CorrectionPageViewModelValidator()
        {
            RuleFor(vm => vm.CorrectedText).NotEmpty().WithMessage(Localization.Get("Correction.Error.NoText"));
        }
    }
}
