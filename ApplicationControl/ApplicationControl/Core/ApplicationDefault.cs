/*
 * Handles dictation into windows with no dedicated handler, where the text cannot be read back, by
 * keeping its own record of what it typed. That record has two parts: a left-context string per
 * window handle in a static dictionary shared by all instances, and a per-instance stack of
 * inserted strings that Undo pops. Text goes in either by clipboard paste or by SendText, chosen
 * from settings. Selection is done by finding text in the tracked context and moving the caret
 * with arrow keys, and selected text is read back with the copy shortcut. Cut, copy, paste, delete
 * and select-all reset both records.
 */
using ApplicationInterfaceLib.Core;
using Configuration.Core;
using DesktopDictation;
using DesktopDictation.Config;
using DesktopDictation.DictationTarget;
using log4net;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Reflection;
using System.Threading;

namespace ApplicationControl.Core
{
    public class ApplicationDefault : ApplicationBase
    {
        #region Constructor

        /// <summary>
        /// Returns null, not an instance, when the window fails validation, lacks focus, or any
        /// check throws; the exception is logged.
        /// </summary>
        public static IApplicationTextField GetInstance(IAppWindow dictationAppWin, IKeyboard keyboard, IClipboard clipboard, ICaret caret, DictationTextProcessing dtp)
        {
            try
            {
                if (!IsValidAppWin(dictationAppWin))
                {
                    return null;
                }

                if (!DoesWindowHaveFocus(dictationAppWin))
                {
                    return null;
                }

                return new ApplicationDefault(dictationAppWin, keyboard, clipboard, caret, dtp);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                return null;
            }
        }

        protected ApplicationDefault(IAppWindow dictationAppWin, IKeyboard keyboard, IClipboard clipboard, ICaret caret, DictationTextProcessing dtp)
            : base(dictationAppWin, keyboard, clipboard, caret, dtp)
        {
            _recentDictation = new Stack<string>();
            IsSupportedApp = false;
            IsTargetWindowSupported = (IsRemoteApp) ? true : false;
            IsScreenScrapingEnabled = false;
            // Only windows whose real class name is exactly "Scintilla" ignore unchanged focus.
            IgnoreUnchangedFocus = dictationAppWin.GetRealClassName() == "Scintilla";
        }

        #endregion

        #region Methods

        #region IApplicationTextField

        protected override string DoInsertText(string leftContext, string adjustedLeftContext, string text, string adjustedText, string rightContext, string adjustedRightContext)
        {
            // Inserts the adjusted text, not the raw text, and returns that same adjusted string.
            InsertText(adjustedText);

            // A setting of 0 (the fallback) or any negative value skips the pause.
            int waitTimeInMilliseconds = AppSettings.Get(SettingKeys.PostDictationInsertionWaitTimeInMilliseconds, 0);
            if (waitTimeInMilliseconds > 0)
            {
                Thread.Sleep(waitTimeInMilliseconds);
            }

            return adjustedText;
        }

        protected override void DoTransferText(string text)
        {
            // Transfers use their own setting, so they can use a different method from ordinary
            // insertion.
            InsertTextImpl insertTextImpl = GetTransferTextImpl();

            // Focus goes back to the dictation window before the text is sent.
            EnsureDictationWindowHasFocus(true);

            InsertText(text, insertTextImpl);
        }

        protected override Context DoGetContext(int leftWordCount, int rightWordCount)
        {
            // The word counts are ignored. Left, Selectable and AllText all equal the tracked left
            // context, and Right and Selected are always empty because nothing to the right of the
            // caret is known.
            return new Context
            {
                Left = InternalLeftContext,
                Right = string.Empty,
                Selected = string.Empty,
                Selectable = DoGetSelectableText(),
                AllText = DoGetAllText()
            };
        }

        protected override string DoGetSelectableText()
        {
            return InternalLeftContext;
        }

        protected override string DoGetSelectedText()
        {
            return GetSelectedTextFromClipboard();
        }

