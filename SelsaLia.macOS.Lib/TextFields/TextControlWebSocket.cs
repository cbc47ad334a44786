/*
 * Drives a text control through a web socket server that exchanges dictionary messages with an
 * extension running in the target window's process. GetInstance checks the window and the server,
 * asks the extension for the focused control id, and only then builds an instance; the constructor
 * also asks for a tab id. Each editing operation builds a fresh message naming the command and the
 * control id and passes it to SendMessage. SendMessage adds the tab id, sends the message to the
 * window's process and turns unsupported or failed replies into exceptions. When a reply sets
 * sendKeysFromFD, the operation instead sends a keyboard shortcut, which requires the window to
 * have focus.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using ApplicationControl.Core;
using ApplicationInterfaceLib.Core;
using DesktopDictation.Config;
using DesktopDictation.DictationTarget;
using DesktopDictation.InsertTextAlternative;
using log4net;

namespace SelsaLia.macOS.Lib.TextFields
{
    /// <summary>
    /// An instance is bound to the control that was focused when GetInstance ran; the control id is
    /// fixed for the object's lifetime.
    /// </summary>
    public class TextControlWebSocket : ITextControl
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IAppWindow _appWin;
        /// <summary>
        /// Used only for the keyboard-shortcut fallbacks and the OncoEMR delete.
        /// </summary>
        private readonly IKeyboard _keyboard;
        /// <summary>
        /// The extension's id for the control; every command message carries it.
        /// </summary>
        private readonly string _controlId;
        /// <summary>
        /// Empty when the tab-id request failed. It changes Id, SendMessage and
        /// IsScreenScrapingEnabled.
        /// </summary>
        private readonly string _tabId;
        private readonly IWebSocketServer _webSocketServer;
        private readonly IKeySender _keySender;
        /// <summary>
        /// The key of the procedure started by StartProcedure, or Guid.Empty when none is running.
        /// </summary>
        private Guid _procGuid;

        /// <summary>
        /// Returns null rather than throwing. That happens for a null or invalid window, a server
        /// that is not ready for the window's data, no focused control, or any exception, which is
        /// logged first.
        /// </summary>
        public static ITextControl GetInstance(IAppWindow appWin, IWebSocketServer webSocketServer, IKeyboard keyboard, IKeySender keySender)
        {
            try
            {
                if (appWin == null || !appWin.IsValid())
                {
                    return null;
                }

                if (!webSocketServer.IsReady(appWin.AppWindowData))
                {
                    _log.Info(FormattableString.Invariant($"handle={appWin.WindowHandle} web socket server for procId={appWin.GetProcessId()} isn't ready"));
                    return null;
                }

                // The two flags from the reply go to the constructor; IsOncoEMR later changes how
                // DeleteSelection works.
                string controlId = GetFocusedTextControl(new IntPtr(appWin.GetProcessId()), webSocketServer, out bool isAthena, out bool isOncoEMR);
                if (string.IsNullOrEmpty(controlId))
                {
                    _log.Info(FormattableString.Invariant($"handle={appWin.WindowHandle} procId={appWin.GetProcessId()} no focused text control"));
                    return null;
                }

                return new TextControlWebSocket(appWin, controlId, webSocketServer, keyboard, keySender, isAthena, isOncoEMR);
            }
            catch (Exception e)
            {
                _log.Error(e);
                return null;
            }
        }

        /// <summary>
        /// Returns null when there is no reply, when success is false, or when the control id is
        /// empty. Both out flags stay false unless the reply includes them. The reply must contain
        /// "success" and, on success, "focusedControlId", because the dictionary indexer throws for
        /// absent keys. GetInstance and TryGetFocusedTextControl catch such exceptions.
        /// </summary>
        public static string GetFocusedTextControl(nint procId, IWebSocketServer webSocketServer, out bool isAthena, out bool isOncoEMR, bool disableExtensionLogging = false)
        {
            isAthena = false;
            isOncoEMR = false;

            var msg = new System.Collections.Generic.Dictionary<string, object>();
            msg.Add("msg", "GetFocusedControlId");
            msg.Add("disableLogging", disableExtensionLogging);
            var resMsg = webSocketServer.SendMessage(procId, msg);
            if (resMsg == null)
            {
                return null;
            }

            bool success = (bool)resMsg["success"];
            if (!success)
            {
                string errorMessage = (string)resMsg["errorMessage"];
                return null;
            }

            string controlId = (string)resMsg["focusedControlId"];
            if (string.IsNullOrEmpty(controlId))
            {
                return null;
            }

            if (resMsg.ContainsKey("isAthena"))
            {
                isAthena = (bool)resMsg["isAthena"];
            }
        
            if (resMsg.ContainsKey("isOncoEMR"))
            {
                isOncoEMR = (bool)resMsg["isOncoEMR"];
            }

            return controlId;
        }

        /// <summary>
        /// Does the same lookup, but every exception becomes null and the two flags are dropped.
        /// </summary>
        public static string TryGetFocusedTextControl(nint procId, IWebSocketServer webSocketServer, bool disableExtensionLogging = false)
        {
            try
            {
                return GetFocusedTextControl(procId, webSocketServer, out bool _, out bool _, disableExtensionLogging);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Read from the window on each access rather than cached.
        /// </summary>
        public nint ProcId
        {
            get
            {
                return new IntPtr(_appWin.GetProcessId());
            }
        }

        /// <summary>
        /// Example: tab "7" and control "body" give "7/body"; without a tab id, the control id
        /// stands alone.
        /// </summary>
        public string Id
        {
            get
            {
                if (string.IsNullOrEmpty(_tabId))
                {
                    return _controlId;
                }
                else
                {
                    return _tabId + '/' + _controlId;
                }
            }
        }

        public bool IsSupported { get; private set; }

        public bool CanBoldItalicUnderline => true;

        /// <summary>
        /// True only when the constructor obtained a tab id.
        /// </summary>
        public bool IsScreenScrapingEnabled { get; private set; }

        public bool IsTargetWindowSupported { get; private set; }

        public bool IgnoreUnchangedFocus { get; private set; }

        /// <summary>
        /// True whenever the insert setting differs from "Extension"; InsertText throws in exactly
        /// that case.
        /// </summary>
        public bool IsSendKeysUsedToInsertText { get; private set; }

        public bool IsCorrectionBox { get; private set; }

        public bool IsSpeechBox { get; private set; }

        /// <summary>
        /// Set by StartProcedure and cleared by StopProcedure. The setter is public, so other code
        /// can change it as well.
        /// </summary>
        public bool IsProcedureInProgress { get; set; }

        public Usage IsFdUndoUsed { get; }

        public bool IsTeEdit => false;

        public bool IsAthena { get; }

        public bool IsOncoEMR { get; }

        /// <summary>
        /// Set to "\n" in the constructor; InsertText converts carriage-return line breaks to it.
        /// </summary>
        public string ParagraphMarker { get; private set; }

        public int NumNewLinesAfterParagraph { get; set; }

        public int NumSpacesAfterSentence { get; set; }

        public int NumSpacesAfterListItem { get; set; }

        /// <summary>
        /// Order matters here. _appWin and _webSocketServer are assigned before GetTabId because
        /// SendMessage uses both. _tabId is still null during that call, so the tab-id request goes
        /// out without a tabId field.
        /// </summary>
        protected TextControlWebSocket(IAppWindow appWin, string controlId, IWebSocketServer webSocketServer, IKeyboard keyboard, IKeySender keySender, bool isAthena=false, bool isOncoEMR=false)
        {
            _appWin = appWin;
            _controlId = controlId;
            _webSocketServer = webSocketServer;
            _tabId = GetTabId();
            _keyboard = keyboard;
            _keySender = keySender;
            _log.Info(FormattableString.Invariant($"appWin={_appWin} id={Id}"));
            IsAthena = isAthena;
            IsOncoEMR = isOncoEMR;

            IsSupported = true;
            IsScreenScrapingEnabled = !string.IsNullOrEmpty(_tabId);
            IsTargetWindowSupported = false;
            IgnoreUnchangedFocus = false;
            // Evaluated once here. InsertText reads the same setting again on every call, so a
            // later change reaches InsertText but not this property.
            IsSendKeysUsedToInsertText = AppSettings.Get(SettingKeys.WebExtensionInsertTextImpl, "Extension") != "Extension";
            IsCorrectionBox = false;
            IsSpeechBox = false;
            IsFdUndoUsed = Usage.NONE;
            ParagraphMarker = "\n";
        }

        /// <summary>
        /// Any failure, including a reply without "tabId", yields an empty string, so the control
        /// still works without a tab id.
        /// </summary>
        private string GetTabId()
        {
            try
            {
                var msg = new System.Collections.Generic.Dictionary<string, object>();
                msg.Add("msg", "GetTabId");
                var resMsg = SendMessage(msg);
                return (string)resMsg["tabId"];
            }
            catch
            {
            }

            return string.Empty;
        }

        /// <summary>
        /// The reply must contain "text". The method returns the string the extension sent.
        /// </summary>
        public string GetText()
        {
            _log.Info(FormattableString.Invariant($"handle={_appWin.WindowHandle} id={Id}"));
            var msg = new System.Collections.Generic.Dictionary<string, object>();
            msg.Add("msg", "GetText");
            msg.Add("controlId", _controlId);
            var resMsg = SendMessage(msg);
            string text = (string)resMsg["text"];
            _log.Info(FormattableString.Invariant($"handle={_appWin.WindowHandle} id={Id} text='{TextUtil.EscapeCRLF(text)}'"));
            return text;
        }

        public int GetTextLength()
        {
            _log.Info(FormattableString.Invariant($"handle={_appWin.WindowHandle} id={Id}"));
            var msg = new System.Collections.Generic.Dictionary<string, object>();
            msg.Add("msg", "GetTextLength");
            msg.Add("controlId", _controlId);
            var resMsg = SendMessage(msg);
            // The unboxing cast requires the reply value to be a boxed int; any other numeric type
            // throws InvalidCastException. GetSelection has the same rule.
            int length = (int)resMsg["textLength"];
            _log.Info(FormattableString.Invariant($"handle={_appWin.WindowHandle} id={Id} textLength={length}"));
            return length;
        }

        public void InsertText(string text)
        {
            _log.Info(FormattableString.Invariant($"handle={_appWin.WindowHandle} id={Id} text='{TextUtil.EscapeCRLF(text)}'"));
            // CRLF pairs are replaced before lone CRs, so each pair becomes one marker, not two.
            // For example, "a\r\nb\rc" becomes "a\nb\nc". A lone "\n" is left as it is.
            text = text.Replace("\r\n", ParagraphMarker);
            text = text.Replace("\r", ParagraphMarker);
            // The setting is read on every call; any value other than "Extension" throws before
            // anything is sent.
            if (AppSettings.Get(SettingKeys.WebExtensionInsertTextImpl, "Extension") == "Extension")
            {
                var msg = new System.Collections.Generic.Dictionary<string, object>();
                msg.Add("msg", "InsertText");
                msg.Add("controlId", _controlId);
                msg.Add("text", text);
                SendMessage(msg);
            }
            else
            {
                throw new InvalidOperationException("unknown WebExtensionInsertTextImpl");
            }
            _log.Info(FormattableString.Invariant($"handle={_appWin.WindowHandle} id={Id} done"));
        }

        /// <summary>
        /// Bold, italic and underline are tested independently and handled in that order, so BOLD
        /// together with ITALIC sends two messages. An exception for one format stops the ones
        /// after it.
        /// </summary>
        public void FormatText(TextFormat format)
        {
            _log.Info(FormattableString.Invariant($"handle={_appWin.WindowHandle} id={Id} format={format}"));
            if ((format & TextFormat.BOLD) != 0)
            {
                _log.Info(FormattableString.Invariant($"handle={_appWin.WindowHandle} id={Id} bolding text"));
                var msg = new System.Collections.Generic.Dictionary<string, object>();
                msg.Add("msg", "BoldSelection");
                msg.Add("controlId", _controlId);
                var resMsg = SendMessage(msg);
                // This key must be in the reply. SendMessage lets a failed reply through only when
                // the key is true, and on success the indexer throws if it is absent.
                bool sendKeysFromFD = (bool)resMsg["sendKeysFromFD"];
                if (sendKeysFromFD)
                {
                    _log.Info(FormattableString.Invariant($"handle={_appWin.WindowHandle} id={Id} sending bold keys"));
                    // A shortcut sent without focus would reach whatever window has focus, so the
                    // call throws NotSupportedException instead.
                    if (!_appWin.IsFocused())
                    {
                        _log.Info(FormattableString.Invariant($"handle={_appWin.WindowHandle} id={Id} text cannot be formatted using SendKeys without focus"));
                        throw new NotSupportedException("Text cannot be formatted using SendKeys without focus");
                    }
                    _keyboard.SendBoldKeys();
                }
            }
            if ((format & TextFormat.ITALIC) != 0)
            {
                _log.Info(FormattableString.Invariant($"handle={_appWin.WindowHandle} id={Id} italicizing text"));
                var msg = new System.Collections.Generic.Dictionary<string, object>();
                msg.Add("msg", "ItalicizeSelection");
                msg.Add("controlId", _controlId);
                var resMsg = SendMessage(msg);
                bool sendKeysFromFD = (bool)resMsg["sendKeysFromFD"];
                if (sendKeysFromFD)
                {
                    _log.Info(FormattableString.Invariant($"handle={_appWin.WindowHandle} id={Id} sending italic keys"));
                    if (!_appWin.IsFocused())
                    {
                        _log.Info(FormattableString.Invariant($"handle={_appWin.WindowHandle} id={Id} text cannot be formatted using SendKeys without focus"));
                        throw new NotSupportedException("Text cannot be formatted using SendKeys without focus");
                    }
                    _keyboard.SendItalicKeys();
                }
            }
            if ((format & TextFormat.UNDERLINE) != 0)
            {
                _log.Info(FormattableString.Invariant($"handle={_appWin.WindowHandle} id={Id} underlining text"));
                var msg = new System.Collections.Generic.Dictionary<string, object>();
                msg.Add("msg", "UnderlineSelection");
                msg.Add("controlId", _controlId);
                var resMsg = SendMessage(msg);
                bool sendKeysFromFD = (bool)resMsg["sendKeysFromFD"];
                if (sendKeysFromFD)
                {
                    _log.Info(FormattableString.Invariant($"handle={_appWin.WindowHandle} id={Id} sending underline keys"));
                    if (!_appWin.IsFocused())
                    {
                        _log.Info(FormattableString.Invariant($"handle={_appWin.WindowHandle} id={Id} text cannot be formatted using SendKeys without focus"));
                        throw new NotSupportedException("Text cannot be formatted using SendKeys without focus");
                    }
                    _keyboard.SendUnderlineKeys();
                }
            }
            _log.Info(FormattableString.Invariant($"handle={_appWin.WindowHandle} id={Id} done"));
        }

        /// <summary>
        /// Sends the same commands as FormatText for the given flags.
        /// </summary>
        public void StopFormatting(TextFormat format)
        {
            FormatText(format);
        }

        /// <summary>
        /// Returns the selection length and also passes both ends out; for example, start 5 and end
        /// 9 give 4. Any failure is logged and then passed on to the caller.
        /// </summary>
        public int GetSelection(out int selectionStart, out int selectionEnd)
        {
            try
            {
                _log.Info(FormattableString.Invariant($"handle={_appWin.WindowHandle} id={Id}"));
                var msg = new System.Collections.Generic.Dictionary<string, object>();
                msg.Add("msg", "GetSelection");
                msg.Add("controlId", _controlId);
                var resMsg = SendMessage(msg);
                selectionStart = (int)resMsg["selectionStart"];
                selectionEnd = (int)resMsg["selectionEnd"];
                _log.Info(FormattableString.Invariant($"handle={_appWin.WindowHandle} id={Id} start={selectionStart} end={selectionEnd}"));
                return (selectionEnd - selectionStart);
            }
            catch (Exception e)
            {
                _log.Error(e);
                throw e;
            }
        }

        /// <summary>
        /// Both positions are sent as given, with no range or order check here.
        /// </summary>
        public void SetSelection(int selectionStart, int selectionEnd)
        {
            _log.Info(FormattableString.Invariant($"handle={_appWin.WindowHandle} id={Id} start={selectionStart} end={selectionEnd}"));
            var msg = new System.Collections.Generic.Dictionary<string, object>();
            msg.Add("msg", "SetSelection");
            msg.Add("controlId", _controlId);
            msg.Add("selectionStart", selectionStart);
            msg.Add("selectionEnd", selectionEnd);
            SendMessage(msg);
            _log.Info(FormattableString.Invariant($"handle={_appWin.WindowHandle} id={Id} done"));
        }

        public void DeleteSelection()
        {
            // Both paths require the control; only the OncoEMR path also requires window focus.
            _log.Info(FormattableString.Invariant($"handle={_appWin.WindowHandle} id={Id}"));
            // For OncoEMR pages a single delete keystroke is sent instead of the extension
            // message. That keystroke goes to the focused window, so it needs focus.
            if (IsOncoEMR)
            {
                if (!_appWin.IsFocused())
                {
                    _log.Info(FormattableString.Invariant($"handle={_appWin.WindowHandle} id={Id} text cannot be deleted using SendKeys without focus"));
                    throw new NotSupportedException("Text cannot be deleted using SendKeys without focus");
                }
                _keyboard.SendDeleteKey(1);
            }
            else
            {
                var msg = new System.Collections.Generic.Dictionary<string, object>();
                msg.Add("msg", "DeleteSelection");
                msg.Add("controlId", _controlId);
                SendMessage(msg);
            }
            _log.Info(FormattableString.Invariant($"handle={_appWin.WindowHandle} id={Id} done"));
        }

        /// <summary>
        /// The extension either cuts the selection itself or answers with sendKeysFromFD, in which
        /// case the cut shortcut is sent; that shortcut needs focus. Copy, Paste and Undo follow
        /// the same pattern.
        /// </summary>
        public void Cut()
        {
            _log.Info(FormattableString.Invariant($"handle={_appWin.WindowHandle} id={Id}"));
            var msg = new System.Collections.Generic.Dictionary<string, object>();
            msg.Add("msg", "CutSelection");
            msg.Add("controlId", _controlId);
            var resMsg = SendMessage(msg);
            bool sendKeysFromFD = (bool)resMsg["sendKeysFromFD"];
            if (sendKeysFromFD)
            {
                _log.Info(FormattableString.Invariant($"handle={_appWin.WindowHandle} id={Id} sending cut keys"));
                if (!_appWin.IsFocused())
                {
                    _log.Info(FormattableString.Invariant($"handle={_appWin.WindowHandle} id={Id} clipboard operations cannot be performed using SendKeys without focus"));
                    throw new NotSupportedException("Clipboard operations cannot be performed using SendKeys without focus");
                }
                _keyboard.SendCutKeys();
            }
            _log.Info(FormattableString.Invariant($"handle={_appWin.WindowHandle} id={Id} done"));
        }

        public void Copy()
        {
            _log.Info(FormattableString.Invariant($"handle={_appWin.WindowHandle} id={Id}"));
            var msg = new System.Collections.Generic.Dictionary<string, object>();
            msg.Add("msg", "CopySelection");
            msg.Add("controlId", _controlId);
            var resMsg = SendMessage(msg);
            bool sendKeysFromFD = (bool)resMsg["sendKeysFromFD"];
            if (sendKeysFromFD)
            {
                _log.Info(FormattableString.Invariant($"handle={_appWin.WindowHandle} id={Id} sending copy keys"));
                if (!_appWin.IsFocused())
                {
                    _log.Info(FormattableString.Invariant($"handle={_appWin.WindowHandle} id={Id} clipboard operations cannot be performed using SendKeys without focus"));
                    throw new NotSupportedException("Clipboard operations cannot be performed using SendKeys without focus");
                }
                _keyboard.SendCopyKeys();
            }
            _log.Info(FormattableString.Invariant($"handle={_appWin.WindowHandle} id={Id} done"));
        }

        public void Paste()
        {
            _log.Info(FormattableString.Invariant($"handle={_appWin.WindowHandle} id={Id}"));
            var msg = new System.Collections.Generic.Dictionary<string, object>();
            msg.Add("msg", "PasteSelection");
            msg.Add("controlId", _controlId);
            var resMsg = SendMessage(msg);
            bool sendKeysFromFD = (bool)resMsg["sendKeysFromFD"];
            if (sendKeysFromFD)
            {
                _log.Info(FormattableString.Invariant($"handle={_appWin.WindowHandle} id={Id} sending paste keys"));
                if (!_appWin.IsFocused())
                {
                    _log.Info(FormattableString.Invariant($"handle={_appWin.WindowHandle} id={Id} clipboard operations cannot be performed using SendKeys without focus"));
                    throw new NotSupportedException("Clipboard operations cannot be performed using SendKeys without focus");
                }
                _keyboard.SendPasteKeys();
            }
            _log.Info(FormattableString.Invariant($"handle={_appWin.WindowHandle} id={Id} done"));
        }

        public void Undo()
        {
            _log.Info(FormattableString.Invariant($"handle={_appWin.WindowHandle} id={Id}"));
            var msg = new System.Collections.Generic.Dictionary<string, object>();
            msg.Add("msg", "Undo");
            msg.Add("controlId", _controlId);
            var resMsg = SendMessage(msg);
            bool sendKeysFromFD = (bool)resMsg["sendKeysFromFD"];
            if (sendKeysFromFD)
            {
                _log.Info(FormattableString.Invariant($"handle={_appWin.WindowHandle} id={Id} sending undo keys"));
                if (!_appWin.IsFocused())
                {
                    _log.Info(FormattableString.Invariant($"handle={_appWin.WindowHandle} id={Id} clipboard operations cannot be performed using SendKeys without focus"));
                    throw new NotSupportedException("Clipboard operations cannot be performed using SendKeys without focus");
                }
                _keyboard.SendUndoKeys();
            }
            _log.Info(FormattableString.Invariant($"handle={_appWin.WindowHandle} id={Id} done"));
        }

        /// <summary>
        /// Follows the same pattern as Cut; the scroll shortcut is sent only when the extension
        /// asks for it and the window has focus. ScrollDown mirrors it.
        /// </summary>
        public void ScrollUp()
        {
            _log.Info(FormattableString.Invariant($"handle={_appWin.WindowHandle} id={Id}"));
            var msg = new System.Collections.Generic.Dictionary<string, object>();
            msg.Add("msg", "ScrollUp");
            msg.Add("controlId", _controlId);
            var resMsg = SendMessage(msg);
            bool sendKeysFromFD = (bool)resMsg["sendKeysFromFD"];
            if (sendKeysFromFD)
            {
                _log.Info(FormattableString.Invariant($"handle={_appWin.WindowHandle} id={Id} sending scroll up keys"));
                if (!_appWin.IsFocused())
                {
                    _log.Info(FormattableString.Invariant($"handle={_appWin.WindowHandle} id={Id} scrolling operations cannot be performed using SendKeys without focus"));
                    throw new NotSupportedException("Scrolling operations cannot be performed using SendKeys without focus");
                }
                _keyboard.SendScrollUpKeys();
            }
            _log.Info(FormattableString.Invariant($"handle={_appWin.WindowHandle} id={Id} done"));
        }

        public void ScrollDown()
        {
            _log.Info(FormattableString.Invariant($"handle={_appWin.WindowHandle} id={Id}"));
            var msg = new System.Collections.Generic.Dictionary<string, object>();
            msg.Add("msg", "ScrollDown");
            msg.Add("controlId", _controlId);
            var resMsg = SendMessage(msg);
            bool sendKeysFromFD = (bool)resMsg["sendKeysFromFD"];
            if (sendKeysFromFD)
            {
                _log.Info(FormattableString.Invariant($"handle={_appWin.WindowHandle} id={Id} sending scroll down keys"));
                if (!_appWin.IsFocused())
                {
                    _log.Info(FormattableString.Invariant($"handle={_appWin.WindowHandle} id={Id} scrolling operations cannot be performed using SendKeys without focus"));
                    throw new NotSupportedException("Scrolling operations cannot be performed using SendKeys without focus");
                }
                _keyboard.SendScrollDownKeys();
            }
            _log.Info(FormattableString.Invariant($"handle={_appWin.WindowHandle} id={Id} done"));
        }

        /// <summary>
        /// Only success is enforced, by SendMessage; the reply's content is not used.
        /// </summary>
        public void ScrollCaret()
        {
            _log.Info(FormattableString.Invariant($"handle={_appWin.WindowHandle} id={Id}"));
            var msg = new System.Collections.Generic.Dictionary<string, object>();
            msg.Add("msg", "ScrollCaret");
            msg.Add("controlId", _controlId);
            var resMsg = SendMessage(msg);
            _log.Info(FormattableString.Invariant($"handle={_appWin.WindowHandle} id={Id} done"));
        }

        /// <summary>
        /// No caret position is available for this control, so the result is always
        /// Rectangle.Empty.
        /// </summary>
        public Rectangle GetCaretRec()
        {
            return Rectangle.Empty;
        }

        /// <summary>
        /// Only one procedure runs at a time. A call while one is running returns Guid.Empty and
        /// leaves the first procedure running.
        /// </summary>
        public Guid StartProcedure()
        {
            if (IsProcedureInProgress)
            {
                return Guid.Empty;
            }

            _procGuid = Guid.NewGuid();
            IsProcedureInProgress = true;

            return _procGuid;
        }
        /// <summary>
        /// Ends the procedure only for the key StartProcedure returned. For example, after
        /// StartProcedure gives A, a call with Guid.Empty or any other key is ignored.
        /// </summary>
        public void StopProcedure(Guid key)
        {
            if (!IsProcedureInProgress)
            {
                return;
            }
            if (_procGuid != key)
            {
                return;
            }

            _procGuid = Guid.Empty;
            IsProcedureInProgress = false;
        }

        public void KillBugs()
        {
        }

        public void TryKillBugs()
        {
        }

        /// <summary>
        /// Runs the delegate synchronously on the calling thread and returns its result; exceptions
        /// pass straight through.
        /// </summary>
        public T ExecuteMethod<T>(Func<T> method)
        {
            return method.Invoke();
        }

        /// <summary>
        /// Every command goes through here. msg must not already contain "tabId", because Add
        /// throws on a duplicate key; each caller builds a fresh dictionary.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, object> SendMessage(System.Collections.Generic.Dictionary<string, object> msg)
        {
            if (!string.IsNullOrEmpty(_tabId))
            {
                msg.Add("tabId", _tabId);
            }

            var resMsg = _webSocketServer.SendMessage(ProcId, msg);
            // An explicit supported=false takes precedence over every other field, and the
            // exception names the command.
            if (resMsg.ContainsKey("supported") && !(bool)resMsg["supported"])
            {
                throw new System.NotSupportedException((string)msg["msg"] + " is not supported");
            }

            // A reply with no "success" counts as failed. A failed reply is still returned when
            // sendKeysFromFD is true, so the caller can send keys. For example, {success:false,
            // sendKeysFromFD:true} reaches Cut, which then sends the cut shortcut. Otherwise the
            // reply's errorMessage becomes the exception text.
            bool success = (resMsg.ContainsKey("success") ? (bool)resMsg["success"] : false);
            if (!success)
            {
                bool sendKeysFromFD = (resMsg.ContainsKey("sendKeysFromFD") ? (bool)resMsg["sendKeysFromFD"] : false);
                if (!sendKeysFromFD)
                {
                    throw new System.Exception((string)resMsg["errorMessage"]);
                }
            }

            return resMsg;
        }
    }
}
