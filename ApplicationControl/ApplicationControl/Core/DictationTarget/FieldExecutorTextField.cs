/*
 * Turns built-in dictation command IDs into actions on an IApplicationTextField, on the keyboard
 * or through the text inserter, and reports each outcome as a FieldExecutionResult. Execute
 * remembers the target app, takes a history snapshot when the history store applies, and picks a
 * branch by comparing the command string. It converts exceptions into Unhandled, Handled_NoUpdate
 * or Failed, and after a successful command it takes another snapshot unless the command was undo
 * or redo. Field navigation commands can be deferred: Execute raises AudioMarkerRequested, and
 * AudioMarkerReached later performs the field move on the remembered app and raises
 * UpdateFieldsRequested. The two paths share _mostRecentTargetApp, so a marker is only acted on
 * after at least one Execute call.
 */
using ApplicationInterfaceLib.Core;
using System;
using System.Linq;
using System.Reflection;
using ApplicationControl.Core.DictationHistory;
using DesktopDictation.DictationTarget;
using DesktopDictation.Config;
using log4net;
using ApplicationControl.Core.ButtonMapping.Actions;
using ApplicationControl.Core.Remote;
using ApplicationControl.Core.Macros;

namespace ApplicationControl.Core.DictationTarget
{
    /// <summary>
    /// Executes commands through the Field API. Uses <see cref="IApplicationTextField"/> from application control.
    /// </summary>
    public class FieldExecutorTextField: IAudioMarkerUtilizer
    {
        /// <summary>
        /// May be null. Every use either goes through ShouldUseHistoryStore, which returns false
        /// for null, or uses a null-conditional call.
        /// </summary>
        protected readonly HistoryStore _history;
        /// <summary>
        /// Used only by GetConnectorVersion, which passes its DictationAppWin to the remote app
        /// lookup.
        /// </summary>
        private readonly IApplicationTextFieldMonitor _textFieldMonitor;
        /// <summary>
        /// Used only to insert the paragraph, newline and tab characters.
        /// </summary>
        private readonly TextFieldTextInserter _textInserter;
        /// <summary>
        /// Used only for the caps lock commands; all other commands act on the target app.
        /// </summary>
        private readonly IKeyboard _keyboard;
        /// <summary>
        /// Replaced at the start of every Execute call, even one that ends up Unhandled or Failed,
        /// and read only by AudioMarkerReached. It stays null until Execute first runs.
        /// </summary>
        private IApplicationTextField _mostRecentTargetApp;

        /// <summary>
        /// Stores the collaborators without null checks. A null history store is tolerated by the
        /// rest of the class, but the other collaborators are dereferenced without checks when
        /// their commands run.
        /// </summary>
        public FieldExecutorTextField(IApplicationTextFieldMonitor textFieldMonitor, TextFieldTextInserter textInserter, HistoryStore history, IKeyboard keyboard)
        {
            _textFieldMonitor = textFieldMonitor;
            _textInserter = textInserter;
            _history = history;
            _keyboard = keyboard;
        }

        /// <summary>
        /// Raised with the inserter's result after TOGGLE_PARAGRAPH, NEW_LINE and TAB_KEY, and
        /// after no other command.
        /// </summary>
        public delegate void TextInsertedHandler(InsertTextResult result);
        public event TextInsertedHandler TextInserted;

        /// <summary>
        /// Raised for the field navigation commands when the command asks for an audio marker. The
        /// macro details passed out carry the CommandName that AudioMarkerReached later dispatches
        /// on.
        /// </summary>
        public event AddAudioMarkerHandler AudioMarkerRequested;

        /// <summary>
        /// Fired when the fields need updating.
        /// </summary>
        public event EventHandler UpdateFieldsRequested;

        /// <summary>
        /// Logger shared by all instances, named after the declaring type.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);        

