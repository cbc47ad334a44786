/*
 * Execute maps a recognized command id onto one of three kinds of call. Most ids go to the speech
 * control's execCommand with a string. A few go to IApplicationAME methods. Four token-count ids
 * go to execCommand2 with a count. SetApplication must supply both objects first, otherwise every
 * call returns Unhandled. Success returns Handled_UpdateFields, and unknown ids or a
 * NotSupportedException return Unhandled. Any other exception returns Failed.
 */
using System;
using System.Reflection;
using DesktopDictation.DictationTarget;
using Interop.AnyModalCaptureCLR;
using log4net;

namespace ApplicationControl.Core.DictationTarget
{
    /// <summary>
    /// This class is a holder of a switch statement on capture verbs,
    /// mapping each recognized command onto the AME command set.
    /// </summary>
    public class FieldExecutorAME
    {
        /// <summary>
        /// A single logger is shared by all instances, keyed by the declaring type, which is found
        /// through reflection.
        /// </summary>
        static readonly ILog _log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Both fields are set together by SetApplication. If either is null, Execute returns
        /// Unhandled before trying anything.
        /// </summary>
        IAmeSpeechControl _ameSpeechControl;
        IApplicationAME _ame;

        /// <summary>
        /// This can be called again to rebind to another application. Passing null for either
        /// argument disables execution.
        /// </summary>
        public void SetApplication(IApplicationAME ame, IAmeSpeechControl ameSpeechControl)
        {
            _ame = ame;
            _ameSpeechControl = ameSpeechControl;
        }