        protected override string DoGetAllText()
        {
            return InternalLeftContext;
        }

        protected override string DoSelectText(string text, bool ignoreCase = true)
        {
            if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(InternalLeftContext))
            {
                return string.Empty;
            }

            StringComparison comparison = (ignoreCase) ? StringComparison.CurrentCultureIgnoreCase : StringComparison.CurrentCulture;
            // Finds the last occurrence, searching back from the final character. Example: context
            // "the cat sat" (11 chars) and text "cat" gives index 4.
            int lastIndexOfText = InternalLeftContext.LastIndexOf(text, InternalLeftContext.Length - 1, comparison);
            if (lastIndexOfText < 0)
            {
                return string.Empty;
            }

            // Continuing the example, 11 - 4 = 7 Left presses put the caret before "c", and 3
            // Shift+Right presses select "cat".
            int charactersFromEndToBeginningOfText = InternalLeftContext.Length - lastIndexOfText;
            int textLength = text.Length;
            _keyboard.SendKeys(FdKey.VK_LEFT, SendKeyOptions.PressMultipleTimes, charactersFromEndToBeginningOfText);
            _keyboard.SendKeys(FdKey.VK_RIGHT | FdKey.VK_SHIFT, SendKeyOptions.PressMultipleTimes, textLength);
            // The context is cut to the text before the selection, here "the ".
            InternalLeftContext = InternalLeftContext.Substring(0, lastIndexOfText);
            // Reading the selection back overwrites the clipboard. The comparison is exact, so a
            // match whose casing differs from the text also clears the context.
            if (GetSelectedTextFromClipboard() != text)
            {
                InternalLeftContext = string.Empty;
            }

            // The caret has moved, so undo by backspacing would no longer remove the right
            // characters.
            _recentDictation.Clear();

            return string.Empty;
        }

        protected override void DoSelectAll()
        {
            _keyboard.SendSelectAllKeys();
            InternalLeftContext = string.Empty;
            _recentDictation.Clear();
        }

        protected override void DoInsertCorrection(string leftContext, string adjustedLeftContext, string text, string adjustedText, string rightContext, string adjustedRightContext, bool bold = false, bool italics = false, bool underline = false)
        {
            if (_dictationAppWin.IsRemoteApp())
            {
                // Remote windows get a fixed 500 ms pause before the correction is typed.
                Thread.Sleep(500);
            }

            // Inserts the unadjusted text and pushes it onto the undo stack like any dictation.
            InsertText(text);
        }

        protected override void DoUppercaseSelection()
        {
            string selectedText = GetSelectedTextFromClipboard();
            // Replacing the selection goes through InsertText, so the new text is also appended to
            // the left context and becomes undoable.
            InsertText(selectedText.ToUpper());
        }

        protected override void DoLowercaseSelection()
        {
            string selectedText = GetSelectedTextFromClipboard();
            InsertText(selectedText.ToLower());
        }

        protected override void DoPropercaseSelection()
        {
            string selectedText = GetSelectedTextFromClipboard();
            // Lowercasing first matters because ToTitleCase leaves all-uppercase words unchanged.
            // For example, "HELLO world" becomes "hello world" and then "Hello World".
            InsertText(Thread.CurrentThread.CurrentCulture.TextInfo.ToTitleCase(selectedText.ToLower()));
        }

        protected override void DoCutSelection()
        {
            // Windows of class "MRWC" get Alt-key chords in place of the standard cut shortcut,
            // and the same holds for copy and paste below.
            if (IsMeditechMagicOtherTextEditor())
            {
                _log.Info("sending alt+x for Meditech Magic");
                _keyboard.SendKeys(FdKey.VK_ALT | FdKey.VK_X, SendKeyOptions.None, 1);
            }
            else
            {
                _keyboard.SendCutKeys();
            }

            InternalLeftContext = string.Empty;
            _recentDictation.Clear();
        }

