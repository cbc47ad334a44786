/*
 * Drives a text field inside a browser page through a web socket server. Each operation is a
 * dictionary message naming a command and the control id, and the reply dictionary carries a
 * result or a request to fall back to keystrokes. GetInstance asks the server for the focused
 * control in the window's process and builds an instance only when one is found; otherwise it
 * returns null. The constructor fetches a tab id once, and every later message goes through
 * SendMessage, which adds that tab id and turns unsupported or failed replies into exceptions.
 * Clipboard, formatting, undo and scroll commands press keys through the keyboard object when the
 * reply sets sendKeysFromFD, and only while the window has focus.
 */
namespace ApplicationControl.Core
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Reflection;
    using ApplicationInterfaceLib.Core;
    using DesktopDictation.Config;
    using DesktopDictation.DictationTarget;
    using DesktopDictation.InsertTextAlternative;
    using log4net;

    /// <summary>
    /// Every message from an instance targets the control id and tab id captured at creation, even
    /// after focus moves elsewhere in the page.
    /// </summary>
    public class TextControlWebSocket : ITextControl
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IAppWindow _appWin;
        private readonly IKeyboard _keyboard;
        /// <summary>
        /// Id of the control inside the page, sent as controlId with every command and fixed for
        /// the instance's lifetime.
        /// </summary>
        private readonly string _controlId;
        private readonly string _tabId;
        private readonly IWebSocketServer _webSocketServer;
        private readonly IKeySender _keySender;
        /// <summary>
        /// Key of the procedure in progress. It is Guid.Empty when none is running, is set by
        /// StartProcedure, and is cleared only by StopProcedure with the matching key.
        /// </summary>
        private Guid _procGuid;
        /// <summary>
        /// Insertion method named by the page for this control. When non-empty it takes precedence
        /// over the WebExtensionInsertTextImpl setting, both in the constructor and in InsertText.
        /// </summary>
        private string _overrideTextInsertionMethod = null;

        // =========================== Static method to create instance ============================
        public static ITextControl GetInstance(IAppWindow appWin, IWebSocketServer webSocketServer, IKeyboard keyboard, IKeySender keySender)
        {
            try
            {
                if (appWin == null || !appWin.IsValid())
                {
                    return null;
                }

                // Readiness is checked per window before any message is sent, so a process whose
                // server side is not ready yields null without a request.
                if (!webSocketServer.IsReady(appWin.AppWindowData))
                {
                    _log.Info(string.Format("handle={0} web socket server for procId={1} isn't ready", appWin.WindowHandle, appWin.GetProcessId()));
                    return null; // doesn't throw exception so textfield assessor can fallback to other options
                }

                bool isAthena, isOncoEMR;
                string ovrTxtInsertMeth;
                
                // The page flags and the override method captured here stay fixed for the whole
                // life of the new instance.
                string controlId = GetFocusedTextControl(
                    new IntPtr(appWin.GetProcessId()), webSocketServer, out isAthena, out isOncoEMR, out ovrTxtInsertMeth);
                if (string.IsNullOrEmpty(controlId))
                {
                    _log.Info(string.Format("handle={0} procId={1} no focused text control", appWin.WindowHandle, appWin.GetProcessId()));
                    return null; // doesn't throw exception so textfield assessor can fallback to other options
                }

                return new TextControlWebSocket(appWin, controlId, webSocketServer, keyboard, keySender, isAthena, isOncoEMR, ovrTxtInsertMeth);
            }
            catch (Exception le)
            {
                _log.Error(le);
                return null; // doesn't throw exception so textfield assessor can fallback to other options
            }
        }

        // =========================== Static methods to help create instance ============================
        public static string GetFocusedTextControl(IntPtr procId, IWebSocketServer webSocketServer, out bool isAthena, out bool isOncoEMR, out string overrideMethod,
                                                   bool disableExtensionLogging = false)
        {
            isAthena = false;
            isOncoEMR = false;
            overrideMethod = string.Empty;

            // disableLogging travels inside the message, so callers such as
            // TryGetFocusedTextControl can ask the page side not to log this request.
            var response = webSocketServer.SendMessage(procId, new Dictionary<string, object>
                { { "msg", "GetFocusedControlId" }, { "disableLogging", disableExtensionLogging } }, true);
            if (response == null)
            {
                return null;
            }

            // If the success or focusedControlId key is missing, the indexer throws
            // KeyNotFoundException, and a value of the wrong type throws InvalidCastException.
            // GetInstance and TryGetFocusedTextControl both catch these and return null.
            if (!(bool)response["success"])
            {
                string errorMessage = (string)response["errorMessage"];
                return null;
            }

            string controlId = (string)response["focusedControlId"];
            if (string.IsNullOrEmpty(controlId))
            {
                return null;
            }

            // The page flags are optional in the reply, and absent keys leave them false.
            if (response.ContainsKey("isAthena"))
            {
                isAthena = (bool)response["isAthena"];
            }
            if (response.ContainsKey("isOncoEMR"))
            {
                isOncoEMR = (bool)response["isOncoEMR"];
            }
            if (response.ContainsKey("overrideInsertionMethod"))
            {
                // The as cast turns a non-string value into null, which replaces the empty-string
                // default. The constructor and InsertText test it with string.IsNullOrEmpty, so
                // null and empty behave alike.
                overrideMethod = response["overrideInsertionMethod"] as string;
            }

            return controlId;
        }

        /// <summary>
        /// Performs the same lookup but discards the page flags, and turns any exception into null
        /// so the method can serve as a quiet probe.
        /// </summary>
        public static string TryGetFocusedTextControl(IntPtr procId, IWebSocketServer webSocketServer, bool disableExtensionLogging = false)
        {
            try
            {
                bool isAthena, isOncoEMR;
                string ovrTxtInsertMeth;

                return GetFocusedTextControl(procId, webSocketServer, out isAthena, out isOncoEMR, out ovrTxtInsertMeth, disableExtensionLogging);
            }
            catch
            {
                return null;
            }
        }
        // =================================================================================

        protected TextControlWebSocket(IAppWindow appWin, string controlId, IWebSocketServer webSocketServer, IKeyboard keyboard, IKeySender keySender,
                                       bool isAthena = false, bool isOncoEMR = false, string ovrTxtInsertMeth = null)
        {
            _appWin = appWin;
            _controlId = controlId;
            _webSocketServer = webSocketServer;
            // Must come after the _appWin and _webSocketServer assignments, because GetTabId goes
            // through SendMessage, which uses ProcId and the server. _tabId is still null during
            // that call, so the GetTabId message carries no tabId key.
            _tabId = GetTabId();
            _keyboard = keyboard;
            _keySender = keySender;
            _overrideTextInsertionMethod = ovrTxtInsertMeth;

            _log.Info(string.Format("appWin={0} id={1}", _appWin, Id));

            IsAthena = isAthena;
            IsOncoEMR = isOncoEMR;

            IsSupported = true; // this shouldn't be used
            // Screen scraping depends on having a tab id. If GetTabId failed and returned empty,
            // scraping is off and Id falls back to the bare control id.
            IsScreenScrapingEnabled = !string.IsNullOrEmpty(_tabId);
            IsTargetWindowSupported = false; // just a formality, this shouldn't be used
            IgnoreUnchangedFocus = false; // can react if focused control changed programmatically
            // Text is inserted through keystrokes whenever the configured implementation is
            // anything other than Extension, for example Clipboard or AutoIt. A non-empty page
            // override replaces the setting below.
            IsSendKeysUsedToInsertText = AppSettings.Get(SettingKeys.WebExtensionInsertTextImpl, "Extension") != "Extension";
            if (!string.IsNullOrEmpty(_overrideTextInsertionMethod))
            {
                IsSendKeysUsedToInsertText = (_overrideTextInsertionMethod != "Extension");
            }
            IsCorrectionBox = false;
            IsSpeechBox = false;
            IsFdUndoUsed = Usage.None;

            // InsertText maps both CRLF and lone CR to this marker, so no carriage return reaches
            // the control.
            ParagraphMarker = "\n";  // default paragraph marker
        }

        /// <summary>
        /// Read from the window on every access; SendMessage uses it to address the process.
        /// </summary>
        public IntPtr ProcId { get { return new IntPtr(_appWin.GetProcessId()); } }
        /// <summary>
        /// Example: tab id 7 and control id c1 give 7/c1, and with no tab id the result is just c1.
        /// Within this class the value is only logged.
        /// </summary>
        public string Id { get { return string.IsNullOrEmpty(_tabId) ? _controlId : _tabId + "/" + _controlId; } }
        public bool IsSupported { get; private set; }
        /// <summary>
        /// Always true, because FormatText handles each of the three flags.
        /// </summary>
        public bool CanBoldItalicUnderline { get { return true; } }
        public bool IsScreenScrapingEnabled { get; private set; }
        public bool IsTargetWindowSupported { get; private set; }
        public bool IgnoreUnchangedFocus { get; private set; }
        public bool IsSendKeysUsedToInsertText { get; private set; }
        public bool IsCorrectionBox { get; private set; }
        public bool IsSpeechBox { get; private set; }
        /// <summary>
        /// Has a public setter, while StartProcedure and StopProcedure change it together with
        /// _procGuid.
        /// </summary>
        public bool IsProcedureInProgress { get; set; }
        /// <summary>
        /// Fixed at Usage.None by the constructor, since the property has no setter.
        /// </summary>
        public Usage IsFdUndoUsed { get; }
        public bool IsTeEdit { get { return false; } }
        public bool IsAthena { get; }
        public bool IsOncoEMR { get; }

        public string ParagraphMarker { get; private set; }
        public int NumNewLinesAfterParagraph { get; set; }
        public int NumSpacesAfterSentence { get; set; }
        public int NumSpacesAfterListItem { get; set; }

        /// <summary>
        /// Any failure, such as an error reply or a missing tabId key, gives an empty string
        /// instead of an exception, so building an instance does not fail at this step.
        /// </summary>
        private string GetTabId()
        {
            try
            {
                return (string)SendMessage(new Dictionary<string, object> { { "msg", "GetTabId" } })["tabId"];
            }
            catch
            {
            }
            return string.Empty;
        }

        public string GetText()
        {
            _log.Info(string.Format("handle={0} id={1}", _appWin.WindowHandle, Id));
            // The reply's text value is cast directly, so a missing key or a non-string value
            // throws instead of producing an empty string.
            string text = (string)SendMessage(new Dictionary<string, object> { { "msg", "GetText" }, { "controlId", _controlId } })["text"];
            _log.Info(string.Format("handle={0} id={1} text='{2}'", _appWin.WindowHandle, Id, text.EscapeCRLF()));
            return text;
        }

        public int GetTextLength()
        {
            _log.Info(string.Format("handle={0} id={1}", _appWin.WindowHandle, Id));
            // The unboxing cast needs the boxed value to be exactly an int; any other numeric type
            // throws InvalidCastException.
            int textLength = (int)SendMessage(new Dictionary<string, object> { { "msg", "GetTextLength" }, { "controlId", _controlId } })["textLength"];
            _log.Info(string.Format("handle={0} id={1} textLength={2}", _appWin.WindowHandle, Id, textLength));
            return textLength;
        }

        public void InsertText(string text)
        {
            _log.Info(string.Format("handle={0} id={1} text='{2}'", _appWin.WindowHandle, Id, text.EscapeCRLF()));

            // CRLF must be replaced before lone CR, because in the other order a\r\nb would become
            // a\n\nb. Example: a\r\nb\rc becomes a\nb\nc.
            text = text.Replace("\r\n", ParagraphMarker);
            text = text.Replace("\r", ParagraphMarker);

            // insert text
            string insertMechanism = string.IsNullOrEmpty(_overrideTextInsertionMethod) ? AppSettings.Get(SettingKeys.WebExtensionInsertTextImpl, "Extension") : _overrideTextInsertionMethod;
            // Extension and any name not recognised map to TextInsertMethod.InsertText; only
            // Clipboard and AutoIt choose another method.
            TextInsertMethod textInsertMethod = TextInsertMethod.InsertText;
            if (insertMechanism == "Clipboard")
            {
                textInsertMethod = TextInsertMethod.Clipboard;
            }
            else if (insertMechanism == "AutoIt")
            {
                textInsertMethod = TextInsertMethod.AutoIt;
            }
            // The key sender gets the first try with the chosen method. Only when it returns false
            // does the extension message run, and then only for the Extension mechanism, so any
            // other name ends in the exception below.
            if (_keySender.AttemptInsertTextUsingAltMethod(text, this, textInsertMethod))
            {
                // done
            }
            else if (insertMechanism == "Extension")
            {
                SendMessage(new Dictionary<string, object> { { "msg", "InsertText" }, { "controlId", _controlId }, { "text", text } });
            }
            else
            {
                throw new InvalidOperationException("unknown WebExtensionInsertTextImpl");
            }

            _log.Info(string.Format("handle={0} id={1} done", _appWin.WindowHandle, Id));
        }

        public void FormatText(TextFormat format)
        {
            _log.Info(string.Format("handle={0} id={1} format={2}", _appWin.WindowHandle, Id, format));

            // Bold selection if requested.  If the web page forced to use Keyboard to bold the text.  We need to send keyboard bold command to the FD application.
            if ((format & TextFormat.Bold) == TextFormat.Bold)
            {
                _log.Info(string.Format("handle={0} id={1} bolding text", _appWin.WindowHandle, Id));
                // Flags are handled one at a time in the order bold, italic, underline, so
                // Bold|Italic sends two messages. When a reply asks for keystrokes and the window
                // lacks focus, the throw skips the remaining flags. For example, with Bold|Italic
                // and no focus, italic is never requested.
                bool sendKeysForBold = (bool)SendMessage(new Dictionary<string, object> { { "msg", "BoldSelection" }, { "controlId", _controlId } })["sendKeysFromFD"];
                if (sendKeysForBold)
                {
                    _log.Info(string.Format("handle={0} id={1} sending bold keys", _appWin.WindowHandle, Id));
                    // Keystrokes go to whichever window has focus, so they are sent only when this
                    // window has it.
                    if (!_appWin.IsFocused())
                    {
                        _log.Info(string.Format("handle={0} id={1} text cannot be formatted using SendKeys without focus", _appWin.WindowHandle, Id));
                        throw new NotSupportedException("Text cannot be formatted using SendKeys without focus");
                    }

                    _keyboard.SendBoldKeys(-1, -1);
                }
            }

            // Italicize selection if requested
            if ((format & TextFormat.Italic) == TextFormat.Italic)
            {
                _log.Info(string.Format("handle={0} id={1} italicizing text", _appWin.WindowHandle, Id));
                // Same pattern as bold: the page italicizes on its own unless its reply asks for
                // the keystroke.
                bool sendKeysForItalic = (bool)SendMessage(new Dictionary<string, object> { { "msg", "ItalicizeSelection" }, { "controlId", _controlId } })["sendKeysFromFD"];
                if (sendKeysForItalic)
                {
                    _log.Info(string.Format("handle={0} id={1} sending italic keys", _appWin.WindowHandle, Id));
                    if (!_appWin.IsFocused())
                    {
                        _log.Info(string.Format("handle={0} id={1} text cannot be formatted using SendKeys without focus", _appWin.WindowHandle, Id));
                        throw new NotSupportedException("Text cannot be formatted using SendKeys without focus");
                    }

                    _keyboard.SendItalicKeys(-1, -1);
                }
            }

            // Underline selection if requested
            if ((format & TextFormat.Underline) == TextFormat.Underline)
            {
                _log.Info(string.Format("handle={0} id={1} underlining text", _appWin.WindowHandle, Id));
                bool sendKeysForUnderline = (bool)SendMessage(new Dictionary<string, object> { { "msg", "UnderlineSelection" }, { "controlId", _controlId } })["sendKeysFromFD"];
                if (sendKeysForUnderline)
                {
                    _log.Info(string.Format("handle={0} id={1} sending underline keys", _appWin.WindowHandle, Id));
                    if (!_appWin.IsFocused())
                    {
                        _log.Info(string.Format("handle={0} id={1} text cannot be formatted using SendKeys without focus", _appWin.WindowHandle, Id));
                        throw new NotSupportedException("Text cannot be formatted using SendKeys without focus");
                    }

                    _keyboard.SendUnderlineKeys(-1, -1);
                }
            }

            _log.Info(string.Format("handle={0} id={1} done", _appWin.WindowHandle, Id));
        }

        public void StopFormatting(TextFormat format)
        {
            // Sends the same per-flag commands as FormatText; this class has no separate stop
            // message.
            FormatText(format);
        }

        public int GetSelection(out int selectionStart, out int selectionEnd)
        {
            _log.Info(string.Format("handle={0} id={1}", _appWin.WindowHandle, Id));
            Dictionary<string, object> response = SendMessage(new Dictionary<string, object>
                { { "msg", "GetSelection" }, { "controlId", _controlId } });
            selectionStart = (int)response["selectionStart"];
            selectionEnd = (int)response["selectionEnd"];
            _log.Info(string.Format("handle={0} id={1} start={2} end={3}", _appWin.WindowHandle, Id, selectionStart, selectionEnd));
            // Returns the selection length. Example: start 3 and end 8 give 5, and a collapsed
            // caret gives 0.
            return selectionEnd - selectionStart;
        }

        public void SetSelection(int selectionStart, int selectionEnd)
        {
            _log.Info(string.Format("handle={0} id={1} start={2} end={3}", _appWin.WindowHandle, Id, selectionStart, selectionEnd));
            // Both offsets are sent exactly as given, with no range check in this class.
            SendMessage(new Dictionary<string, object>
                { { "msg", "SetSelection" }, { "controlId", _controlId }, { "selectionStart", selectionStart }, { "selectionEnd", selectionEnd } });
            _log.Info(string.Format("handle={0} id={1} done", _appWin.WindowHandle, Id));
        }

        public void DeleteSelection()
        {
            _log.Info(string.Format("handle={0} id={1}", _appWin.WindowHandle, Id));

            // For these pages the selection is removed with one Delete keystroke and not through
            // the extension. The keystroke goes to the focused window, so it needs focus.
            if (IsOncoEMR)
            {
                if (!_appWin.IsFocused())
                {
                    _log.Info(string.Format("handle={0} id={1} text cannot be deleted using SendKeys without focus", _appWin.WindowHandle, Id));
                    throw new NotSupportedException("Text cannot be deleted using SendKeys without focus");
                }
                _keyboard.SendDeleteKey(1, -1, -1);
            }
            else
            {
                SendMessage(new Dictionary<string, object> { { "msg", "DeleteSelection" }, { "controlId", _controlId } });
            }

            _log.Info(string.Format("handle={0} id={1} done", _appWin.WindowHandle, Id));
        }

        public void Cut()
        {
            _log.Info(string.Format("handle={0} id={1}", _appWin.WindowHandle, Id));
            // The reply's sendKeysFromFD decides whether the page performed the cut itself or
            // wants keystrokes sent from here. SendMessage returns such a reply even when success
            // is false, so a page can decline the operation and still be served by the keyboard.
            bool sendKeysForCut = (bool)SendMessage(new Dictionary<string, object> { { "msg", "CutSelection" }, { "controlId", _controlId } })["sendKeysFromFD"];

            if (sendKeysForCut)
            {
                _log.Info(string.Format("handle={0} id={1} sending cut keys", _appWin.WindowHandle, Id));

                if (!_appWin.IsFocused())
                {
                    _log.Info(string.Format("handle={0} id={1} clipboard operations cannot be performed using SendKeys without focus", _appWin.WindowHandle, Id));
                    throw new NotSupportedException("Clipboard operations cannot be performed using SendKeys without focus");
                }

                _keyboard.SendCutKeys(-1, -1);
            }
            _log.Info(string.Format("handle={0} id={1} done", _appWin.WindowHandle, Id));
        }

        public void Copy()
        {
            _log.Info(string.Format("handle={0} id={1}", _appWin.WindowHandle, Id));
            // Same pattern as Cut: the page copies on its own unless it asks for keystrokes, which
            // require focus.
            bool sendKeysForCopy = (bool)SendMessage(new Dictionary<string, object> { { "msg", "CopySelection" }, { "controlId", _controlId } })["sendKeysFromFD"];
            if (sendKeysForCopy)
            {
                _log.Info(string.Format("handle={0} id={1} sending copy keys", _appWin.WindowHandle, Id));
                if (!_appWin.IsFocused())
                {
                    _log.Info(string.Format("handle={0} id={1} clipboard operations cannot be performed using SendKeys without focus", _appWin.WindowHandle, Id));
                    throw new NotSupportedException("Clipboard operations cannot be performed using SendKeys without focus");
                }

                _keyboard.SendCopyKeys(-1, -1);
            }
            _log.Info(string.Format("handle={0} id={1} done", _appWin.WindowHandle, Id));
        }

        public void Paste()
        {
            _log.Info(string.Format("handle={0} id={1}", _appWin.WindowHandle, Id));
            // Same pattern as Cut, using the paste keystroke when the page asks for it.
            bool sendKeysForPaste = (bool)SendMessage(new Dictionary<string, object>
                { { "msg", "PasteSelection" }, { "controlId", _controlId } })["sendKeysFromFD"];

            if (sendKeysForPaste)
            {
                _log.Info(string.Format("handle={0} id={1} sending paste keys", _appWin.WindowHandle, Id));

                if (!_appWin.IsFocused())
                {
                    _log.Info(string.Format("handle={0} id={1} clipboard operations cannot be performed using SendKeys without focus", _appWin.WindowHandle, Id));
                    throw new NotSupportedException("Clipboard operations cannot be performed using SendKeys without focus");
                }

                _keyboard.SendPasteKeys(-1, -1);
            }
            _log.Info(string.Format("handle={0} id={1} done", _appWin.WindowHandle, Id));
        }

        public void Undo()
        {
            _log.Info(string.Format("handle={0} id={1}", _appWin.WindowHandle, Id));
            // Same pattern as the clipboard commands, using the undo keystroke as the fallback.
            bool sendKeysForUndo = (bool)SendMessage(new Dictionary<string, object> { { "msg", "Undo" }, { "controlId", _controlId } })["sendKeysFromFD"];
            if (sendKeysForUndo)
            {
                _log.Info(string.Format("handle={0} id={1} sending undo keys", _appWin.WindowHandle, Id));
                if (!_appWin.IsFocused())
                {
                    _log.Info(string.Format("handle={0} id={1} clipboard operations cannot be performed using SendKeys without focus", _appWin.WindowHandle, Id));
                    throw new NotSupportedException("Clipboard operations cannot be performed using SendKeys without focus");
                }

                _keyboard.SendUndoKeys(-1, -1);
            }
            _log.Info(string.Format("handle={0} id={1} done", _appWin.WindowHandle, Id));
        }
        
        #region Scrolling

        public void ScrollUp()
        {
            _log.Info($"handle={_appWin.WindowHandle} id={Id}");
            // Like the clipboard commands, scrolling falls back to keystrokes only when the page
            // asks and the window is focused; otherwise the page scrolls itself.
            var sendKeysForScrollUp = (bool)SendMessage(new Dictionary<string, object> { { "msg", "ScrollUp" }, { "controlId", _controlId } })["sendKeysFromFD"];

            if (sendKeysForScrollUp)
            {
                _log.Info($"handle={_appWin.WindowHandle} id={Id} sending scroll up keys");

                if (!_appWin.IsFocused())
                {
                    _log.Info($"handle={_appWin.WindowHandle} id={Id} scrolling operations cannot be performed using SendKeys without focus");
                    throw new NotSupportedException("Scrolling operations cannot be performed using SendKeys without focus");
                }

                _keyboard.SendScrollUpKeys(-1, -1);
            }
            _log.Info($"handle={_appWin.WindowHandle} id={Id} done");
        }

        public void ScrollDown()
        {
            _log.Info($"handle={_appWin.WindowHandle} id={Id}");
            // Mirror of ScrollUp, using the scroll-down keystroke.
            var sendKeysForScrollDown = (bool)SendMessage(new Dictionary<string, object> { { "msg", "ScrollDown" }, { "controlId", _controlId } })["sendKeysFromFD"];

            if (sendKeysForScrollDown)
            {
                _log.Info($"handle={_appWin.WindowHandle} id={Id} sending scroll down keys");

                if (!_appWin.IsFocused())
                {
                    _log.Info($"handle={_appWin.WindowHandle} id={Id} scrolling operations cannot be performed using SendKeys without focus");
                    throw new NotSupportedException("Scrolling operations cannot be performed using SendKeys without focus");
                }

                _keyboard.SendScrollDownKeys(-1, -1);
            }
            _log.Info($"handle={_appWin.WindowHandle} id={Id} done");
        }

        public void ScrollCaret()
        {
            _log.Info($"handle={_appWin.WindowHandle} id={Id}");
            // Unlike the scroll commands, this one has no keystroke fallback; a reply with
            // sendKeysFromFD is returned by SendMessage and then ignored.
            SendMessage(new Dictionary<string, object>
                { { "msg", "ScrollCaret" }, { "controlId", _controlId } } );
            _log.Info($"handle={_appWin.WindowHandle} id={Id} done");
        }

        public Rectangle GetCaretRec()
        {
            // Always returns Rectangle.Empty, because the caret position is never queried from the
            // page.
            return Rectangle.Empty;
        }
        #endregion

        public Guid StartProcedure()
        {
            // Only one procedure runs at a time. A second StartProcedure returns Guid.Empty, which
            // StopProcedure does not accept as the key of the running procedure.
            if (IsProcedureInProgress)
            {
                return Guid.Empty;
            }

            _procGuid = Guid.NewGuid();
            IsProcedureInProgress = true;
            return _procGuid;
        }

        public void StopProcedure(Guid key)
        {
            if (!IsProcedureInProgress)
            {
                return;
            }

            // A stale or foreign key is ignored, so only the caller holding the key from
            // StartProcedure can end the procedure.
            if (_procGuid != key)
            {
                return;
            }

            _procGuid = Guid.Empty;
            IsProcedureInProgress = false;
        }

        /// <summary>
        /// Empty for this control, as is TryKillBugs.
        /// </summary>
        public void KillBugs()
        {
        }

        public void TryKillBugs()
        {
        }

        public T ExecuteMethod<T>(Func<T> method)
        {
            // Runs the delegate directly on the calling thread, with no extra handling.
            return method();
        }

        private Dictionary<string, object> SendMessage(Dictionary<string, object> msg)
        {
            // Changes the caller's dictionary. Every call in this class builds a fresh one;
            // reusing a dictionary would make Add throw ArgumentException on the duplicate tabId
            // key.
            if (!string.IsNullOrEmpty(_tabId))
            {
                msg.Add("tabId", _tabId);
            }

            Dictionary<string, object> response = _webSocketServer.SendMessage(ProcId, msg, true);

            // check for unsupported
            if (response.ContainsKey("supported") && !(bool)response["supported"])
            {
                // A reply with supported false becomes NotSupportedException before the success
                // check, so callers can tell an unsupported command from a failed one.
                throw new NotSupportedException((string)msg["msg"] + " is not supported");
            }

            // A failed reply throws with its errorMessage unless it sets sendKeysFromFD; in that
            // case it is returned so the caller can press keys instead. Example: success false
            // with sendKeysFromFD true returns normally, while a missing success key without
            // sendKeysFromFD throws.
            if (!(response.ContainsKey("success") && (bool)response["success"]))
            {
                if (!(response.ContainsKey("sendKeysFromFD") && (bool)response["sendKeysFromFD"]))
                {
                    throw new Exception((string)response["errorMessage"]);
                }
            }

            return response;
        }

    }
}
