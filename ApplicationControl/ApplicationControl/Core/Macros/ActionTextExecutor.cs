/*
 * Inserts a macro's text into the active application, chosen by the action's format: as RTF plus a
 * plain copy through the clipboard, or as plain text through TransferText. Plain text gets CRLF
 * line endings, variable values, bullet replacement, caps-lock upper-casing and boundary
 * adjustment; RTF loses a trailing \par and gets variable values. After insertion, word and
 * character counts go out as JSON through AddRalEventEntry. The header prepares the text again on
 * its own to log it.
 */
using System.Reflection;
using ApplicationControl.Core.ActivityLog;
using ApplicationInterfaceLib.Core;
using ApplicationInterfaceLib.Core.Macros;
using DesktopDictation.Config;
using DesktopDictation.DictationTarget;
using log4net;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ApplicationControl.Core.Macros
{
    public class ActionTextExecutor : ActionBaseExecutor
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public delegate void AddRalEventEntryHandler(string key, string value);

        public event AddRalEventEntryHandler AddRalEventEntry;

        private readonly ActionText _textAction;
        private readonly IApplicationTextFieldMonitor _textFieldMonitor;
        private readonly IKeyboard _keyboard;

        public ActionTextExecutor(ActionText textAction, IApplicationTextFieldMonitor textFieldMonitor, IKeyboard keyboard, IActivityLogCollector activityLog, Dictionary<string, string> variables) : base(textAction, activityLog, variables, false)
        {
            _textAction = textAction;
            _textFieldMonitor = textFieldMonitor;
            _keyboard = keyboard;
        }

        protected override void DoPlay()
        {
            // Uses the monitor handed to Play; a missing target logs an error and returns without
            // throwing, so a sequence carries on to the next step.
            var target = _applicationTextFieldMonitor.GetActiveApp();
            if (target == null)
            {
                _log.Warn("target is null...Debug.");
                _activityLog.AppendLine("ActivityLog.Log.Error", "Could not identify target");
                return;
            }

            // A format that is neither Rtf nor PlainText falls back to PlainText when it is set;
            // otherwise only an error line is logged and nothing is inserted.
            if (_textAction.Format == ActionText.FormatType.Rtf)
            {
                _log.Info("Executing RTF action");
                InsertDynamic(target);
            }
            else if (_textAction.Format == ActionText.FormatType.PlainText)
            {
                _log.Info("Executing Plain Text action");
                InsertPlain(target);
            }
            else if (string.IsNullOrEmpty(_textAction.PlainText))
            {
                _log.Info($"Executing Unknown action and there's no Plain Text to fall back on.  enum value: {_textAction.UnknownFormatType}");
                _activityLog.AppendLine("ActivityLog.Log.Error", "Fell back to Plain text but none was set");
            }
            else
            {
                _log.Info($"Executing Unknown action and falling back to Plain Text.  enum value: {_textAction.UnknownFormatType}");
                InsertPlain(target);
            }
        }

        protected override void DoAddHeader()
        {
            var target = _applicationTextFieldMonitor.GetActiveApp();
            if (target == null)
            {
                return;
            }

            if (_textAction.Format == ActionText.FormatType.Rtf)
            {
                _activityLog.AppendLine("ActivityLog.Log.Action.InsertTextRtf");
                string actionRtfText = PrepareRtfText(_textAction.RtfText);
                _activityLog.AppendLine(null, "\"" + actionRtfText + "\"");
            }
            else
            {
                _activityLog.AppendLine("ActivityLog.Log.Action.InsertText");
                string actionText = PreparePlainText(target);
                _activityLog.AppendLine(null, "\"" + actionText + "\"");
            }
        }

        private void InsertDynamic(IApplicationTextField target)
        {
            string actionText = PreparePlainText(target);
            string actionRtfText = PrepareRtfText(_textAction.RtfText);
            // The prepared plain text and RTF go into one clipboard payload; the counts logged
            // afterwards come from the plain text.
            target.InsertClipboard(new CompressedClipboardData(actionText, actionRtfText, null));

            _log.Info("Inserted text - Original: \"" + _textAction.RtfText + "\" | Adjusted: \"" + actionRtfText + "\"");

            //Write text word count and character count to RAL events
            WriteWordAndCharCountToRAL(actionText);

            _activityLog.AppendLine("ActivityLog.Log.CompleteHeader");
            _activityLog.AppendLine();
        }

        private void InsertPlain(IApplicationTextField target)
        {
            string actionText = PreparePlainText(target);

            target.ExplicitAutoCapitalizationEnabled = false;

            target.TransferText(actionText);

            _log.Info("Inserted text - Original: \"" + _textAction.PlainText + "\" | Adjusted: \"" + actionText + "\"");
            //Write text word count and character count to RAL events
            WriteWordAndCharCountToRAL(actionText);

            _activityLog.AppendLine("ActivityLog.Log.CompleteHeader");
            _activityLog.AppendLine();
        }

        private string PreparePlainText(IApplicationTextField target)
        {
            string actionText = _textAction.PlainText;

            // Line endings become CRLF only when the text has none yet: 'a\rb' and 'a\nb' both
            // become 'a\r\nb'; text with a bare CR takes the CR branch, and any LF in it stays as
            // is. Text that already has one CRLF is left alone, even if it mixes other endings.
            if (!actionText.Contains("\r\n"))
            {
                if (actionText.Contains("\r"))
                {
                    actionText = actionText.Replace("\r", "\r\n");
                }
                else if (actionText.Contains("\n"))
                {
                    actionText = actionText.Replace("\n", "\r\n");
                }
            }

            actionText = InjectVariableValuesIntoMacroText(actionText);

            // Bullet characters are swapped for the ReplaceBulletChar setting only when it is
            // non-empty.
            string replacement = AppSettings.Get(SettingKeys.ReplaceBulletChar, string.Empty);
            if (!string.IsNullOrEmpty(replacement))
            {
                actionText = actionText.Replace("•", replacement);
            }

            // The text is upper-cased when caps lock is on; only the plain-text form is affected,
            // not the RTF.
            if (_keyboard.IsCapsLockOn())
            {
                actionText = actionText.ToUpper();
            }

            new DictationTextProcessing(null).AdjustTextBoundaries(target, ref actionText);

            return actionText;
        }

        private string PrepareRtfText(string macroRtf)
        {
            //Strip trailing '\par' to prevent extra blank line at end of text
            int ind = macroRtf.LastIndexOf("\\par\r\n}");
            // Only a '\par' followed by CRLF and the closing brace is removed, and only when found
            // after position 0; for example '{\rtf1 Hi\par\r\n}' becomes '{\rtf1 Hi}'.
            if (ind > 0)
            {
                macroRtf = macroRtf.Substring(0, ind) + "}";
            }
            return InjectVariableValuesIntoMacroText(macroRtf);
        }

        /// <summary>
        /// Each variable replaces every '&lt;key&gt;' occurrence, in dictionary order; a value that
        /// itself contains '&lt;other&gt;' can be replaced again by a later key. Example: {Name:
        /// Ann} turns 'Hi &lt;Name&gt;' into 'Hi Ann'.
        /// </summary>
        private string InjectVariableValuesIntoMacroText(string macroText)
        {
            string actionText = macroText;
            if (_variables != null && _variables.Count > 0)
            {
                foreach (KeyValuePair<string, string> kvp in _variables)
                {
                    string searchTerm = "<" + kvp.Key + ">";
                    if (actionText.Contains(searchTerm))
                    {
                        actionText = actionText.Replace(searchTerm, kvp.Value);
                    }
                }
            }
            return actionText;
        }
        /// <summary>
        /// Words are counted by splitting on spaces, CR and LF with empty parts dropped, so 'a
        /// b\r\nc' gives 3 words and 7 characters. Editor is the process name of the active app at
        /// that moment, read through the constructor's monitor.
        /// </summary>
        private void WriteWordAndCharCountToRAL(string macroText)
        {
            char[] delimiters = new char[] {' ', '\r', '\n' };
            var ral = new Dictionary<string, object>
            {
                { "DictatedText", DictatedText},
                { "Editor", _textFieldMonitor.GetActiveApp().AppWindowData.ProcessName},
                { "InsertedTextWordCount", macroText.Split(delimiters, StringSplitOptions.RemoveEmptyEntries).Length},
                { "InsertedTextCharCount", macroText.Length }
            };

            var jsonRal = JsonConvert.SerializeObject(ral);

            // The event key is MacroTextInserted and the value is the serialized dictionary; with
            // no subscribers nothing is sent.
            AddRalEventEntry?.Invoke("MacroTextInserted", jsonRal);
        }
    }
}