        protected override void DoCopySelection()
        {
            if (IsMeditechMagicOtherTextEditor())
            {
                _log.Info("sending alt+c for Meditech Magic");
                _keyboard.SendKeys(FdKey.VK_ALT | FdKey.VK_C, SendKeyOptions.None, 1);
            }
            else
            {
                _keyboard.SendCopyKeys();
            }

            InternalLeftContext = string.Empty;
            _recentDictation.Clear();
        }

        protected override void DoPasteSelection()
        {
            // The user's clipboard is rewritten with straight quotes before pasting, so the change
            // remains on the clipboard afterwards.
            string text = _clipboard.GetText(TextDataFormat.Text);
            text = ReplaceCurlyQuotesWithRegularQuotes(text);
            _clipboard.SetText(text, TextDataFormat.Text);
            PasteText();
            // The pasted text is not tracked, so the context can no longer be trusted and is
            // reset.
            InternalLeftContext = string.Empty;
            _recentDictation.Clear();
        }

        protected override void DoDeleteSelection(bool adjustText)
        {
            if (adjustText)
            {
                _log.Info("ApplicationDefault does not support text adjustment, just deleting");
            }

            // A single Delete press. The adjustText flag changes nothing except the log line.
            _keyboard.SendDeleteKey(1);
            InternalLeftContext = string.Empty;
            _recentDictation.Clear();
        }

        protected override void DoUndo()
        {
            if (_recentDictation.Count == 0)
            {
                _log.Info("there is no recent dictation that can be undone");
                return;
            }

            string lastDictation = _recentDictation.Pop();
            // Example: context "hello world" and last dictation "world" leave "hello ". Math.Max
            // keeps the length at 0 or more if the context has become shorter than the popped
            // text.
            InternalLeftContext = InternalLeftContext.Substring(0, Math.Max(0, InternalLeftContext.Length - lastDictation.Length));
            _log.Info("removing lastDictation='" + TextUtil.EscapeCRLF(lastDictation) + "', newLeftContext='" + TextUtil.EscapeCRLF(InternalLeftContext) + "'");
            // Sends one backspace per character of the popped text.
            _keyboard.SendKeys(FdKey.VK_BACK, SendKeyOptions.PressMultipleTimes, lastDictation.Length);
        }

        protected override Rectangle DoGetClientCaretRectangle()
        {
            // Remote windows, and windows that cannot be given focus, report Rectangle.Empty.
            if (IsRemoteApp)
            {
                return Rectangle.Empty;
            }

            if (!EnsureDictationWindowHasFocus())
            {
                return Rectangle.Empty;
            }

            Rectangle clientRect = Rectangle.Empty;
            _caret.GetClientRectangle(out clientRect);
            return clientRect;
        }

        #endregion

        #region ApplicationBase override

        public override void ClearLeftContext()
        {
            _log.Info("Internal left context cleared");
            // Only the entry for the current window handle is emptied; other windows keep their
            // tracked context.
            InternalLeftContext = string.Empty;
            _recentDictation.Clear();
        }

        #endregion

        #region Helper methods

        private void InsertText(string text)
        {
            InsertText(text, GetInsertTextImpl());
        }

        private void InsertText(string text, InsertTextImpl insertTextImpl)
        {
            // The quote-normalised copy is what actually reaches the target, but the tracked
            // context and the undo stack record the text as passed in.
            string clipboardText = ReplaceCurlyQuotesWithRegularQuotes(text);
            if (insertTextImpl == InsertTextImpl.AutoIt)
            {
                text = text.Replace("\r\n", "\n");
                _keyboard.SendText(clipboardText, 0);
            }
            else
            {
                CopyToClipboardAndDelay(clipboardText, TextDataFormat.Text);
                PasteText();
            }

            // Each insertion appends to the left context and pushes the same string, so DoUndo can
            // remove exactly that many characters.
            InternalLeftContext += text;
            _recentDictation.Push(text);
        }

