/*
 * Runs a spelling overlay in which characters arrive from on-screen button clicks or from
 * finalized dictation results, wait in a queue, and are drained by a 50 ms timer one at a time.
 * Each dequeued character is matched to a letter, number, symbol or space glyph. Selecting that
 * glyph highlights it and appends its text to SpellText, or splices it over the current selection.
 * A one-second task later clears the highlight unless a newer selection has cancelled it.
 * Dictation text is cleaned, stripped of whitespace and scanned for %command% markers before
 * queuing, with undo, backspace and other commands raised as events. Enable, Disable and Dispose
 * set or clear the Spelling recording-group restriction, and VoiceCommandsEnabled attaches or
 * detaches the dictation handler.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Input;
using ApplicationControl.Core;
using ApplicationControl.Core.Recording;
using SelsaLia.Core.DictationTarget;
using SelsaLia.Core.UI.Element;
using SelsaLia.Core.UI.Models;
using WelreVan.Common;
using ResourceManagement;
using Xamarin.Forms;
using Timer = System.Timers.Timer;

namespace SelsaLia.Core.UI.ViewModel.Dictionary
{
    public class SpellModeOverlayViewModel : BaseViewModel, IDisposable
    {
        public event EventHandler OnClosePage;

        /// <summary>
        /// A new Command is built on every read; it only raises OnClosePage and keeps no state.
        /// </summary>
        public ICommand ClosePage => new Command(() =>
                                                 {
                                                     OnClosePage?.Invoke(this, EventArgs.Empty);
                                                 });

        public ICommand OpenHelpUrl => new Command(() =>
                                               {
                                                   HelpProvider.ShowHelp(HelpTopicIds.DictateEmail);
                                               });

        #region Events & EventHandlers 

        public event EventHandler<EventArgs<string>> SaveClicked;
        public event EventHandler CancelClicked;
        public event EventHandler BackspaceRequested;
        public event EventHandler UndoRequested;
        public event EventHandler<EventArgs<string>> CommandRecognized;
        #endregion

        private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        private readonly IRecordingControl _recordingControl;
        private Command _saveCommand;
        private Command _cancelCommand;
        
        /// <summary>
        /// Added to the search set in SetSelectedGlyph so that a space character, such as one
        /// produced by %space%, finds a glyph even though no displayed collection contains it.
        /// </summary>
        private readonly SpellingGlyph _spaceGlyph = new SpellingGlyph(" ");
        /// <summary>
        /// Token source of the most recent clear-highlight task; SetSelectedGlyph cancels it before
        /// selecting again so an older timeout cannot clear the newer glyph.
        /// </summary>
        private CancellationTokenSource _cancelPreviousGlyphNullifierSource;
        /// <summary>
        /// Button clicks and dictation events enqueue here while the timer callback dequeues,
        /// possibly on other threads, hence the concurrent queue; characters leave in arrival
        /// order.
        /// </summary>
        private readonly ConcurrentQueue<char> _incomingKeysQueue = new ConcurrentQueue<char>();
        /// <summary>
        /// Ticks every 50 ms and is started in the constructor, so queued characters are processed
        /// from construction until Dispose stops it.
        /// </summary>
        private readonly Timer _incomingKeysTimer = new Timer(50);
        private readonly DictationResultManager _dictationResultManager;
        /// <summary>
        /// Set while an Elapsed callback is working or sleeping, so ticks that fire meanwhile
        /// return at once instead of dequeuing a second character.
        /// </summary>
        private bool _incomingKeysTimerBusy;
        /// <summary>
        /// Pause after each glyph so successive characters stay visible; with the 50 ms tick this
        /// paces display at roughly one character every 200 to 250 ms.
        /// </summary>
        private static readonly TimeSpan MinimumDelayBetweenGlyphDisplay = TimeSpan.FromMilliseconds(200);
        private bool _disposed = false;
        private bool _voiceCommandsEnabled;
        private SpellingGlyph _selectedGlyph;
        private string _spellText;
        private int _selectionLength;
        private int _cursorPosition;
        /// <summary>
        /// Starts true, and the clear-highlight task sets it back to true after each glyph.
        /// </summary>
        private bool _isLowerCase = true;
        private ObservableCollection<SpellingGlyph> _primaryAlphabet;
        /// <summary>
        /// Lowercase and uppercase copies built from PrimaryAlphabet at the end of the constructor;
        /// OnDictationResultFinalized swaps PrimaryAlphabet between these two instances.
        /// </summary>
        private readonly ObservableCollection<SpellingGlyph> _lowercaseAlphabet;
        private readonly ObservableCollection<SpellingGlyph> _uppercaseAlphabet;
        private ObservableCollection<SpellingGlyph> _numbers;
        private ObservableCollection<SpellingGlyph> _symbols;

        public Command SaveCommand
        {
            get
            {
                // Created once and cached so the ChangeCanExecute call in the SpellText setter
                // reaches the same instance the view bound to; executing raises SaveClicked with
                // the current text, then clears it, which makes CanExecute false again.
                return _saveCommand ?? (
                           _saveCommand =
                               new Command(
                                   _ =>
                                   {
                                       _log.Info("Save attempt on spellmode overlay");
                                       SaveClicked?.Invoke(this, new EventArgs<string>(SpellText));
                                       SpellText = "";
                                   },
                                   _ => !string.IsNullOrEmpty(SpellText)));
            }
        }

        public Command CancelCommand
        {
            get
            {
                // Always executable; raises CancelClicked and then clears SpellText, so any typed
                // text is discarded.
                return _cancelCommand ?? (
                           _cancelCommand =
                               new Command(
                                   _ =>
                                   {
                                       _log.Info("Cancel on spellmode overlay");
                                       CancelClicked?.Invoke(this, EventArgs.Empty);
                                       SpellText = "";
                                   },
                                   _ => true));
            }
        }

        public SpellModeOverlayViewModel(DictationResultManager dictationResultManager, IRecordingControl recordingControl)
        {
            _recordingControl = recordingControl;
            _dictationResultManager = dictationResultManager;

            _incomingKeysTimer.Elapsed += IncomingKeysTimer_Elapsed;
            _incomingKeysTimer.Start();

            // Uppercase letters; this collection is also the source for both case variants built
            // at the end of the constructor, so it must be assigned first. Because it is neither
            // of those instances and its first Text is "A", the first lowercase dictation result
            // swaps in _lowercaseAlphabet.
            PrimaryAlphabet = new ObservableCollection<SpellingGlyph>
                              {
                                  new SpellingGlyph("A", "A"),
                                  new SpellingGlyph("B", "B"),
                                  new SpellingGlyph("C", "C"),
                                  new SpellingGlyph("D", "D"),
                                  new SpellingGlyph("E", "E"),
                                  new SpellingGlyph("F", "F"),
                                  new SpellingGlyph("G", "G"),
                                  new SpellingGlyph("H", "H"),
                                  new SpellingGlyph("I", "I"),
                                  new SpellingGlyph("J", "J"),
                                  new SpellingGlyph("K", "K"),
                                  new SpellingGlyph("L", "L"),
                                  new SpellingGlyph("M", "M"),
                                  new SpellingGlyph("N", "N"),
                                  new SpellingGlyph("O", "O"),
                                  new SpellingGlyph("P", "P"),
                                  new SpellingGlyph("Q", "Q"),
                                  new SpellingGlyph("R", "R"),
                                  new SpellingGlyph("S", "S"),
                                  new SpellingGlyph("T", "T"),
                                  new SpellingGlyph("U", "U"),
                                  new SpellingGlyph("V", "V"),
                                  new SpellingGlyph("W", "W"),
                                  new SpellingGlyph("X", "X"),
                                  new SpellingGlyph("Y", "Y"),
                                  new SpellingGlyph("Z", "Z")
                              };

            // Each glyph takes its displayed text first, followed by spoken names, as the
            // Pronunciations copy at the end of the constructor shows.
            Numbers = new ObservableCollection<SpellingGlyph>
                      {
                          new SpellingGlyph("1", "One"),
                          new SpellingGlyph("2", "Two"),
                          new SpellingGlyph("3", "Three"),
                          new SpellingGlyph("4", "Four"),
                          new SpellingGlyph("5", "Five"),
                          new SpellingGlyph("6", "Six"),
                          new SpellingGlyph("7", "Seven"),
                          new SpellingGlyph("8", "Eight"),
                          new SpellingGlyph("9", "Nine"),
                          new SpellingGlyph("0", "Zero")
                      };

            // Matching in SetSelectedGlyph compares only Text, case-insensitively, so a recognized
            // character must equal one of these texts exactly; the spoken names are not consulted
            // in this class.
            Symbols = new ObservableCollection<SpellingGlyph>
                      {
                          new SpellingGlyph("?", "Question mark"),
                          new SpellingGlyph("!", "Exclamation point", "Exclamation mark"),
                          new SpellingGlyph("@", "At", "At symbol"),
                          new SpellingGlyph("#", "Pound", "Pound sign", "Hash mark", "Number sign"),
                          new SpellingGlyph("$", "Dollar", "Dollar sign"),
                          new SpellingGlyph("%", "Percent", "Percent sign"),
                          new SpellingGlyph("&", "And", "And sign", "Ampersand", "Ampersand sign"),
                          new SpellingGlyph("*", "Asterisk", "Asterisk sign", "star"),
                          new SpellingGlyph("(", "Parenthesis", "Opening parenthesis", "Open parenthesis", "Left parenthesis"),
                          new SpellingGlyph(")", "Closing parenthesis", "Close parenthesis", "Right parenthesis"),
                          new SpellingGlyph("-", "Hyphen", "Dash", "Minus"),
                          new SpellingGlyph("_", "Underscore"),
                          new SpellingGlyph("+", "Plus", "Plus sign"),
                          new SpellingGlyph("=", "Equal", "Equal sign"),
                          new SpellingGlyph("<", "Left angle bracket", "less than"),
                          new SpellingGlyph(">", "Right angle bracket", "greater than"),
                          new SpellingGlyph("°", "Degree", "Degree sign"),
                          new SpellingGlyph("[", "Left square bracket"),
                          new SpellingGlyph("]", "Right square braket"),
                          new SpellingGlyph("{", "Left brace", "Left braces", "Left curly bracket"),
                          new SpellingGlyph("}", "Right brace", "Right braces", "Right curly bracket"),
                          new SpellingGlyph("/", "Forward slash"),
                          new SpellingGlyph("\\", "Back slash"),
                          new SpellingGlyph(".", "Period", "Dot"),
                          new SpellingGlyph(",", "Comma"),
                          new SpellingGlyph(":", "Colon"),
                          new SpellingGlyph(";", "Semi-colon"),
                          new SpellingGlyph("'", "Apostrophe", "Single quote"),
                          new SpellingGlyph("\"", "Quote", "Left quote", "Right quote")
                      };

            // Copies each letter's pronunciations and changes only the case of its text, e.g. "A"
            // becomes "a" here and stays "A" in the uppercase copy.
            _lowercaseAlphabet = new ObservableCollection<SpellingGlyph>(_primaryAlphabet.Select(glyph => new SpellingGlyph(glyph.Text.ToLower(), glyph.Pronunciations)));
            _uppercaseAlphabet = new ObservableCollection<SpellingGlyph>(_primaryAlphabet.Select(glyph => new SpellingGlyph(glyph.Text.ToUpper(), glyph.Pronunciations)));
        }

        public void Enable()
        {
            // Enable and Disable are meant to be paired; Dispose also clears the restriction, so
            // disposing without calling Disable does not leave it in force.
            _recordingControl.ForceRecordingGroupTo(RecordingGroup.Spelling);
        }

        public void Disable()
        {
            _recordingControl.ClearRecordingGroupRestriction(RecordingGroup.Spelling);
        }

        public void Dispose()
        {
            _recordingControl.ClearRecordingGroupRestriction(RecordingGroup.Spelling);
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Maps the strings "save" and "cancel" to the matching commands; the early return means
        /// one string runs at most one command, and any other value does nothing.
        /// </summary>
        private void SpellingControlVm_CommandRecognized(object sender, EventArgs<string> args)
        {
            if (args.Value == "save")
            {
                SaveCommand.Execute(null);
                return;
            }

            if (args.Value == "cancel")
            {
                CancelCommand.Execute(null);
            }
        }

        #region BindableProperties

        public bool VoiceCommandsEnabled
        {
            get
            {
                return _voiceCommandsEnabled;
            }
            set
            {
                _voiceCommandsEnabled = value;
                if (_voiceCommandsEnabled)
                {
                    // Removing before adding keeps a repeated enable from subscribing twice, which
                    // would otherwise queue every dictated character twice.
                    _dictationResultManager.ResultFinalized -= OnDictationResultFinalized;
                    _dictationResultManager.ResultFinalized += OnDictationResultFinalized;
                    _log.Info($"Recognition enabled SpellControlHash: {GetHashCode()}");
                }
                else
                {
                    _dictationResultManager.ResultFinalized -= OnDictationResultFinalized;
                    _log.Info($"Recognition disabled SpellControlHash: {GetHashCode()}");
                }

                NotifyPropertyChanged(nameof(VoiceCommandsEnabled));
            }
        }

        public string WindowTitle
        {
            get
            {
                return Localization.Get("Spelling.WindowTitle");
            }
        }

        public SpellingGlyph SelectedGlyph
        {
            get
            {
                return _selectedGlyph;
            }
            // Marks the glyph selected and notifies before the null check, so clearing only
            // notifies; a non-null value appends its text and restarts the one-second clear timer,
            // and reselecting the same glyph appends it again, which is how "ll" is spelled.
            set
            {
                _log.Info("Setting selectedGlyph to " + value?.Text);
                _selectedGlyph = value;
                if (_selectedGlyph != null)
                {
                    _selectedGlyph.Selected = true;
                }

                NotifyPropertyChanged(nameof(SelectedGlyph));
                if (_selectedGlyph == null)
                {
                    return;
                }

                OnUpdateText(_selectedGlyph.Text);
                StartTaskToSetSelectedGlyphToNullAfterTimeout();
            }
        }

        public bool IsLowerCase
        {
            get
            {
                return _isLowerCase;
            }
            set
            {
                // Skipping equal values avoids redundant notifications; PrimaryAlphabet is also
                // announced so views bound to it re-read the letters.
                if (value == _isLowerCase)
                {
                    return;
                }

                _isLowerCase = value;
                NotifyPropertyChanged(nameof(IsLowerCase));
                NotifyPropertyChanged(nameof(PrimaryAlphabet));
            }
        }

        public string SpellText
        {
            get
            {
                return _spellText;
            }
            set
            {
                // ChangeCanExecute makes the Save command re-query its rule, enabling it once the
                // text is non-empty and disabling it after clearing.
                _spellText = value;
                NotifyPropertyChanged(nameof(SpellText));

                // while this should really be a property attached to the view model
                // managed by the state machine we cannot do that because this stuff
                // is all juuuust way too tightly coupled!
                SaveCommand.ChangeCanExecute();
            }
        }

        /// <summary>
        /// Set by the view along with SpellTextCursorPosition; OnUpdateText replaces the selected
        /// range when this is non-zero.
        /// </summary>
        public int SpellTextSelectionLength
        {
            get
            {
                return _selectionLength;
            }
            set
            {
                _selectionLength = value;
                NotifyPropertyChanged(nameof(SpellTextSelectionLength));
            }
        }

        public int SpellTextCursorPosition
        {
            get
            {
                return _cursorPosition;
            }
            set
            {
                _cursorPosition = value;
                NotifyPropertyChanged(nameof(SpellTextCursorPosition));
            }
        }

        public ObservableCollection<SpellingGlyph> PrimaryAlphabet
        {
            get
            {
                return _primaryAlphabet;
            }

            set
            {
                _primaryAlphabet = value;
                NotifyPropertyChanged(nameof(PrimaryAlphabet));
            }
        }

        public ObservableCollection<SpellingGlyph> Numbers
        {
            get
            {
                return _numbers;
            }

            set
            {
                _numbers = value;
                NotifyPropertyChanged(nameof(Numbers));
            }
        }

        public ObservableCollection<SpellingGlyph> Symbols
        {
            get
            {
                return _symbols;
            }

            set
            {
                _symbols = value;
                NotifyPropertyChanged(nameof(Symbols));
            }
        }

        /// <summary>
        /// Queues the first character of the button text rather than selecting directly, so clicks
        /// share the timer pacing with dictation; empty text yields '\0', which matches no glyph
        /// and is logged in SetSelectedGlyph.
        /// </summary>
        public Action<object, EventArgs> SpellButtonClicked => (sender, e) =>
                                                               {
                                                                   var button = sender as SpellModeAlphaNumericButton;
                                                                   var character = button.Text.FirstOrDefault();
                                                                   _incomingKeysQueue.Enqueue(character);
                                                               };

        #endregion

        protected virtual void Dispose(bool disposing)
        {
            // Cleanup runs only for explicit disposal and only once; it detaches the dictation
            // handler and stops the timer, so no further queued characters are displayed.
            if (disposing)//called from dispose
            {
                if (!_disposed)
                {
                    _disposed = true;
                    _log.Info($"SpellControlHash: {GetHashCode()}");
                    _dictationResultManager.ResultFinalized -= OnDictationResultFinalized;
                    _incomingKeysTimer?.Stop();
                }
            }
        }

        /// <summary>
        /// Example: "lowercase b %space% c" is stripped to "b %space% c", whitespace removal gives
        /// "b%space%c", and ProcessCommands gives "b c"; that is not capitalized, so the lowercase
        /// set is shown and 'b', ' ', 'c' are queued.
        /// </summary>
        private void OnDictationResultFinalized(object sender, ResultFinalizedEventArgs args)
        {
            if (args.IsPartialResult)
            {
                return;
            }

            // Undo is handled before the field check, so it is raised whichever field the result
            // targets.
            if (args.Command?.CommandId == "UNDO")
            {
                UndoRequested?.Invoke(this, EventArgs.Empty);
                return;
            }

            if (args.FieldId != "TextField.SpellingOnly"
                || string.IsNullOrEmpty(args.DictationText))
            {
                return;
            }

            var recChars = args.DictationText;
            recChars = StripRecognizerFormatting(recChars);
            // Whitespace is removed before command processing so the only spaces that reach the
            // queue are those produced by %space%.
            recChars = Regex.Replace(recChars, @"\s+", "");

            recChars = ProcessCommands(recChars);

            _log.Info($"SpellMode - RecResult: {recChars}   SpellControlHash: {GetHashCode()}");

            // An empty string counts as capitalized because All is true on an empty sequence, so a
            // result that was only "%backspace%" switches to the uppercase set.
            var isCapitalized = IsCapitalized(recChars);

            // The first glyph's text tells which set is showing; a switch happens only when the
            // wanted case differs.
            if (isCapitalized && PrimaryAlphabet.First().Text == "a")
            {
                PrimaryAlphabet = _uppercaseAlphabet;
            }
            else if (!isCapitalized && PrimaryAlphabet.First().Text == "A")
            {
                PrimaryAlphabet = _lowercaseAlphabet;
            }

            recChars.ToList().ForEach(x => { _incomingKeysQueue.Enqueue(x); });
        }

        /// <summary>
        /// Handles one character per tick; the 200 ms sleep keeps this callback busy so ticks
        /// arriving meanwhile return at the busy check.
        /// </summary>
        private void IncomingKeysTimer_Elapsed(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            if (_incomingKeysTimerBusy)
            {
                return;
            }

            try
            {
                _incomingKeysTimerBusy = true;

                if (_incomingKeysQueue.IsEmpty)
                {
                    return;
                }

                // The finally block still clears the busy flag on these early returns.
                if (!_incomingKeysQueue.TryDequeue(out var glyph))
                {
                    return;
                }

                _log.Info($"{glyph}   SpellControlHash: {GetHashCode()}");
                // The selection is handed to UiThreadUtil.Invoke because it raises change
                // notifications for bound properties.
                UiThreadUtil.Invoke(() => SetSelectedGlyph(glyph));

                Thread.Sleep(MinimumDelayBetweenGlyphDisplay);
            }
            finally
            {
                _incomingKeysTimerBusy = false;
            }
        }

        private void SetSelectedGlyph(char glyph)
        {
            _log.Info($"{glyph}   SpellControlHash: {GetHashCode()}");
            try
            {
                var glyphAsString = glyph.ToString(CultureInfo.InvariantCulture);
                // Cancels only when a previous source exists and has not already been cancelled.
                if (_cancelPreviousGlyphNullifierSource is { IsCancellationRequested: false })
                {
                    _log.Info("cancelling previous animation");
                    _cancelPreviousGlyphNullifierSource.Cancel();
                }

                // Searches letters, numbers, symbols and then space, ignoring case, and selects
                // the glyph as displayed: with the uppercase set showing, a dictated 'b' appends
                // "B". If nothing matches, First throws, the catch logs it, and SelectedGlyph
                // keeps its old value.
                SelectedGlyph = PrimaryAlphabet.Union(Numbers).Union(Symbols).Union(new List<SpellingGlyph> { _spaceGlyph })
                                               .First(x => x.Text.ToLower() == glyphAsString.ToLower());

                _log.Info("Matching glyph found for selection: " + SelectedGlyph?.Text);
            }
            catch(Exception e)
            {
                _log.Error($"Only logging error instead of crashing. Glyph was {glyph}", e);
            }
        }

        private void StartTaskToSetSelectedGlyphToNullAfterTimeout()
        {
            // Each selection replaces the field with a fresh source, so only the newest pending
            // clear can still run.
            _cancelPreviousGlyphNullifierSource = new CancellationTokenSource();
            var cancelPreviousGlyphToken = _cancelPreviousGlyphNullifierSource.Token;

            // After one second the continuation unhighlights the glyph, clears the selection
            // (which adds no text, because of the null return in the setter) and resets
            // IsLowerCase; a cancelled token skips the continuation and the check inside repeats
            // the test.
            new TaskFactory()
                .StartNew(() => { Thread.Sleep(1000); })
                .ContinueWith(
                    x =>
                    {
                        if (cancelPreviousGlyphToken.IsCancellationRequested)
                        {
                            return;
                        }

                        SelectedGlyph.Selected = false;

                        SelectedGlyph = null;

                        IsLowerCase = true;
                    },
                    cancelPreviousGlyphToken);
        }

        private void OnUpdateText(string glyphAsString)
        {
            _log.Info(
                $"Passing the new char to be displayed via the mysterious textbox controller system.  char= {glyphAsString}  SpellControlHash: {GetHashCode()}");

            // With no selection the glyph is appended at the end whatever the cursor position; on
            // null SpellText, string concatenation yields just the glyph.
            if (SpellTextSelectionLength == 0)
            {
                SpellText += glyphAsString;
            }
            else
            {
                // Example: "hello" with cursor 1 and selection 3 becomes "ho", then "hXo" after
                // inserting "X"; the selection is reset to 0 and the cursor moves to 2, after the
                // inserted text.
                var editedText = SpellText.Remove(SpellTextCursorPosition, SpellTextSelectionLength);
                editedText = editedText.Insert(SpellTextCursorPosition, glyphAsString);
                SpellText = editedText;
                SpellTextSelectionLength = 0;
                SpellTextCursorPosition += glyphAsString.Length;
            }
        }

        /// <summary>
        /// Handles the first pair of '%' per call and recurses on the rewritten text, which is at
        /// least two characters shorter each time, so it ends. A lone '%' is left as is, e.g. "50%"
        /// stays "50%", and "a%save%b" raises CommandRecognized with "save" and returns "ab".
        /// </summary>
        private string ProcessCommands(string text)
        {
            var i = text.IndexOf('%');

            if (i < 0)
            {
                return text;
            }

            // Text between two adjacent markers is an empty command, which reaches the default
            // case and is raised as an empty string.
            var j = text.IndexOf('%', i + 1);

            if (j < 0)
            {
                return text;
            }

            var command = text.Substring(i + 1, j - i - 1);//text between the 2 '%'s

            switch (command)
            {
                case "space":
                    return ProcessCommands(text.Substring(0, i) + " " + text.Substring(j + 1));
                case "backspace":
                    BackspaceRequested?.Invoke(this, EventArgs.Empty);
                    return ProcessCommands(text.Substring(0, i) + text.Substring(j + 1));
                default:
                    CommandRecognized?.Invoke(this, new EventArgs<string>(command));
                    return ProcessCommands(text.Substring(0, i) + text.Substring(j + 1));
            }
        }

        private static bool IsCapitalized(string text)
        {
            // True if "cap" appears anywhere, ignoring case, or every character is uppercase; for
            // example "B" is capitalized and "b c" is not, because the space is not uppercase.
            return text.ToLower().Contains("cap") || text.All(char.IsUpper);
        }

        private static string StripRecognizerFormatting(string text)
        {
            // Removes every occurrence of "lowercase" (case-sensitive) and trims the ends;
            // whitespace left inside the text is removed later by the caller.
            return text.Replace("lowercase", string.Empty)
                       .Trim();
        }

        /// <summary>
        /// Lowers or raises the text according to IsLowerCase, using the current culture's casing
        /// rules.
        /// </summary>
        private string CreateCaseAppropriateText(string text)
        {
            if (IsLowerCase)
            {
                return text.ToLower();
            }
            else
            {
                return text.ToUpper();
            }
        }
    }
}