        /// <summary>
        /// Executes the command.
        /// </summary>
        /// <param name="targetApp"></param>
        /// <param name="builtInCommand"></param>
        /// <param name="numTokens"></param>
        /// <param name="macroExecutionDetails"></param>
        /// <returns>a FieldExecutionResult</returns>
        public FieldExecutionResult Execute(IApplicationTextField targetApp, MapActionBuiltInCommand builtInCommand, int numTokens, MacroExecutionDetails macroExecutionDetails)
        {
            // Set before anything can fail, so a later audio marker always acts on the app from
            // the most recent call.
            _mostRecentTargetApp = targetApp;

            string cmd = builtInCommand.CommandId;
            string cmdParam = builtInCommand.CommandParameter;
            // Placeholder only; every matched branch overwrites it and the unmatched branch
            // returns early.
            var result = FieldExecutionResult.Unhandled;

            // Snapshot of the text before the command, so the history store holds the state the
            // command starts from. This runs outside the try, so an exception from reading the
            // text reaches the caller instead of becoming Failed.
            CommitHistory(targetApp);

            try
            {
                _log.Info("processing " + cmd);
                // Null for local apps and for remote apps that RemoteAppManager cannot find.
                var fdConnectVer = this.GetConnectorVersion(targetApp);
                bool pre1000 = fdConnectVer != null && fdConnectVer < new Version("10.0.400.0");
                bool pre1100 = fdConnectVer != null && fdConnectVer < new Version("11.0.0.0");

                // Commands are matched by exact, case-sensitive comparison. The first matching
                // branch wins.
                if (cmd == "SELECT_NEXT")
                {
                    targetApp.SelectNext();
                    result = FieldExecutionResult.Handled_UpdateFields;

                } else if(cmd == "SELECT_NEXT_N_TOKENS")
                {
                    // numTokens goes to the app unchanged; no range check is done here.
                    targetApp.SelectNextWord(numTokens);
                    result = FieldExecutionResult.Handled_UpdateFields;

                } else if (cmd == "SELECT_PREV")
                {
                    targetApp.SelectPrevious();
                    result = FieldExecutionResult.Handled_UpdateFields;

                } else if (cmd == "SELECT_PREVIOUS_N_TOKENS")
                {
                    targetApp.SelectPreviousWord(numTokens);
                    result = FieldExecutionResult.Handled_UpdateFields;

                } else if (cmd == "SELECT_NEXT_FIELD" ||
                    cmd == "SELECT_PREVIOUS_FIELD" ||
                    cmd == "SELECT_FIRST_FIELD" ||
                    cmd == "SELECT_LAST_FIELD" ||
                    cmd == "REMOVE_ALL_FIELDS" ||
                    cmd == "SELECT_NEXT_EMPTY_FIELD" ||
                    cmd == "SELECT_PREVIOUS_EMPTY_FIELD" ||
                    cmd == "SELECT_FIRST_EMPTY_FIELD" ||
                    cmd == "SELECT_LAST_EMPTY_FIELD")
                {
                    // With an audio marker the field is not moved now. The move happens later in
                    // AudioMarkerReached for the same command name.
                    if (builtInCommand.UseAudioMarkerForFieldCommands)
                    {
                        var handler = this.AudioMarkerRequested;
                        if (handler != null)
                        {
                            // With no subscriber the command does nothing, but it is still
                            // reported as Handled_NoUpdate.
                            handler(macroExecutionDetails);
                        }

                        // NoUpdate here because the field has not moved yet. AudioMarkerReached
                        // raises UpdateFieldsRequested once it has moved.
                        result = FieldExecutionResult.Handled_NoUpdate;

                    } else {
                        // Immediate path: the same command names AudioMarkerReached handles,
                        // applied to the current target app with a request to update fields.
                        if (cmd == "SELECT_NEXT_FIELD")
                        {
                            targetApp.MoveToNextField();
                            result = FieldExecutionResult.Handled_UpdateFields;

                        } else if (cmd == "SELECT_PREVIOUS_FIELD")
                        {
                            targetApp.MoveToPreviousField();
                            result = FieldExecutionResult.Handled_UpdateFields;

                        } else if (cmd == "SELECT_FIRST_FIELD")
                        {
                            targetApp.MoveToFirstField();
                            result = FieldExecutionResult.Handled_UpdateFields;

                        } else if (cmd == "SELECT_LAST_FIELD")
                        {
                            targetApp.MoveToLastField();
                            result = FieldExecutionResult.Handled_UpdateFields;

                        } else if (cmd == "REMOVE_ALL_FIELDS")
                        {
                            targetApp.RemoveAllFields();
                            result = FieldExecutionResult.Handled_UpdateFields;

                        } else if (cmd == "SELECT_NEXT_EMPTY_FIELD")
                        {
                            targetApp.MoveToNextEmptyField();
                            result = FieldExecutionResult.Handled_UpdateFields;

                        } else if (cmd == "SELECT_PREVIOUS_EMPTY_FIELD")
                        {
                            targetApp.MoveToPreviousEmptyField();
                            result = FieldExecutionResult.Handled_UpdateFields;

                        } else if (cmd == "SELECT_FIRST_EMPTY_FIELD")
                        {
                            targetApp.MoveToFirstEmptyField();
                            result = FieldExecutionResult.Handled_UpdateFields;
                        } else if (cmd == "SELECT_LAST_EMPTY_FIELD")
                        {
                            targetApp.MoveToLastEmptyField();
                            result = FieldExecutionResult.Handled_UpdateFields;
                        }
                    }

                } else if (cmd == "SELECT_CURRENT_SENTENCE")
                {
                    // Sentence, paragraph and whole-text selection commands all ask the caller to
                    // update fields afterwards.
                    targetApp.SelectCurrentSentence();
                    result = FieldExecutionResult.Handled_UpdateFields;

                } else if (cmd == "SELECT_NEXT_SENTENCE")
                {
                    targetApp.SelectNextSentence();
                    result = FieldExecutionResult.Handled_UpdateFields;

                } else if (cmd == "SELECT_PREVIOUS_SENTENCE")
                {
                    targetApp.SelectPreviousSentence();
                    result = FieldExecutionResult.Handled_UpdateFields;

                } else if (cmd == "SELECT_CURRENT_PARAGRAPH")
                {
                    targetApp.SelectCurrentParagraph();
                    result = FieldExecutionResult.Handled_UpdateFields;

                } else if (cmd == "SELECT_NEXT_PARAGRAPH")
                {
                    targetApp.SelectNextParagraph();
                    result = FieldExecutionResult.Handled_UpdateFields;

                } else if (cmd == "SELECT_PREVIOUS_PARAGRAPH")
                {
                    targetApp.SelectPreviousParagraph();
                    result = FieldExecutionResult.Handled_UpdateFields;

                } else if (cmd == "SELECT_ALL")
                {
                    targetApp.SelectAll();
                    result = FieldExecutionResult.Handled_UpdateFields;

                } else if (cmd == "UNSELECT")
                {
                    targetApp.UnselectText();
                    result = FieldExecutionResult.Handled_UpdateFields;

                } else if (cmd == "SCROLL_UP")
                {
                    // The scroll commands report Handled_NoUpdate, so the caller is not asked to
                    // refresh fields.
                    targetApp.ScrollUp();
                    result = FieldExecutionResult.Handled_NoUpdate;

                } else if (cmd == "SCROLL_DOWN")
                {
                    targetApp.ScrollDown();
                    result = FieldExecutionResult.Handled_NoUpdate;

                } else if (cmd == "SCROLL_CARET")
                {
                    targetApp.ScrollCaret();
                    result = FieldExecutionResult.Handled_NoUpdate;

                } else if (cmd == "CURSOR_BEGIN_TEXTREGION")
                {
                    // Only this command and CURSOR_END_TEXTREGION use CommandParameter; it is
                    // forwarded as is, including when null.
                    targetApp.InsertBefore(cmdParam);
                    result = FieldExecutionResult.Handled_UpdateFields;

                } else if (cmd == "CURSOR_END_TEXTREGION")
                {
                    targetApp.InsertAfter(cmdParam);
                    result = FieldExecutionResult.Handled_UpdateFields;

                } else if (cmd == "CURSOR_BEGIN_SENTENCE")
                {
                    targetApp.MoveToBeginningOfSentence();
                    result = FieldExecutionResult.Handled_UpdateFields;

                } else if (cmd == "CURSOR_END_SENTENCE")
                {
                    targetApp.MoveToEndOfSentence();
                    result = FieldExecutionResult.Handled_UpdateFields;

                } else if (cmd == "CURSOR_BEGIN_PARAGRAPH")
                {
                    targetApp.MoveToBeginningOfParagraph();
                    result = FieldExecutionResult.Handled_UpdateFields;

                } else if (cmd == "CURSOR_END_PARAGRAPH")
                {
                    targetApp.MoveToEndOfParagraph();
                    result = FieldExecutionResult.Handled_UpdateFields;

                } else if (cmd == "CURSOR_BEGIN_DOCUMENT")
                {
                    targetApp.MoveToBeginningOfDocument();
                    result = FieldExecutionResult.Handled_UpdateFields;

                } else if (cmd == "CURSOR_END_DOCUMENT")
                {
                    targetApp.MoveToEndOfDocument();
                    result = FieldExecutionResult.Handled_UpdateFields;
                }
                else if (cmd == "UPPERCASE_SELECTION")
                {
                    //If no text selection try to select the last dictated text before executing the processing command
                    if (targetApp.IsRemoteApp && pre1100)
                    {
                        targetApp.UppercaseSelection();
                    }
                    else
                    {
                        // Any failure to save the selection is ignored, so casing still runs; the
                        // later restore may then fail and fall back to unselecting.
                        try { targetApp.SaveCurrentSelection(); } catch { }
                        // Null when there is no history store; otherwise the last text inserted
                        // into this app is looked up as the selection fallback.
                        var lastSelected = _history?.GetLastInsertedText(targetApp, new DictationTextProcessing(null));
                        // When this returns true, the selection saved above is restored after
                        // casing. If restoring throws, the text is simply unselected.
                        bool restoreSelection = targetApp.SelectLastDictationIfNoTextSelected(lastSelected);
                        targetApp.UppercaseSelection();
                        if (restoreSelection)
                        {
                            try { targetApp.SetSavedSelection(); } catch { targetApp.UnselectText(); }
                        }
                    }

                    // Reported as UpdateFields whichever path was taken.
                    result = FieldExecutionResult.Handled_UpdateFields;


                } else if (cmd == "LOWERCASE_SELECTION")
                {
                    //If no text selection try to select the last dictated text before executing the processing command
                    if (targetApp.IsRemoteApp && pre1100)
                    {
                        targetApp.LowercaseSelection();
                    }
                    else
                    {
                        // Same save, select-last-dictation and restore sequence as
                        // UPPERCASE_SELECTION, applying lowercase instead.
                        try { targetApp.SaveCurrentSelection(); } catch { }
                        var lastSelected = _history?.GetLastInsertedText(targetApp, new DictationTextProcessing(null));
                        bool restoreSelection = targetApp.SelectLastDictationIfNoTextSelected(lastSelected);
                        targetApp.LowercaseSelection();
                        if (restoreSelection)
                        {
                            try { targetApp.SetSavedSelection(); } catch { targetApp.UnselectText(); }
                        }
                    }

                    // Reported as UpdateFields whichever path was taken.
                    result = FieldExecutionResult.Handled_UpdateFields;

                }
                else if (cmd == "PROPERCASE_SELECTION")
                {
                    //If no text selection try to select the last dictated text before executing the processing command
                    if (targetApp.IsRemoteApp && pre1100)
                    {
                        targetApp.PropercaseSelection();
                    }
                    else
                    {
                        // Same save, select-last-dictation and restore sequence as
                        // UPPERCASE_SELECTION, applying proper case instead.
                        try { targetApp.SaveCurrentSelection(); } catch { }
                        var lastSelected = _history?.GetLastInsertedText(targetApp, new DictationTextProcessing(null));
                        bool restoreSelection = targetApp.SelectLastDictationIfNoTextSelected(lastSelected);
                        targetApp.PropercaseSelection();
                        if (restoreSelection)
                        {
                            try { targetApp.SetSavedSelection(); } catch { targetApp.UnselectText(); }
                        }
                    }

                    // Reported as UpdateFields whichever path was taken.
                    result = FieldExecutionResult.Handled_UpdateFields;


                }
                else if (cmd == "BOLDFACE_SELECTION")
                {
                    // Records a skip entry in the history before toggling. The snapshot after the
                    // command still runs, because it does not check the command type.
                    SkipHistory(targetApp);
                    targetApp.ToggleBoldOnSelection();
                    // The formatting toggles report NoUpdate, unlike the case changes on the
                    // selection.
                    result = FieldExecutionResult.Handled_NoUpdate;

                } else if (cmd == "ITALICIZE_SELECTION")
                {
                    SkipHistory(targetApp);
                    targetApp.ToggleItalicOnSelection();
                    result = FieldExecutionResult.Handled_NoUpdate;

                } else if (cmd == "UNDERLINE_SELECTION")
                {
                    SkipHistory(targetApp);
                    targetApp.ToggleUnderlineOnSelection();
                    result = FieldExecutionResult.Handled_NoUpdate;

                } else if (cmd == "CUT_SELECTION")
                {
                    // Cut and paste report UpdateFields; copy reports NoUpdate.
                    targetApp.CutSelection();
                    result = FieldExecutionResult.Handled_UpdateFields;

                } else if (cmd == "COPY_SELECTION")
                {
                    targetApp.CopySelection();
                    result = FieldExecutionResult.Handled_NoUpdate;

                } else if (cmd == "PASTE_SELECTION")
                {
                    targetApp.PasteSelection();
                    result = FieldExecutionResult.Handled_UpdateFields;

                } else if (cmd == "DELETE_SELECTION")
                {
                    // Plain delete is used when simple mode is on (it defaults to false) or the
                    // remote connector is older than 10.0.400.0. Because pre1000 is false for
                    // local apps, they use the adjusting delete unless simple mode is set.
                    if (DesktopDictation.Config.AppSettings.Get(SettingKeys.UseSimpleMode, false) || pre1000)
                        targetApp.DeleteSelection();
                    else
                        targetApp.DeleteSelectionAdjustingText();
                    result = FieldExecutionResult.Handled_UpdateFields;
                }
                else if (cmd == "DELETE_NEXT_N_TOKENS")
                {
                    // Word-count deletes pass numTokens straight to the app.
                    targetApp.DeleteNextWord(numTokens);
                    result = FieldExecutionResult.Handled_UpdateFields;

                } else if (cmd == "DELETE_PREVIOUS_N_TOKENS")
                {
                    targetApp.DeletePreviousWord(numTokens);
                    result = FieldExecutionResult.Handled_UpdateFields;

                } else if (cmd == "DELETE_CURRENT_SENTENCE")
                {
                    targetApp.DeleteCurrentSentence();
                    result = FieldExecutionResult.Handled_UpdateFields;

                } else if (cmd == "DELETE_NEXT_SENTENCE")
                {
                    targetApp.DeleteNextSentence();
                    result = FieldExecutionResult.Handled_UpdateFields;

                } else if (cmd == "DELETE_PREVIOUS_SENTENCE")
                {
                    targetApp.DeletePreviousSentence();
                    result = FieldExecutionResult.Handled_UpdateFields;

                } else if (cmd == "DELETE_CURRENT_PARAGRAPH")
                {
                    targetApp.DeleteCurrentParagraph();
                    result = FieldExecutionResult.Handled_UpdateFields;

                } else if (cmd == "DELETE_NEXT_PARAGRAPH")
                {
                    targetApp.DeleteNextParagraph();
                    result = FieldExecutionResult.Handled_UpdateFields;

                } else if (cmd == "DELETE_PREVIOUS_PARAGRAPH")
                {
                    targetApp.DeletePreviousParagraph();
                    result = FieldExecutionResult.Handled_UpdateFields;

                } else if (cmd == "UNDO")
                {
                    // Undo goes through the history store when it applies, otherwise through the
                    // app's own undo. No snapshot is taken afterwards.
                    Undo(targetApp);
                    result = FieldExecutionResult.Handled_UpdateFields;

                } else if (cmd == "REDO")
                {
                   // Throws NotSupportedException when the history store does not apply; the catch
                   // below turns that into Unhandled.
                   Redo(targetApp);
                   result = FieldExecutionResult.Handled_UpdateFields;

                } else if (cmd == "TOGGLE_PARAGRAPH" || cmd == "NEW_LINE")
                {
                    // TOGGLE_PARAGRAPH inserts a carriage return and NEW_LINE a line feed; both go
                    // through the text inserter, not the field API.
                    string text = cmd == "TOGGLE_PARAGRAPH" ? "\r" : "\n";

                    // The second argument is passed as null. The inserter's result is passed on to
                    // TextInserted subscribers, and the command itself reports NoUpdate.
                    var insertResult = _textInserter.InsertText(targetApp, null, text);
                    TextInserted?.Invoke(insertResult);
                    result = FieldExecutionResult.Handled_NoUpdate;

                } else if (cmd == "TAB_KEY")
                {
                    var insertResult = _textInserter.InsertText(targetApp, null, "\t");
                    TextInserted?.Invoke(insertResult);
                    result = FieldExecutionResult.Handled_NoUpdate;

                } else if (cmd == "CAPS_ON")
                {
                    // Caps lock goes through the keyboard, not the target app.
                    _keyboard.SendCapsLockOn();
                    result = FieldExecutionResult.Handled_NoUpdate;

                }
                else if (cmd == "CAPS_OFF")
                {
                    _keyboard.SendCapsLockOff();
                    result = FieldExecutionResult.Handled_NoUpdate;

                } else if (cmd == "EXPLICIT_CAPITALIZE_NEXT_WORD")
                {
                    // Only sets a flag on the target app; what it changes happens in the app when
                    // later text arrives.
                    targetApp.ExplicitAutoCapitalizationEnabled = true;
                    result = FieldExecutionResult.Handled_NoUpdate;

                } else if (cmd == "TEST_COMMAND")
                {
                    // Performs no action, but reports UpdateFields, so the snapshot after the
                    // command still runs.
                    result = FieldExecutionResult.Handled_UpdateFields;
                }
                else if (cmd == "BOLDFACE_NEXT_N_TOKENS")
                {
                    // The word-range formatting commands record a skip entry first, like the
                    // selection formatting commands.
                    SkipHistory(targetApp);
                    targetApp.BoldNextWord(numTokens);
                    result = FieldExecutionResult.Handled_NoUpdate;

                }
                else if (cmd == "BOLDFACE_PREVIOUS_N_TOKENS")
                {
                    SkipHistory(targetApp);
                    targetApp.BoldPreviousWord(numTokens);
                    result = FieldExecutionResult.Handled_NoUpdate;

                }
                else if (cmd == "ITALICIZE_NEXT_N_TOKENS")
                {
                    SkipHistory(targetApp);
                    targetApp.ItalicizeNextWord(numTokens);
                    result = FieldExecutionResult.Handled_NoUpdate;

                }
                else if (cmd == "ITALICIZE_PREVIOUS_N_TOKENS")
                {
                    SkipHistory(targetApp);
                    targetApp.ItalicizePreviousWord(numTokens);
                    result = FieldExecutionResult.Handled_NoUpdate;

                }
                else if (cmd == "UNDERLINE_NEXT_N_TOKENS")
                {
                    SkipHistory(targetApp);
                    targetApp.UnderlineNextWord(numTokens);
                    result = FieldExecutionResult.Handled_NoUpdate;

                }
                else if (cmd == "UNDERLINE_PREVIOUS_N_TOKENS")
                {
                    SkipHistory(targetApp);
                    targetApp.UnderlinePreviousWord(numTokens);
                    result = FieldExecutionResult.Handled_NoUpdate;

                }
                else if (cmd == "LOWERCASE_NEXT_N_TOKENS")
                {
                    // The word-range case changes record no skip entry, unlike the formatting
                    // commands, and report NoUpdate.
                    targetApp.LowercaseNextWord(numTokens);
                    result = FieldExecutionResult.Handled_NoUpdate;
                }
                else if (cmd == "LOWERCASE_PREVIOUS_N_TOKENS")
                {
                    targetApp.LowercasePreviousWord(numTokens);
                    result = FieldExecutionResult.Handled_NoUpdate;
                }
                else if (cmd == "UPPERCASE_NEXT_N_TOKENS")
                {
                    targetApp.UppercaseNextWord(numTokens);
                    result = FieldExecutionResult.Handled_NoUpdate;
                }
                else if (cmd == "UPPERCASE_PREVIOUS_N_TOKENS")
                {
                    targetApp.UppercasePreviousWord(numTokens);
                    result = FieldExecutionResult.Handled_NoUpdate;
                }
                else if (cmd == "PROPERCASE_NEXT_N_TOKENS")
                {
                    targetApp.PropercaseNextWord(numTokens);
                    result = FieldExecutionResult.Handled_NoUpdate;
                }
                else if (cmd == "PROPERCASE_PREVIOUS_N_TOKENS")
                {
                    targetApp.PropercasePreviousWord(numTokens);
                    result = FieldExecutionResult.Handled_NoUpdate;
                }
                else if (cmd == "TOGGLE_CASE")
                {
                    // Reports NoUpdate, like the word-range case changes.
                    targetApp.ToggleCase();
                    result = FieldExecutionResult.Handled_NoUpdate;

                } else
                {
                    // Unknown commands return at once, so no snapshot is taken afterwards, though
                    // the snapshot before the command has already been committed.
                    return FieldExecutionResult.Unhandled;
                }
            }
            catch (NotSupportedException)
            {
                // Commands the app rejects directly become Unhandled, without logging and without
                // a snapshot afterwards.
                return FieldExecutionResult.Unhandled;
            }
            catch (TimeoutException ex)
            {
                // Timeouts are logged as warnings and reported as handled rather than failed, and
                // no snapshot is taken afterwards.
                _log.Warn(ex);
                return FieldExecutionResult.Handled_NoUpdate;
            }
            catch (Exception ex)
            {
                // A NotSupportedException wrapped exactly one level deep is also reported as
                // Unhandled; deeper nesting is not inspected.
                if (ex.InnerException is NotSupportedException)
                {
                    return FieldExecutionResult.Unhandled;
                }
                // Any other error is logged and reported as Failed, without a snapshot afterwards.
                _log.Error(ex);
                return FieldExecutionResult.Failed;
            }

            // Only successful commands reach here. Undo and redo are excluded so that their own
            // result is not recorded as a new commit.
            if (cmd != "UNDO" && cmd != "REDO")
            {
                // This checks only that the history store exists, not ShouldUseHistoryStore, so it
                // runs even when the snapshot before the command was skipped. It is outside the
                // try, so a failure to read the text reaches the caller.
                _history?.Commit(targetApp, targetApp.GetAllText());
            }

            return result;
        }