        /// <summary>
        /// numTokens is read only by the four N_TOKENS cases and is ignored for every other id.
        /// </summary>
        public FieldExecutionResult Execute(string id, int numTokens)
        {
            if (null == _ame || null == _ameSpeechControl)
            {
                return FieldExecutionResult.Unhandled;
            }

            try {
                // Every id is logged at Info level, including ids that end up unhandled.
                _log.Info("processing " + id);
                switch (id)
                {
                    case "SELECT_NEXT":
                        _ameSpeechControl.execCommand("SELECT_NEXT");
                        break;

                    case "SELECT_PREV":
                        _ameSpeechControl.execCommand("SELECT_PREV");
                        break;

                    // Most ids are passed through unchanged, but the four field-navigation ids are
                    // renamed. For example, SELECT_NEXT_FIELD is sent as "NEXT_FIELD" and
                    // SELECT_PREVIOUS_FIELD as "PREV_FIELD".
                    case "SELECT_NEXT_FIELD":
                        _ameSpeechControl.execCommand("NEXT_FIELD");
                        break;

                    case "SELECT_PREVIOUS_FIELD":
                        _ameSpeechControl.execCommand("PREV_FIELD");
                        break;

                    case "SELECT_FIRST_FIELD":
                        _ameSpeechControl.execCommand("FIRST_FIELD");
                        break;

                    case "SELECT_LAST_FIELD":
                        _ameSpeechControl.execCommand("LAST_FIELD");
                        break;

                    case "SELECT_CURRENT_SENTENCE":
                        _ameSpeechControl.execCommand("SELECT_CURRENT_SENTENCE");
                        break;

                    case "SELECT_NEXT_SENTENCE":
                        _ameSpeechControl.execCommand("SELECT_NEXT_SENTENCE");
                        break;

                    case "SELECT_PREVIOUS_SENTENCE":
                        _ameSpeechControl.execCommand("SELECT_PREVIOUS_SENTENCE");
                        break;

                    case "SELECT_CURRENT_PARAGRAPH":
                        _ameSpeechControl.execCommand("SELECT_CURRENT_PARAGRAPH");
                        break;

                    case "SELECT_NEXT_PARAGRAPH":
                        _ameSpeechControl.execCommand("SELECT_NEXT_PARAGRAPH");
                        break;

                    case "SELECT_PREVIOUS_PARAGRAPH":
                        _ameSpeechControl.execCommand("SELECT_PREVIOUS_PARAGRAPH");
                        break;

                    case "SELECT_ALL":
                        _ameSpeechControl.execCommand("SELECT_ALL");
                        break;

                    case "UNSELECT":
                        _ameSpeechControl.execCommand("UNSELECT");
                        break;

                    case "SCROLL_UP":
                        _ameSpeechControl.execCommand("SCROLL_UP");
                        break;

                    case "SCROLL_DOWN":
                        _ameSpeechControl.execCommand("SCROLL_DOWN");
                        break;

                    case "CURSOR_BEGIN_SENTENCE":
                        _ameSpeechControl.execCommand("CURSOR_BEGIN_SENTENCE");
                        break;

                    case "CURSOR_END_SENTENCE":
                        _ameSpeechControl.execCommand("CURSOR_END_SENTENCE");
                        break;

                    case "CURSOR_BEGIN_PARAGRAPH":
                        _ameSpeechControl.execCommand("CURSOR_BEGIN_PARAGRAPH");
                        break;

                    case "CURSOR_END_PARAGRAPH":
                        _ameSpeechControl.execCommand("CURSOR_END_PARAGRAPH");
                        break;

                    case "CURSOR_BEGIN_DOCUMENT":
                        _ameSpeechControl.execCommand("CURSOR_BEGIN_DOCUMENT");
                        break;

                    case "CURSOR_END_DOCUMENT":
                        _ameSpeechControl.execCommand("CURSOR_END_DOCUMENT");
                        break;

                    case "UPPERCASE_SELECTION":
                        _ameSpeechControl.execCommand("UPPERCASE_SELECTION");
                        break;

                    case "LOWERCASE_SELECTION":
                        _ameSpeechControl.execCommand("LOWERCASE_SELECTION");
                        break;

                    case "BOLDFACE_SELECTION":
                        _ameSpeechControl.execCommand("BOLDFACE_SELECTION");
                        break;

                    case "ITALICIZE_SELECTION":
                        _ameSpeechControl.execCommand("ITALICIZE_SELECTION");
                        break;

                    case "UNDERLINE_SELECTION":
                        _ameSpeechControl.execCommand("UNDERLINE_SELECTION");
                        break;

                    case "DELETE_SELECTION":
                        _ameSpeechControl.execCommand("DELETE_SELECTION");
                        break;

                    case "DELETE_CURRENT_SENTENCE":
                        _ameSpeechControl.execCommand("DELETE_CURRENT_SENTENCE");
                        break;

                    case "DELETE_NEXT_SENTENCE":
                        _ameSpeechControl.execCommand("DELETE_NEXT_SENTENCE");
                        break;

                    case "DELETE_PREVIOUS_SENTENCE":
                        _ameSpeechControl.execCommand("DELETE_PREVIOUS_SENTENCE");
                        break;

                    case "DELETE_CURRENT_PARAGRAPH":
                        _ameSpeechControl.execCommand("DELETE_CURRENT_PARAGRAPH");
                        break;

                    case "DELETE_NEXT_PARAGRAPH":
                        _ameSpeechControl.execCommand("DELETE_NEXT_PARAGRAPH");
                        break;

                    case "DELETE_PREVIOUS_PARAGRAPH":
                        _ameSpeechControl.execCommand("DELETE_PREVIOUS_PARAGRAPH");
                        break;

                    case "UNDO":
                        _ameSpeechControl.execCommand("UNDO");
                        break;

                    // TOGGLE_PARAGRAPH and NEW_LINE bypass execCommand and call the application
                    // interface directly.
                    case "TOGGLE_PARAGRAPH":
                        _ame.InsertParagraph();
                        break;

                    case "NEW_LINE":
                        _ame.InsertNewLine();
                        break;

                    case "CAPS_ON":
                        _ameSpeechControl.execCommand("CAPS_ON");
                        break;

                    case "CAPS_OFF":
                        _ameSpeechControl.execCommand("CAPS_OFF");
                        break;

                    // The case-change, clipboard and field-removal commands go straight to
                    // IApplicationAME methods.
                    case "PROPERCASE_SELECTION":
                        _ame.PropercaseSelection();
                        break;

                    case "CUT_SELECTION":
                        _ame.CutSelection();
                        break;

                    case "COPY_SELECTION":
                        _ame.CopySelection();
                        break;

                    case "PASTE_SELECTION":
                        _ame.PasteSelection();
                        break;

                    case "REMOVE_ALL_FIELDS":
                        _ame.RemoveAllFields();
                        break;

                    // These four ids forward the id itself together with the count. For example,
                    // "DELETE_NEXT_N_TOKENS" with numTokens 3 becomes
                    // execCommand2("DELETE_NEXT_N_TOKENS", 3).
                    case "SELECT_NEXT_N_TOKENS":
                    case "SELECT_PREVIOUS_N_TOKENS":
                    case "DELETE_NEXT_N_TOKENS":
                    case "DELETE_PREVIOUS_N_TOKENS":
                        _ameSpeechControl.execCommand2(id, numTokens);
                        break;

                    default:
                        // Returning here skips the success return below, so an unknown id is never
                        // reported as handled.
                        return FieldExecutionResult.Unhandled;
                }

                // This is reached only when a case finished without throwing. Every recognized id
                // asks the caller to update fields.
                return FieldExecutionResult.Handled_UpdateFields;
            }
            catch (NotSupportedException notsupported) {
                _log.Error(notsupported);
            }
            catch (Exception ex) {
                _log.Error(ex);

                // Failed also sets Handled and MustUpdateFields, so callers treat the command as
                // consumed.
                return FieldExecutionResult.Failed;
            }

            // Only the NotSupportedException path reaches this return.
            return FieldExecutionResult.Unhandled;
        }
    }
}
