/*
 * Backs an add/edit dialog for one dictionary word: the written text, optional spoken form,
 * category, hidden/inherited flags and a pronunciation that can come from three sources. The
 * constructor seeds state from an existing word, or starts empty for a new one. It then generates
 * the starting pronunciation, retrying on a background worker if the first attempt throws. Last,
 * it builds four overlay view models whose save and cancel events feed back through UpdatePron and
 * ResetTabs. Changing WordText revalidates and, when the text differs from the last seen text,
 * queues an automatic pronunciation on a dedicated scheduler. SaveCommand validates and raises
 * WordSaved with this instance; CancelCommand raises it with a null value.
 */
using ApplicationControl.Core;
using DesktopDictation.DictationTarget;
using SelsaLia.Core;
using SelsaLia.Core.Dictionary;
using SelsaLia.Core.DictationTarget;
using SelsaLia.Core.Extensions;
using SelsaLia.Core.RecognizerMonitoring;
using SelsaLia.Core.UI.ViewModel.RecordPron;
using FluentValidation.Results;
using log4net;
using WelreVan.Common;
using WelreVan.Common.Core;
using ResourceManagement;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.ViewModel.Dictionary
{
    public class WordViewModel : BaseViewModel, IDisposable
    {
        private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Names the bound properties ValidateVm accepts; a name Enum.Parse cannot map throws there
        /// before any check runs.
        /// </summary>
        public enum PropsToValidate
        {
            WordText = 0
        }

        /// <summary>
        /// Appended to WindowTitle when an overlay opens and removed by RestoreTitle through plain
        /// string replacement, so the text must stay identical in both places.
        /// </summary>
        private const string SPELL_MODE_TITLE = " - Spelling";
        private const string PRON_MODE_TITLE = " - Pronunciation";

        /// <summary>
        /// Keyed by the lower-cased written form, so words differing only in case share one entry
        /// and a later one overwrites an earlier one; ValidateVm passes this map to the duplicate
        /// check.
        /// </summary>
        private readonly Dictionary<string, DDUserWord> _wordsInDictionaryLocalAndInherited = new Dictionary<string, DDUserWord>();
        /// <summary>
        /// Used only to retry the starting pronunciation when the constructor's synchronous attempt
        /// throws; every UpdatePron call cancels it, so a late retry does not overwrite a
        /// pronunciation the user has since chosen.
        /// </summary>
        private readonly BackgroundWorker _pronBackgroundWorker = new BackgroundWorker();
        private readonly UserSessionDetails _sessionDetails;
        private readonly RecordingDevicesMonitor _deviceMonitor;
        private readonly RecordingControl _recordingControl;
        private readonly IApplicationTextFieldMonitor _textFieldMonitor;
        private readonly DictationResultManager _dictationResultManager;
        private readonly DDUserWord initialWord;
        private readonly bool _importWord;
        /// <summary>
        /// Null for a new word; drives the first regeneration check, the phrase rule in ValidateVm
        /// and the duplicate check.
        /// </summary>
        private readonly string _originalWordText;
        /// <summary>
        /// ExecAsyncAutoPronGen queues its work here rather than on the default scheduler; Dispose
        /// completes it.
        /// </summary>
        private readonly ThreadTaskScheduler _pronGenerationScheduler = new ThreadTaskScheduler("WordViewModel|PronGenerationThread", true);
        /// <summary>
        /// Baseline for PronHasUpdate: the word's generated pronunciation, or for a new word the
        /// first automatic pronunciation produced.
        /// </summary>
        private string _initialPron;
        private readonly UserSettingsMonitor _userSettingsMonitor;
        /// <summary>
        /// Last word text seen by RegenerateWrittenFormPronIfNecessary; null until that first runs,
        /// or set earlier by InitialPronGeneration for an S or R pronunciation type.
        /// </summary>
        private string _priorWordText;
        private WordTabType _selectedTab = WordTabType.Spoken;

        /// <summary>
        /// Holds the most recent automatic generation task so callers can wait for its result.
        /// </summary>
        public System.Threading.Tasks.Task AsyncPronGenerationTask;

        /// <summary>
        /// The three pronunciation sources. Every UpdatePron call in this class replaces all three
        /// together and passes at most one non-null value.
        /// </summary>
        public string _writtenFormPron;
        public string _spokenFormPron;
        public string _voiceRecordedPron;

        private bool _isSheet;

        private string _windowTitle;

        public event EventHandler<EventArgs<bool>> UpdateFrame;

        public HelpTopicIds HelpTopicID => HelpTopicIds.DictionaryAddEditWord;

        public bool PronChanged { get; private set; }

        /// <summary>
        /// Plain string inequality, so it is false when both values are null and true as soon as
        /// any source differs from the baseline.
        /// </summary>
        public bool PronHasUpdate
        {
            get { return Pronunciation != _initialPron; }
        }

        public string WarningBannerMessage
        {
            get; private set;
        }

        public string WarningBannerIcon
        {
            get; private set;
        }

        /// <summary>
        /// Voice wins over spoken, which wins over written; for example, voice null, spoken "a",
        /// written "b" yields "a".
        /// </summary>
        public virtual string Pronunciation
        {
            get
            {
                return _voiceRecordedPron ?? _spokenFormPron ?? _writtenFormPron;
            }
        }

        /// <summary>
        /// True only while the pronunciation overlay is open on the voice tab and the recorder has
        /// not yet produced a pronunciation (null or empty).
        /// </summary>
        public virtual bool RecordingPron
        {
            get { return TabVoiceRecordingSelected && String.IsNullOrEmpty(PronCollectorVM.Pronunciation) && OverlayPronChange; }
        }

        public virtual bool IsInherited { get; set; }
        public bool DialogResult { get; private set; }
        public virtual bool IsImpersonation => _sessionDetails.IsImpersonation;

        public bool IsSheet
        {
            get { return this._isSheet; }
            set
            {
                this._isSheet = value;
                NotifyPropertyChanged("IsSheet");
            }
        }

        /// <summary>
        /// A new command is built on each read; the argument must be a WordTabType name or
        /// Enum.Parse throws. Selecting the voice tab also connects the recorder, and any other tab
        /// disconnects it.
        /// </summary>
        public ICommand TabSelectedCommand => new Command<string>(args => { 
                SelectedTab = (WordTabType)Enum.Parse(typeof(WordTabType), args); 
                TabVoiceRecordingSelected = SelectedTab == WordTabType.Voice;
            });

        public event EventHandler CloseWindow;

        public ICommand Close => new Command(() =>
        {
            if (CloseWindow != null)
                CloseWindow(this, EventArgs.Empty);
        });

        public ICommand OpenHelpUrl => new Command(() =>
        {
            HelpProvider.ShowHelp(HelpTopicID);
        });

        /// <summary>
        /// A null value leaves the tab unchanged but still raises the notification, so bindings
        /// read back the current tab.
        /// </summary>
        public WordTabType? SelectedTab
        {
            get
            {
                return _selectedTab;
            }

            set
            {
                if (value.HasValue)
                {
                    _selectedTab = value.Value;
                }
                NotifyPropertyChanged("SelectedTab");
            }
        }

        public virtual string WindowTitle
        {
            get { return _windowTitle; }
            set
            {
                _windowTitle = value;
                NotifyPropertyChanged("WindowTitle");
            }
        }

        private bool _advancedMode;

        /// <summary>
        /// The equality guard keeps the suffix from being appended twice; turning the mode off
        /// removes every occurrence of the localized suffix from the title.
        /// </summary>
        public bool AdvancedMode
        {
            get { return _advancedMode; }
            set
            {
                if (_advancedMode == value)
                {
                    return;
                }

                _advancedMode = value;

                if (AdvancedMode)
                {
                    WindowTitle = WindowTitle + Localization.Get("Common.AdvancedModeWindowTitle");
                }
                else
                {
                    WindowTitle = WindowTitle.Replace(Localization.Get("Common.AdvancedModeWindowTitle"), "");
                }

                NotifyPropertyChanged("AdvancedMode");
            }
        }

        string _wordText;
        /// <summary>
        /// Order matters: the new text is stored and validated first, then the pronunciation check
        /// on the UI thread compares it against _priorWordText. The setter also runs during
        /// construction.
        /// </summary>
        public string WordText
        {
            get { return _wordText; }
            set
            {
                _wordText = value;
                NotifyPropertyChanged("WordText");
                ForceValidation();
                WordTextVisible = !string.IsNullOrEmpty(_wordText);
                UiThreadUtil.Invoke(RegenerateWrittenFormPronIfNecessary);
            }
        }

        bool _wordTextVisible;
        public bool WordTextVisible
        {
            get { return _wordTextVisible; }
            set
            {
                _wordTextVisible = value;
                NotifyPropertyChanged("WordTextVisible");
            }
        }

        string _wordTextWatermark;
        public string WordTextWatermark
        {
            get { return _wordTextWatermark; }
            set
            {
                _wordTextWatermark = value;
                NotifyPropertyChanged("WordTextWatermark");
            }
        }


        private string _spokenForm;

        /// <summary>
        /// Cleared to null whenever the pronunciation comes from the written form or a recording,
        /// which makes ExecAsyncAutoPronGen fill the written slot.
        /// </summary>
        public virtual string SpokenForm
        {
            get { return _spokenForm; }
            set
            {
                _spokenForm = value;
                NotifyPropertyChanged("SpokenForm");
            }
        }

        /// <summary>
        /// When false, a category change only updates the watermark and notifies; when true it also
        /// revalidates, which can flip HasValidationErrors and enable or disable saving.
        /// </summary>
        public bool ShouldValidateCategoryChange;

        private Category _category;

        /// <summary>
        /// A null assignment is ignored without notification, and the getter never returns null
        /// because the backing field is a plain Category.
        /// </summary>
        public virtual Category? Category
        {
            get { return _category; }
            set
            {
                if (value == null) return;

                _category = value.Value;

                //auto-update watermark on the word textbox
                SetWatermarkOnWordText(_category);

                NotifyPropertyChanged("Category");

                if (ShouldValidateCategoryChange)
                {
                    ForceValidation();
                    Validate(true);
                }
            }
        }

        private bool _hasValidationErrors;

        public bool HasValidationErrors
        {
            get { return _hasValidationErrors; }
            set
            {
                _hasValidationErrors = value;
                NotifyPropertyChanged("HasValidationErrors");
            }
        }

        /// <summary>
        /// The result is stored in HasValidationErrors before ReevaluteCommands runs, because
        /// SaveCommand's can-execute predicate reads that flag.
        /// </summary>
        private void ForceValidation()
        {
            UiThreadUtil.Invoke(() =>
            {
                HasValidationErrors = false;
                NotifyPropertyChanged("HasValidationErrors");
                var vr = Validate(false);
                HasValidationErrors = !vr.IsValid;
                NotifyPropertyChanged("HasValidationErrors");
                ReevaluteCommands();
            });
        }

        private bool _overlayChange;

        /// <summary>
        /// Derived flag: both overlay setters recompute it as pronunciation overlay open or spell
        /// overlay open.
        /// </summary>
        public bool OverlayChange
        {
            get { return _overlayChange; }
            set
            {
                _overlayChange = value;
                NotifyPropertyChanged("OverlayChange");
            }
        }

        private bool _overlayPronChange;

        public virtual bool OverlayPronChange
        {
            get { return _overlayPronChange; }
            set
            {
                _overlayPronChange = value;
                OverlayChange = OverlayPronChange || OverlaySpellMode;
                NotifyPropertyChanged("OverlayPronChange");
            }
        }

        private bool _overlaySpellMode;

        /// <summary>
        /// Writes through to SpellingOverlayVM, so it must not be set before PrepareOverlays has
        /// created that view model.
        /// </summary>
        public virtual bool OverlaySpellMode
        {
            get { return _overlaySpellMode; }
            set
            {
                _overlaySpellMode = value;
                SpellingOverlayVM.VoiceCommandsEnabled = value;
                OverlayChange = OverlayPronChange || OverlaySpellMode;
                NotifyPropertyChanged("OverlaySpellMode");
            }
        }


        private bool _tabVoiceRecordingSelected;

        /// <summary>
        /// Calls PronCollectorVM on every set, even when the value does not change, so
        /// PrepareOverlays must have run first.
        /// </summary>
        public virtual bool TabVoiceRecordingSelected
        {
            get { return _tabVoiceRecordingSelected; }
            set
            {
                _tabVoiceRecordingSelected = value;
                NotifyPropertyChanged("TabVoiceRecordingSelected");

                if (value)
                    PronCollectorVM.Connect();
                else
                    PronCollectorVM.Disconnect();
            }
        }

        /// <summary>
        /// A new word whose pronunciation was never changed always opens on Spoken. Otherwise the
        /// first non-blank source wins in the order voice, spoken, written; for example, an edited
        /// word with only a written pronunciation opens on Written, and one with none opens on
        /// Spoken.
        /// </summary>
        public virtual WordTabType TabToShow
        {
            get
            {
                if (initialWord == null && !PronChanged)
                {
                    return WordTabType.Spoken;
                }

                if (!string.IsNullOrWhiteSpace(_voiceRecordedPron))
                {
                    return WordTabType.Voice;
                }

                if (!string.IsNullOrWhiteSpace(_spokenFormPron))
                {
                    return WordTabType.Spoken;
                }

                if (!string.IsNullOrWhiteSpace(_writtenFormPron))
                {
                    return WordTabType.Written;
                }

                return WordTabType.Spoken;
            }
        }

        private string _pronHeaderText;

        public virtual string PronHeaderText
        {
            get { return _pronHeaderText; }
            set
            {
                _pronHeaderText = value;
                NotifyPropertyChanged("PronHeaderText");
            }
        }


        private bool _isHidden;


        public bool IsHidden
        {
            get { return _isHidden; }
            set
            {
                _isHidden = value;
                NotifyPropertyChanged("IsHidden");
            }
        }

        /// <summary>
        /// This and the three overlay view models below are created in PrepareOverlays; their
        /// setters only notify.
        /// </summary>
        private RecordPronControlViewModel _pronCollectorVM;

        public RecordPronControlViewModel PronCollectorVM
        {
            get { return _pronCollectorVM; }
            set
            {
                _pronCollectorVM = value;
                NotifyPropertyChanged("PronCollectorVM");
            }
        }

        private SpellModeOverlayViewModel _spellingOverlayVM;

        public SpellModeOverlayViewModel SpellingOverlayVM
        {
            get { return _spellingOverlayVM; }
            set
            {
                _spellingOverlayVM = value;
                NotifyPropertyChanged("SpellingOverlayVM");
            }
        }

        private SpokenFormOverlayViewModel _spokenFormOverlayVM;

        public SpokenFormOverlayViewModel SpokenFormOverlayVM
        {
            get { return _spokenFormOverlayVM; }
            set
            {
                _spokenFormOverlayVM = value;
                NotifyPropertyChanged("SpokenFormOverlayVM");
            }
        }


        private WrittenFormOverlayViewModel _writtenFormOverlayVM;

        public WrittenFormOverlayViewModel WrittenFormOverlayVM
        {
            get { return _writtenFormOverlayVM; }
            set
            {
                _writtenFormOverlayVM = value;
                NotifyPropertyChanged("WrittenFormOverlayVM");
            }
        }

        internal bool ImportWord => _importWord;

        internal string OriginalWordText => _originalWordText;

        internal Dictionary<string, DDUserWord> WordsInLocalAndInherited => _wordsInDictionaryLocalAndInherited;

        private GenericCommand _shiftClickTitle;
        
        /// <summary>
        /// Built once and cached. The mapping argument is ignored; the mode toggles only when
        /// AdvancedModeIndicator reports an advanced-mode event.
        /// </summary>
        public GenericCommand ShiftClickTitle => _shiftClickTitle ??
                                                 (_shiftClickTitle = new GenericCommand(mapping =>
                                                 {
                                                     if (AdvancedModeIndicator.IsAdvancedModeEvent())
                                                     {
                                                         AdvancedMode = !AdvancedMode;
                                                     }
                                                 }));

        private Command _saveCommand;

        /// <summary>
        /// Cached after first use. A failed Validate(true) sets HasErrors and raises nothing. On
        /// success DialogResult is set before WordSaved fires, so handlers can read it. Inherited
        /// words can never be saved.
        /// </summary>
        public Command SaveCommand => _saveCommand ??
                                      (_saveCommand = new Command(_ =>
                                          {
                                              HasErrors = false;
                                              if (!Validate(true).IsValid)
                                              {
                                                  HasErrors = true;
                                                  return;
                                              }

                                              DialogResult = true;

                                              WordSaved?.Invoke(this, new EventArgs<WordViewModel>(this));
                                          },
                                          _ => !IsInherited && !HasValidationErrors));


        private Command _cancelCommand;

        /// <summary>
        /// Signals cancellation by raising WordSaved with a null value, so every WordSaved handler
        /// must allow for that.
        /// </summary>
        public Command CancelCommand => _cancelCommand ??
                                        (_cancelCommand = new Command(_ =>
                                                {
                                                    DialogResult = false;

                                                    WordSaved?.Invoke(this, new EventArgs<WordViewModel>(null));
                                                    
                                                }, 
                                                _ => true));

        /// <summary>
        /// Seeds all three pronunciation overlays from the current state. A recorded pronunciation
        /// is not copied into the spoken or written overlays, and a blank spoken form falls back to
        /// the word text. The starting tab comes from TabToShow. Each run appends the suffix again.
        /// </summary>
        public Command ChangePronCommand => new Command(_ =>
            {
                _log.Info("Change pronunciation clicked");

                PronCollectorVM.Reset();
                PronCollectorVM.WordToSpeak = WordText;

                SpokenFormOverlayVM.Reset();
                if (Pronunciation != _voiceRecordedPron)
                    SpokenFormOverlayVM.Pronunciation = Pronunciation;
                SpokenFormOverlayVM.SpokenForm = SpokenForm;
                if (string.IsNullOrWhiteSpace(SpokenForm))
                {
                    SpokenFormOverlayVM.SpokenForm = WordText;
                }

                WrittenFormOverlayVM.Reset();
                if (Pronunciation != _voiceRecordedPron)
                    WrittenFormOverlayVM.Pronunciation = Pronunciation;
                WrittenFormOverlayVM.WrittenForm = WordText;

                SelectedTab = TabToShow;
                TabVoiceRecordingSelected = SelectedTab == WordTabType.Voice;

                WindowTitle = WindowTitle + PRON_MODE_TITLE;
                OverlayPronChange = true;
            },
            _ => true);

        /// <summary>
        /// Does nothing while either overlay is open. It blocks the calling thread for 100 ms
        /// before refreshing the monitor's cached window title and active application, then asks
        /// the frame to update before enabling the overlay.
        /// </summary>
        public Command SpellModeCommand => new Command(_ =>
            {
                if (OverlaySpellMode || OverlayPronChange) return;

                _log.Info("turning on spellmode overlay");

                OverlaySpellMode = true;
                WindowTitle = WindowTitle + SPELL_MODE_TITLE;

                //let the HILs catch-up
                Thread.Sleep(100);

                //this will force a cache refresh of the window title
                _textFieldMonitor?.FocusAppWin?.ClearWindowTitleCache();
                _textFieldMonitor?.UpdateActiveApp();

                UpdateFrame?.Invoke(this, new EventArgs<bool>(true));

                SpellingOverlayVM.Enable();
            },
            _ => true);

        /// <summary>
        /// Parameterless construction throws outside design time.
        /// </summary>
        public WordViewModel()
        {
            PronChanged = false;

            if (!UiThreadUtil.IsDesignTime()) //specific for design-time
            {
                throw new NotSupportedException("Do not use this constructor. It is for design time only");
            }
        }

        /// <summary>
        /// Passes a null word, which puts the view model in add mode with the add-window title.
        /// </summary>
        public WordViewModel(List<DDUserWord> unavailableWordTexts, UserSettingsMonitor settingsMonitor,
            RecordingDevicesMonitor deviceMonitor, UserSessionDetails sessionDetails,
            IApplicationTextFieldMonitor textFieldMonitor, RecordingControl recordingControl,
            DictationResultManager dictationResultManager)
            : this(null, unavailableWordTexts, settingsMonitor, deviceMonitor, sessionDetails, textFieldMonitor, recordingControl,
                dictationResultManager)
        {
        }

        /// <summary>
        /// Dependencies are stored before any property is set, because WordText, Category and
        /// UpdatePron already run logic. _originalWordText is assigned before WordText, so the
        /// first regeneration check returns false and no automatic pronunciation replaces the
        /// stored one. PrepareOverlays comes last, after the current WordText is known.
        /// </summary>
        public WordViewModel(DDUserWord word, List<DDUserWord> unavailableWordTexts,
            UserSettingsMonitor settingsMonitor, RecordingDevicesMonitor deviceMonitor,
            UserSessionDetails sessionDetails, IApplicationTextFieldMonitor textFieldMonitor, RecordingControl recordingControl,
            DictationResultManager dictationResultManager, bool importWord = false)
        {
            // Required because UpdatePron calls CancelAsync, which throws
            // InvalidOperationException on a worker that does not support cancellation.
            _pronBackgroundWorker.WorkerSupportsCancellation = true;
            _userSettingsMonitor = settingsMonitor;
            _textFieldMonitor = textFieldMonitor;
            _sessionDetails = sessionDetails;
            _deviceMonitor = deviceMonitor;
            _recordingControl = recordingControl;

            _importWord = importWord;

            _dictationResultManager = dictationResultManager;

            PronChanged = false;
            unavailableWordTexts = unavailableWordTexts ?? new List<DDUserWord>();
            // A word whose WrittenForm is null throws here.
            unavailableWordTexts.ForEach(w => { _wordsInDictionaryLocalAndInherited[w.WrittenForm.ToLowerInvariant()] = w; });

            if (word != null)
            {
                _originalWordText = word.WrittenForm;
                WordText = word.WrittenForm;
                SpokenForm = word.SpokenForm ?? word.WrittenForm;
                Category = word.GetCategory();
                IsInherited = word.IsInherited;
                IsHidden = word.IsHidden;

                // The first attempt runs synchronously. If it throws, the worker retries every 250
                // ms until one pass succeeds or an UpdatePron call cancels it.
                try
                {
                    InitialPronGeneration(word);
                }
                catch
                {
                    _pronBackgroundWorker.DoWork += (s, a) =>
                    {
                        GeneratePronUntilSuccess(word);
                    };

                    _pronBackgroundWorker.RunWorkerAsync();
                }

                if (word.LockData != null)
                {
                    WarningBannerMessage = word.LockData.Banner;
                    WarningBannerIcon = word.LockData.LockIconPath;
                }
            }
            else
            {
                // Clears all three sources, which also sets the header to the written-form text.
                UpdatePron(null, null, null);
            }

            if (word == null)
                WindowTitle = Localization.Get("Dictionary.Add.WindowTitle");
            else
            {
                WindowTitle = Localization.Get("Dictionary.Edit.WindowTitle");
                // The placeholder receives the enum name, not the localized text from
                // GetCategoryName.
                WindowTitle = WindowTitle.Replace("[category]", Category.ToString());
            }

            initialWord = word;

            PrepareOverlays();
        }

        public event EventHandler<EventArgs<WordViewModel>> WordSaved;

        /// <summary>
        /// Categories without a case, including Other, map to the Other.Alt text. The result is
        /// lower-cased with the current culture.
        /// </summary>
        public static string GetCategoryName(Category category)
        {
            string categoryName = string.Empty;

            switch (category)
            {
                case SelsaLia.Core.Dictionary.Category.Diagnoses:
                    categoryName = Localization.Get("Dictionary.Category.Diagnoses");
                    break;
                case SelsaLia.Core.Dictionary.Category.Locations:
                    categoryName = Localization.Get("Dictionary.Category.Locations");
                    break;
                case SelsaLia.Core.Dictionary.Category.Medications:
                    categoryName = Localization.Get("Dictionary.Category.Medications");
                    break;
                case SelsaLia.Core.Dictionary.Category.Names:
                    categoryName = Localization.Get("Dictionary.Category.Names");
                    break;
                case SelsaLia.Core.Dictionary.Category.Procedures:
                    categoryName = Localization.Get("Dictionary.Category.Procedures");
                    break;
                default:
                    categoryName = Localization.Get("Dictionary.Category.Other.Alt");
                    break;
            }

            return categoryName.ToLower();
        }

        /// <summary>
        /// Stops the scheduler from accepting further automatic generation and releases the
        /// recorder's view model.
        /// </summary>
        public void Dispose()
        {
            _pronGenerationScheduler.Complete(null);
            PronCollectorVM.Dispose();
        }

        /// <summary>
        /// Leaves the loop on cancellation or after a successful pass. Failed passes wait 250 ms
        /// and try again.
        /// </summary>
        private void GeneratePronUntilSuccess(DDUserWord word)
        {
            while (true)
            {
                if (_pronBackgroundWorker.CancellationPending)
                {
                    break;
                }

                try
                {
                    InitialPronGeneration(word);
                    break;
                }
                catch
                {
                    Thread.Sleep(250);
                }
            }
        }

        /// <summary>
        /// Generates only when the word has no stored pronunciation. The type code selects the
        /// slot: R fills voice and S fills spoken, and both record _priorWordText; W fills written.
        /// Any other code leaves the slots as they are but still sets the baseline.
        /// </summary>
        private void InitialPronGeneration(DDUserWord word)
        {
            if (string.IsNullOrEmpty(word.GeneratedPronunciation))
            {
                word.GeneratePron();
            }

            // When this runs on the worker and an UpdatePron call has happened meanwhile, it
            // returns without touching the slots or the baseline.
            if (_pronBackgroundWorker.CancellationPending)
            {
                return;
            }

            switch (word.GeneratedPronType)
            {
                case "R":
                    UpdatePron(null, null, word.GeneratedPronunciation);
                    _priorWordText = WordText;
                    break;

                case "S":
                    UpdatePron(null, word.GeneratedPronunciation, null);
                    _priorWordText = WordText;
                    break;

                case "W":
                    UpdatePron(word.GeneratedPronunciation, null, null);
                    break;
            }

            _initialPron = word.GeneratedPronunciation;
        }

        /// <summary>
        /// Each overlay save sets PronChanged, which stops TabToShow from defaulting a new word to
        /// Spoken. Written and voice saves clear SpokenForm; a voice save without a recording falls
        /// back to the written overlay's pronunciation. A spell-mode save assigns WordText, which
        /// can trigger automatic regeneration.
        /// </summary>
        private void PrepareOverlays()
        {
            //spoken -------------------
            SpokenFormOverlayVM = new SpokenFormOverlayViewModel();

            SpokenFormOverlayVM.CollectionCanceled += (s, a) => ResetTabs();
            SpokenFormOverlayVM.CollectionSaved += (s, a) =>
            {
                PronChanged = true;
                SpokenForm = SpokenFormOverlayVM.SpokenForm;
                UpdatePron(null, SpokenFormOverlayVM.Pronunciation, null);
                ResetTabs();
            };

            //written -------------------
            WrittenFormOverlayVM = new WrittenFormOverlayViewModel();

            WrittenFormOverlayVM.CollectionCanceled += (s, a) => ResetTabs();
            WrittenFormOverlayVM.CollectionSaved += (s, a) =>
            {
                PronChanged = true;
                SpokenForm = null;
                UpdatePron(WrittenFormOverlayVM.Pronunciation, null, null);
                ResetTabs();
            };

            //voice -------------------
            PronCollectorVM = new RecordPronControlViewModel(WordText, _userSettingsMonitor, _deviceMonitor, _recordingControl);

            PronCollectorVM.CollectionCanceled += (s, a) => ResetTabs();
            PronCollectorVM.CollectionSaved += (a, b) =>
            {
                PronChanged = true;
                SpokenForm = null;
                if (PronCollectorVM.Pronunciation != null)
                {
                    UpdatePron(null, null, PronCollectorVM.Pronunciation);
                }
                else
                {
                    UpdatePron(WrittenFormOverlayVM.Pronunciation, null, null);
                }

                ResetTabs();
            };

            //spell mode ---------------
            SpellingOverlayVM = new SpellModeOverlayViewModel(_dictationResultManager, _recordingControl);

            SpellingOverlayVM.CancelClicked += (s, a) =>
            {
                OverlaySpellMode = false;
                RestoreTitle();
                SpellingOverlayVM.Disable();
                UpdateFrame?.Invoke(this, new EventArgs<bool>(false));

            };

            SpellingOverlayVM.SaveClicked += (s, a) =>
            {
                PronChanged = true;
                WordText = a.Value;

                OverlaySpellMode = false;
                RestoreTitle();
                SpellingOverlayVM.Disable();
                UpdateFrame?.Invoke(this, new EventArgs<bool>(false));
            };

        }

        /// <summary>
        /// Closes every overlay, disconnects the recorder and strips the title suffixes; through
        /// RestoreTitle it also blocks for 100 ms.
        /// </summary>
        internal void ResetTabs()
        {
            PronCollectorVM.Reset();
            SpokenFormOverlayVM.Reset();
            WrittenFormOverlayVM.Reset();
            SpellingOverlayVM.Disable();
            RestoreTitle();
            OverlayPronChange = false;
            TabVoiceRecordingSelected = false;
        }

        /// <summary>
        /// Cancels any pending retry first so a background result cannot overwrite this choice. The
        /// header checks spoken before voice, but every call here passes one source at most, so it
        /// matches Pronunciation; for example, (null, "p", null) gives the spoken header and all
        /// nulls give the written one.
        /// </summary>
        private void UpdatePron(string written, string spoken, string voice)
        {
            _pronBackgroundWorker.CancelAsync();

            _writtenFormPron = written;
            _spokenFormPron = spoken;
            _voiceRecordedPron = voice;
            NotifyPropertyChanged("Pronunciation");

            if (!string.IsNullOrWhiteSpace(_spokenFormPron))
            {
                PronHeaderText = Localization.Get("Dictionary.Edit.Pron.Spoken.GeneratedBy");
            }
            else if (!string.IsNullOrWhiteSpace(_voiceRecordedPron))
            {
                PronHeaderText = Localization.Get("Dictionary.Edit.Pron.Voice.GeneratedBy");
            }
            else
            {
                PronHeaderText = Localization.Get("Dictionary.Edit.Pron.Written.GeneratedBy");
            }
        }

        /// <summary>
        /// Both suffixes are removed whichever overlay closed; the same 100 ms wait and cache
        /// refresh as SpellModeCommand follow.
        /// </summary>
        private void RestoreTitle()
        {
            //remove both suffixes if they exist
            WindowTitle = WindowTitle.Replace(SPELL_MODE_TITLE, string.Empty).Replace(PRON_MODE_TITLE, string.Empty);

            //let the HILs catch-up
            Thread.Sleep(100);

            //this will force a cache refresh of the window title
            _textFieldMonitor?.FocusAppWin?.ClearWindowTitleCache();
            _textFieldMonitor?.UpdateActiveApp();
        }

        /// <summary>
        /// Inserts the category's enum name into the localized watermark text.
        /// </summary>
        private void SetWatermarkOnWordText(Category category)
        {
            //get the raw string
            var etxt = Localization.Get("Dictionary.Edit.Word.Watermark");
            //inject the category
            WordTextWatermark = etxt.Replace("[category]", category.ToString());
        }

        /// <summary>
        /// Runs on the dedicated scheduler. SpokenForm is read when the task runs, so the result
        /// lands in the spoken slot only if a spoken form was set after the caller cleared it.
        /// Failures are only logged, so the returned task still completes normally.
        /// </summary>
        private Task ExecAsyncAutoPronGen(string text)
        {
            return Task.Factory.StartNew(() =>
            {
                try
                {
                    string autoPron = DictionaryUtil.GenerateAutoPron(text);

                    if (_initialPron == null)
                    {
                        _initialPron = autoPron;
                    }

                    if (!string.IsNullOrWhiteSpace(SpokenForm))
                    {
                        UpdatePron(null, autoPron, null);
                    }
                    else
                    {
                        UpdatePron(autoPron, null, null);
                    }
                }
                catch (Exception e)
                {
                    _log.Error("pron autoGen failed", e);
                }
            }, CancellationToken.None, TaskCreationOptions.DenyChildAttach, _pronGenerationScheduler);
        }

        /// <summary>
        /// When the text changed, the spoken form and any voice or spoken pronunciation are dropped
        /// at once; the written pronunciation stays until the background result replaces it.
        /// _priorWordText is updated on every call.
        /// </summary>
        private void RegenerateWrittenFormPronIfNecessary()
        {
            try
            {
                if (ShouldRegeneratePronFromWrittenForm())
                {
                    SpokenForm = null;
                    UpdatePron(_writtenFormPron, null, null);
                    AsyncPronGenerationTask = ExecAsyncAutoPronGen(WordText);
                }

                _priorWordText = WordText;
            }
            catch (Exception e)
            {
                _log.Error(e);
            }
        }

        /// <summary>
        /// Editing "foo": the first set sees a null prior text equal to the original, so it returns
        /// false and the prior text becomes "foo"; typing "food" then returns true. For a new word
        /// the original is null, so the first non-null text returns true.
        /// </summary>
        private bool ShouldRegeneratePronFromWrittenForm()
        {
            if (_priorWordText == null && WordText == _originalWordText)
            {
                return false;
            }

            if (WordText != _priorWordText)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Pure view model validation. Data-bound properties can be validated with the signature "string
        /// FooBound(string boundPropertyName, Object newValue)". Returned strings will populate the BoundValidationMessage
        /// property. Data-bound properties should have the parameter:
        /// "ValidatesOnExceptions=true, NotifyOnValidationError=true"
        ///
        /// Throw an ArguementException if you don't recognize the bound property.
        /// </summary>
        /// <param name="boundPropertyName"></param>
        /// <param name="newValue"></param>
        /// <returns></returns>
        public string ValidateVm(string boundPropertyName, object newValue)
        {
            if ((PropsToValidate)Enum.Parse(typeof(PropsToValidate), boundPropertyName) ==
                PropsToValidate.WordText)
            {
                // A null Category becomes the enum's default value here.
                var cat = Category.GetValueOrDefault();
                // This test needs to be first because the other tests assume that the text won't be an empty string.
                if (string.IsNullOrWhiteSpace(WordText))
                {
                    return Localization.Get("Dictionary.Edit.Error.NoWord")
                        .Replace("[category]", cat.ToSingularForm());
                }

                // If adding a new word with a space, that is allowed but we still check the number of words don't exceed
                // the max number of words.
                if (!_importWord &&
                    cat == SelsaLia.Core.Dictionary.Category.Other)
                {
                    // If editing an existing word and original was a phrase then we allow the user to save.
                    if (_originalWordText != null && _originalWordText.Any(char.IsWhiteSpace))
                    {
                        // For a non-imported Other word the limit depends on the original text:
                        // editing an existing phrase gets the phrase message, anything else the
                        // one-word message.
                        if (!DictionaryUtil.HasValidNumberOfWordsForOtherCategory(WordText))
                        {
                            return Localization.Get("Dictionary.Edit.Error.EditWordWithSpaces");
                        }
                    }
                    else if (!DictionaryUtil.HasValidNumberOfWordsForOtherCategory(WordText))
                    {
                        return Localization.Get("Dictionary.Edit.Error.Other.Exceeded1Word");
                    }
                }
                else if (!DictionaryUtil.HasValidNumberOfWordsForSpecificCategory(WordText))
                {
                    // Imported words and every category other than Other use the specific-category
                    // word-count check.
                    return Localization.Get("Dictionary.Edit.Error.Exceeded6Words");
                }

                // This test also needs to be first because of the assumptions currently made. Some tests assume this function
                // gets called for each key press. These tests hit the first (empty string test) or second test
                // (AreOnlyNumbers) before they would hit tests in IsDuplicate().
                var trimmedWordText = WordText.Trim();
                // Reached only for non-blank text within the word limits; a trimmed text of
                // numbers alone is rejected.
                if (DictionaryUtil.AreOnlyNumbers(trimmedWordText))
                {
                    return Localization.Get("Dictionary.Edit.Error.NumberOnly");
                }

                // Compares the trimmed text against the map built in the constructor, with the
                // original text passed alongside; a non-null result is the error message.
                var duplicateVarient =
                        DictionaryUtil.IsWordTextADuplicate(trimmedWordText, _originalWordText, _wordsInDictionaryLocalAndInherited);
                if (duplicateVarient != null)
                {
                    return duplicateVarient;
                }
            }
            else
            {
                // Reached when the name parses to some other numeric enum value.
                throw new ArgumentException("Unknown property: " + boundPropertyName, "boundPropertyName");
            }

            // Null means the value passed every check.
            return null;
        }
    }
}