        private void PasteText()
        {
            if (IsMeditechMagicOtherTextEditor())
            {
                _log.Info("sending alt+v for Meditech Magic");
                _keyboard.SendKeys(FdKey.VK_ALT | FdKey.VK_V, SendKeyOptions.None, 1);
            }
            else
            {
                _keyboard.SendPasteKeys();
            }
        }

        private string GetSelectedTextFromClipboard()
        {
            // Sends the copy shortcut, so whatever the user had on the clipboard is replaced.
            _keyboard.SendCopyKeys();

            Thread.Sleep(100); // add these waits because the focus app might be slow to place text on clipboard

            return _clipboard.GetText(TextDataFormat.Text);
        }

        private bool IsMeditechMagicOtherTextEditor()
        {
            // The constant name does not match its value; only the value "MRWC" is compared.
            const string NotepadClassName = "MRWC";
            return (_dictationAppWin.GetRealClassName() == NotepadClassName);
        }

        private string ReplaceCurlyQuotesWithRegularQuotes(string text)
        {
            // Maps the two curly double quotes and the two curly single quotes to their ASCII
            // forms.
            text = text.Replace("“", "\"");
            text = text.Replace("”", "\"");
            text = text.Replace("‘", "'");
            text = text.Replace("’", "'");
            return text;
        }

        private InsertTextImpl GetInsertTextImpl()
        {
            // If the setting is absent, "Clipboard" is used. Any value other than "AutoIt" or
            // "Clipboard" falls back to AutoIt.
            string strInsertTextImpl = AppSettings.Get(SettingKeys.DefaultHandlerInsertTextImpl, "Clipboard");
            switch (strInsertTextImpl)
            {
                case "AutoIt":
                    return InsertTextImpl.AutoIt;
                case "Clipboard":
                    return InsertTextImpl.Clipboard;
                default:
                    return InsertTextImpl.AutoIt;
            }
        }

        private InsertTextImpl GetTransferTextImpl()
        {
            string strTransferTextImpl = AppSettings.Get(SettingKeys.DefaultHandlerTransferTextImpl, "Clipboard");
            switch (strTransferTextImpl)
            {
                case "AutoIt":
                    return InsertTextImpl.AutoIt;
                case "Clipboard":
                    return InsertTextImpl.Clipboard;
                default:
                    return InsertTextImpl.AutoIt;
            }
        }

        /// <summary>
        /// The two insertion strategies: typing through the keyboard's SendText, or copying to the
        /// clipboard and pasting.
        /// </summary>
        enum InsertTextImpl
        {
            AutoIt,
            Clipboard
        };

        #endregion

        #region Unsupported methods

        protected override string DoGetLeftContext(int wordCt)
        {
            // Always empty; the tracked context is exposed through DoGetContext instead.
            return string.Empty;
        }

        protected override string DoGetRightContext(int wordCount)
        {
            return string.Empty;
        }

        protected override void DoCancelCorrection()
        {
            // can't actually undo a correction without keeping a history
            // but at least return keyboard focus to the dictation window
            EnsureDictationWindowHasFocus(true);
        }

        #endregion

        #endregion

        #region Properties

        private string InternalLeftContext
        {
            get {
                // A window with no entry reads as empty; the setter creates the entry.
                if (!_internalLeftContext.ContainsKey(_dictationAppWin.WindowHandle))
                {
                    return string.Empty;
                }
                return _internalLeftContext[_dictationAppWin.WindowHandle];
            }
            set
            {
                _internalLeftContext[_dictationAppWin.WindowHandle] = value;
            }
        }

        #endregion

        #region Data

        /// <summary>
        /// Static and keyed by window handle, so tracked context outlives any one instance and is
        /// shared by every instance targeting the same window.
        /// </summary>
        private static Dictionary<IntPtr, string> _internalLeftContext = new Dictionary<IntPtr, string>();

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Per instance, so a new instance for the same window starts with no undo history even
        /// though the shared context still holds the earlier text.
        /// </summary>
        private Stack<string> _recentDictation;

        #endregion
    }
}