        /// <summary>
        /// Second half of a deferred field command: performs the move on the app remembered by the
        /// latest Execute call.
        /// </summary>
        public void AudioMarkerReached(MacroExecutionDetails macroExecutionDetails)
        {
            if (macroExecutionDetails == null)
            {
                // A null argument is rejected with ArgumentException rather than
                // ArgumentNullException.
                throw new ArgumentException("macroExecutionDetails");
            }

            string cmd = macroExecutionDetails.CommandName;
            // Used only in log messages.
            string markerId = macroExecutionDetails.ToString();

            // A marker that arrives before any Execute call is logged and ignored;
            // UpdateFieldsRequested is not raised.
            if (_mostRecentTargetApp == null)
            {
                _log.Info("Skipping markerId=" + markerId + " since there isn't a recent target app");
                return;
            }

            _log.Info("markerId=" + markerId);

            try
            {
                // Command names outside this list perform no move but still reach the
                // UpdateFieldsRequested raise below.
                if (cmd == "SELECT_NEXT_FIELD"){
                    _mostRecentTargetApp.MoveToNextField();
                } else if (cmd == "SELECT_PREVIOUS_FIELD") {
                    _mostRecentTargetApp.MoveToPreviousField();
                } else if (cmd == "SELECT_FIRST_FIELD") {
                    _mostRecentTargetApp.MoveToFirstField();
                } else if (cmd == "SELECT_LAST_FIELD") {
                    _mostRecentTargetApp.MoveToLastField();
                } else if (cmd == "REMOVE_ALL_FIELDS") {
                    _mostRecentTargetApp.RemoveAllFields();
                } else if (cmd == "SELECT_NEXT_EMPTY_FIELD") {
                    _mostRecentTargetApp.MoveToNextEmptyField();
                } else if (cmd == "SELECT_PREVIOUS_EMPTY_FIELD") {
                    _mostRecentTargetApp.MoveToPreviousEmptyField();
                } else if (cmd == "SELECT_FIRST_EMPTY_FIELD") {
                    _mostRecentTargetApp.MoveToFirstEmptyField();
                } else if (cmd == "SELECT_LAST_EMPTY_FIELD") {
                    _mostRecentTargetApp.MoveToLastEmptyField();
                }

                // No history snapshot is taken on this path. Exceptions from the move or from
                // subscribers are logged and not rethrown.
                var handler = this.UpdateFieldsRequested;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }

            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }

        /// <summary>
        /// Get the connect version from the target app
        /// </summary>
        protected virtual Version GetConnectorVersion(IApplicationTextField targetApp)
        {
            // Only remote apps have a connector version. It is looked up by the dictation app
            // window, and null results from the lookup pass straight through.
            if (targetApp.IsRemoteApp)
            {
                var remoteApp = RemoteAppManager.GetRemoteApp(this._textFieldMonitor.DictationAppWin);
                return remoteApp?.FDConnectVersion;
            }
            return null;
        }

        /// <summary>
        /// Executes an undo action by using language service's history store or by calling the undo method on the app if history store is not enabled
        /// </summary>
        protected virtual void Undo(IApplicationTextField targetApp)
        {
            // The history store replays its snapshots when it applies; otherwise the app's own
            // undo runs.
            if (this.ShouldUseHistoryStore(targetApp))
            {
                this._history.Undo(targetApp);
            }
            else
            {
                targetApp.Undo();
            }
        }

        /// <summary>
        /// Executes a redo action using language service's history store as return value is not supported by app implementation
        /// </summary>
        protected virtual void Redo(IApplicationTextField targetApp)
        {
            // Redo is possible only through the history store.
            if (this.ShouldUseHistoryStore(targetApp))
            {
                this._history.Redo(targetApp);
            }
            else
            {
                // Execute catches this and reports Unhandled.
                throw new NotSupportedException("Redo is not supported when app specific undo is true");
            }
        }

        public bool ShouldUseHistoryStore(IApplicationTextField targetApp)
        {
            // Without a history store nothing history-related runs, and undo uses the app's own
            // implementation.
            if (this._history == null)
            {
                return false;
            }
            // With a store present, the static HistoryStore check for this app decides.
            return HistoryStore.ShouldUseHistoryStore(targetApp);
        }

        private void SkipHistory(IApplicationTextField targetApp)
        {
            // Nothing is recorded when the history store does not apply to this app.
            if (!this.ShouldUseHistoryStore(targetApp))
            {
                return;
            }

            // Records a skip entry with a fixed reason instead of a text snapshot.
            this._history.SkipCommit(targetApp, "Undo for format is not currently supported");
        }

        private void CommitHistory(IApplicationTextField targetApp)
        {
            // Snapshots only when the history store applies to this app.
            if (!this.ShouldUseHistoryStore(targetApp))
            {
                return;
            }
            // Commits the app's full current text as one snapshot.
            this._history.Commit(targetApp, targetApp.GetAllText());
        }
    }
}
