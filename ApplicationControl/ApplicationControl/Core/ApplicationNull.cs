/*
 * Null-object handler: each override only writes an Info log with the window handle and top window
 * title, then returns an empty string, false, null, Rectangle.Empty or a newly constructed default
 * object. It sends no keys, touches no clipboard, and keeps no state beyond the static logger.
 * Callers can therefore route any window to it and get harmless no-op results. The factory creates
 * an instance without checks, and the constructor marks the window as unsupported with screen
 * scraping and unchanged-focus handling off.
 */
namespace ApplicationControl.Core
{
    using System.Diagnostics.CodeAnalysis;
    using System.Drawing;

    using ApplicationInterfaceLib.Core;

    using DesktopDictation;
    using DesktopDictation.DictationTarget;

    using log4net;
    using System.Reflection;

    /// <summary>
    /// Defines the <see cref="ApplicationNull" />
    /// </summary>
    public class ApplicationNull : ApplicationBase
    {
        #region Methods

        /// <summary>
        /// The GetInstance
        /// </summary>
        /// <param name="dictationAppWin">The dictationAppWin<see cref="IAppWindow"/></param>
        /// <param name="keyboard">The keyboard<see cref="IKeyboard"/></param>
        /// <param name="clipboard">The clipboard<see cref="IClipboard"/></param>
        /// <param name="caret">The caret<see cref="ICaret"/></param>
        /// <param name="dtp">The dtp<see cref="DictationTextProcessing"/></param>
        /// <returns>The <see cref="IApplicationTextField"/></returns>
        public static IApplicationTextField GetInstance(IAppWindow dictationAppWin, IKeyboard keyboard, IClipboard clipboard, ICaret caret, DictationTextProcessing dtp)
        {
            // Unlike ApplicationDefault.GetInstance, no window-validity or focus check is made and
            // nothing is caught, so a new instance is always returned; the arguments go straight
            // to the base constructor.
            return new ApplicationNull(dictationAppWin, keyboard, clipboard, caret, dtp);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationNull"/> class.
        /// </summary>
        /// <param name="dictationAppWin">The dictationAppWin<see cref="IAppWindow"/></param>
        /// <param name="keyboard">The keyboard<see cref="IKeyboard"/></param>
        /// <param name="clipboard">The clipboard<see cref="IClipboard"/></param>
        /// <param name="caret">The caret<see cref="ICaret"/></param>
        /// <param name="dtp">The dtp<see cref="DictationTextProcessing"/></param>
        protected ApplicationNull(IAppWindow dictationAppWin, IKeyboard keyboard, IClipboard clipboard, ICaret caret, DictationTextProcessing dtp)
            : base(dictationAppWin, keyboard, clipboard, caret, dtp)
        {
            // These flags are false for every window, whereas the default handler decides
            // IgnoreUnchangedFocus from the class name. IsTargetWindowSupported is not assigned
            // here.
            IsSupportedApp = false;
            IsScreenScrapingEnabled = false;
            IgnoreUnchangedFocus = false;
        }

        /// <summary>
        /// Always false, whatever the window contains, so callers treat any searched text as
        /// absent; text and ignoreCase are ignored.
        /// </summary>
        protected override bool DoDoesTextExist(string text, bool ignoreCase = true)
        {
            _log.Info(string.Format("window={0} title={1}",
                _dictationAppWin.WindowHandle,
                _dictationAppWin.GetTopWindowTitle()));

            return false;
        }

        /// <summary>
        /// Returns an empty string where the default handler returns the adjusted text it inserted,
        /// so callers see nothing as inserted.
        /// </summary>
        protected override string DoInsertText(string leftContext, string adjustedLeftContext, string text, string adjustedText, string rightContext, string adjustedRightContext)
        {
            _log.Info(string.Format("window={0} title={1}",
                _dictationAppWin.WindowHandle,
                _dictationAppWin.GetTopWindowTitle()));

            return string.Empty;
        }

        /// <summary>
        /// Returns an InsertTextResult built with its parameterless constructor and no fields set;
        /// the word counts and all text arguments are unused.
        /// </summary>
        protected override InsertTextResult DoInsertText2(string leftContext, string adjustedLeftContext, string text, string adjustedText, string rightContext, string adjustedRightContext, int leftWordCount, int rightWordCount)
        {
            _log.Info(string.Format("window={0} title={1}",
                _dictationAppWin.WindowHandle,
                _dictationAppWin.GetTopWindowTitle()));

            return new InsertTextResult();
        }

        /// <summary>
        /// The clipboard data is dropped without being read. This log line and the one in
        /// DoGetSelectionClipboard say "handle=" where the others say "window=", which matters when
        /// searching logs.
        /// </summary>
        protected override void DoInsertClipboard(CompressedClipboardData data)
        {
            _log.Info(string.Format("handle={0} title={1}",
                _dictationAppWin.WindowHandle,
                _dictationAppWin.GetTopWindowTitle()));
        }

        /// <summary>
        /// Empty, because no text is ever read from the window or tracked.
        /// </summary>
        protected override string DoGetAllText()
        {
            _log.Info(string.Format("window={0} title={1}",
                 _dictationAppWin.WindowHandle,
                 _dictationAppWin.GetTopWindowTitle()));

            return string.Empty;
        }

        /// <summary>
        /// Same empty result as DoGetAllText, so callers find nothing they can select.
        /// </summary>
        protected override string DoGetSelectableText()
        {
            _log.Info(string.Format("window={0} title={1}",
                _dictationAppWin.WindowHandle,
                _dictationAppWin.GetTopWindowTitle()));

            return string.Empty;
        }

        /// <summary>
        /// Returns null rather than an empty data object, so callers must handle a null selection.
        /// </summary>
        protected override CompressedClipboardData DoGetSelectionClipboard()
        {
            _log.Info(string.Format("handle={0} title={1}",
                _dictationAppWin.WindowHandle,
                _dictationAppWin.GetTopWindowTitle()));

            return null;
        }

        /// <summary>
        /// The word count is ignored and no context is fetched.
        /// </summary>
        protected override string DoGetLeftContext(int wordCount)
        {
            _log.Info(string.Format("window={0} title={1}",
                _dictationAppWin.WindowHandle,
                _dictationAppWin.GetTopWindowTitle()));

            return string.Empty;
        }

        /// <summary>
        /// Same as the left side: no right context is read, and the word count has no effect.
        /// </summary>
        protected override string DoGetRightContext(int wordCount)
        {
            _log.Info(string.Format("window={0} title={1}",
                _dictationAppWin.WindowHandle,
                _dictationAppWin.GetTopWindowTitle()));

            return string.Empty;
        }

        /// <summary>
        /// A bare Context with only whatever its own initializers give; unlike the default handler,
        /// no property is set to string.Empty here.
        /// </summary>
        protected override Context DoGetContext(int leftWordCount, int rightWordCount)
        {
            _log.Info(string.Format("window={0} title={1}",
                _dictationAppWin.WindowHandle,
                _dictationAppWin.GetTopWindowTitle()));

            return new Context();
        }

        /// <summary>
        /// No search and no caret movement happen; the empty string matches what the default
        /// handler returns after selecting.
        /// </summary>
        protected override string DoSelectText(string text, bool ignoreCase = true)
        {
            _log.Info(string.Format("window={0} title={1}",
                _dictationAppWin.WindowHandle,
                _dictationAppWin.GetTopWindowTitle()));

            return string.Empty;
        }

        /// <summary>
        /// This and the following select-next, select-previous, sentence and paragraph overrides
        /// all move nothing and report an empty selection.
        /// </summary>
        protected override string DoSelectNext()
        {
            _log.Info(string.Format("window={0} title={1}",
                 _dictationAppWin.WindowHandle,
                 _dictationAppWin.GetTopWindowTitle()));

            return string.Empty;
        }

        protected override string DoSelectPrevious()
        {
            _log.Info(string.Format("window={0} title={1}",
                _dictationAppWin.WindowHandle,
                _dictationAppWin.GetTopWindowTitle()));

            return string.Empty;
        }

        /// <summary>
        /// The word count is not used, so any value, including zero or negative, gives the same
        /// empty result.
        /// </summary>
        protected override string DoSelectNextWord(int wordCount)
        {
            _log.Info(string.Format("window={0} title={1}",
                 _dictationAppWin.WindowHandle,
                 _dictationAppWin.GetTopWindowTitle()));

            return string.Empty;
        }

        protected override string DoSelectPreviousWord(int wordCount)
        {
            _log.Info(string.Format("window={0} title={1}",
                 _dictationAppWin.WindowHandle,
                 _dictationAppWin.GetTopWindowTitle()));

            return string.Empty;
        }

        protected override string DoSelectCurrentSentence()
        {
            _log.Info(string.Format("window={0} title={1}",
                _dictationAppWin.WindowHandle,
                _dictationAppWin.GetTopWindowTitle()));

            return string.Empty;
        }

        protected override string DoSelectNextSentence()
        {
            _log.Info(string.Format("window={0} title={1}",
                 _dictationAppWin.WindowHandle,
                 _dictationAppWin.GetTopWindowTitle()));

            return string.Empty;
        }

        protected override string DoSelectPreviousSentence()
        {
            _log.Info(string.Format("window={0} title={1}",
                _dictationAppWin.WindowHandle,
                _dictationAppWin.GetTopWindowTitle()));

            return string.Empty;
        }

        protected override string DoSelectCurrentParagraph()
        {
            _log.Info(string.Format("window={0} title={1}",
                 _dictationAppWin.WindowHandle,
                 _dictationAppWin.GetTopWindowTitle()));

            return string.Empty;
        }

        protected override string DoSelectNextParagraph()
        {
            _log.Info(string.Format("window={0} title={1}",
                _dictationAppWin.WindowHandle,
                _dictationAppWin.GetTopWindowTitle()));

            return string.Empty;
        }

        protected override string DoSelectPreviousParagraph()
        {
            _log.Info(string.Format("window={0} title={1}",
                _dictationAppWin.WindowHandle,
                _dictationAppWin.GetTopWindowTitle()));

            return string.Empty;
        }

        /// <summary>
        /// No select-all keys are sent, and there is no tracked context to reset since this class
        /// keeps none.
        /// </summary>
        protected override void DoSelectAll()
        {
            _log.Info(string.Format("window={0} title={1}",
                _dictationAppWin.WindowHandle,
                _dictationAppWin.GetTopWindowTitle()));
        }

        /// <summary>
        /// No keys are sent, so any existing selection in the window is left as it is.
        /// </summary>
        protected override void DoUnselectText()
        {
            _log.Info(string.Format("window={0} title={1}",
                 _dictationAppWin.WindowHandle,
                 _dictationAppWin.GetTopWindowTitle()));
        }

        /// <summary>
        /// No copy shortcut is sent, so the user's clipboard is left alone, unlike the default
        /// handler's copy-and-read round trip.
        /// </summary>
        protected override string DoGetSelectedText()
        {
            _log.Info(string.Format("window={0} title={1}",
                _dictationAppWin.WindowHandle,
                _dictationAppWin.GetTopWindowTitle()));

            return string.Empty;
        }

        /// <summary>
        /// The correction text and the bold, italics and underline flags are all discarded.
        /// </summary>
        protected override void DoInsertCorrection(string leftContext, string adjustedLeftContext, string text, string adjustedText, string rightContext, string adjustedRightContext, bool bold = false, bool italics = false, bool underline = false)
        {
            _log.Info(string.Format("window={0} title={1}",
                _dictationAppWin.WindowHandle,
                _dictationAppWin.GetTopWindowTitle()));
        }

        /// <summary>
        /// Unlike the default handler, focus is not returned to the dictation window.
        /// </summary>
        protected override void DoCancelCorrection()
        {
            _log.Info(string.Format("window={0} title={1}",
                _dictationAppWin.WindowHandle,
                _dictationAppWin.GetTopWindowTitle()));
        }

        /// <summary>
        /// Rectangle.Empty is also what the default handler returns for remote or unfocused
        /// windows, so callers cannot tell this case apart from those.
        /// </summary>
        protected override Rectangle DoGetClientCaretRectangle()
        {
            _log.Info(string.Format("window={0} title={1}",
                _dictationAppWin.WindowHandle,
                _dictationAppWin.GetTopWindowTitle()));

            return Rectangle.Empty;
        }

        /// <summary>
        /// The text is not placed anywhere; DoInsertAfter below behaves the same way.
        /// </summary>
        protected override void DoInsertBefore(string text)
        {
            _log.Info(string.Format("window={0} title={1}",
                _dictationAppWin.WindowHandle,
                _dictationAppWin.GetTopWindowTitle()));
        }

        protected override void DoInsertAfter(string text)
        {
            _log.Info(string.Format("window={0} title={1}",
                _dictationAppWin.WindowHandle,
                _dictationAppWin.GetTopWindowTitle()));
        }

        /// <summary>
        /// No navigation keys are sent; the remaining move-to overrides for sentence, paragraph and
        /// document boundaries behave identically.
        /// </summary>
        protected override void DoMoveToBeginningOfSentence()
        {
            _log.Info(string.Format("window={0} title={1}",
                _dictationAppWin.WindowHandle,
                _dictationAppWin.GetTopWindowTitle()));
        }

        protected override void DoMoveToEndOfSentence()
        {
            _log.Info(string.Format("window={0} title={1}",
                 _dictationAppWin.WindowHandle,
                 _dictationAppWin.GetTopWindowTitle()));
        }

        protected override void DoMoveToBeginningOfParagraph()
        {
            _log.Info(string.Format("window={0} title={1}",
                _dictationAppWin.WindowHandle,
                _dictationAppWin.GetTopWindowTitle()));
        }

        protected override void DoMoveToEndOfParagraph()
        {
            _log.Info(string.Format("window={0} title={1}",
                 _dictationAppWin.WindowHandle,
                 _dictationAppWin.GetTopWindowTitle()));
        }

        protected override void DoMoveToBeginningOfDocument()
        {
            _log.Info(string.Format("window={0} title={1}",
                _dictationAppWin.WindowHandle,
                _dictationAppWin.GetTopWindowTitle()));
        }

        protected override void DoMoveToEndOfDocument()
        {
            _log.Info(string.Format("window={0} title={1}",
                 _dictationAppWin.WindowHandle,
                 _dictationAppWin.GetTopWindowTitle()));
        }

        /// <summary>
        /// The text argument is ignored and nothing is retyped; DoLowercase and DoPropercase do the
        /// same.
        /// </summary>
        protected override void DoUppercase(string text)
        {
            _log.Info(string.Format("window={0} title={1}",
                _dictationAppWin.WindowHandle,
                _dictationAppWin.GetTopWindowTitle()));
        }

        protected override void DoLowercase(string text)
        {
            _log.Info(string.Format("window={0} title={1}",
                _dictationAppWin.WindowHandle,
                _dictationAppWin.GetTopWindowTitle()));
        }

        protected override void DoPropercase(string text)
        {
            _log.Info(string.Format("window={0} title={1}",
                _dictationAppWin.WindowHandle,
                _dictationAppWin.GetTopWindowTitle()));
        }

        /// <summary>
        /// Nothing is copied or replaced, so the selection keeps its case; the lowercase and
        /// propercase variants match.
        /// </summary>
        protected override void DoUppercaseSelection()
        {
            _log.Info(string.Format("window={0} title={1}",
                _dictationAppWin.WindowHandle,
                _dictationAppWin.GetTopWindowTitle()));
        }

        protected override void DoLowercaseSelection()
        {
            _log.Info(string.Format("window={0} title={1}",
                _dictationAppWin.WindowHandle,
                _dictationAppWin.GetTopWindowTitle()));
        }

        protected override void DoPropercaseSelection()
        {
            _log.Info(string.Format("window={0} title={1}",
                _dictationAppWin.WindowHandle,
                _dictationAppWin.GetTopWindowTitle()));
        }

        /// <summary>
        /// No formatting shortcut is sent; every bold, italic and underline toggle below, for a
        /// selection or for given text, is likewise a logged no-op.
        /// </summary>
        protected override void DoToggleBoldOnSelection()
        {
            _log.Info(string.Format("window={0} title={1}",
                 _dictationAppWin.WindowHandle,
                 _dictationAppWin.GetTopWindowTitle()));
        }

        protected override void DoToggleBold(string text)
        {
            _log.Info(string.Format("window={0} title={1}",
                _dictationAppWin.WindowHandle,
                _dictationAppWin.GetTopWindowTitle()));
        }

        protected override void DoToggleItalicOnSelection()
        {
            _log.Info(string.Format("window={0} title={1}",
                _dictationAppWin.WindowHandle,
                _dictationAppWin.GetTopWindowTitle()));
        }

        protected override void DoToggleItalic(string text)
        {
            _log.Info(string.Format("window={0} title={1}",
                _dictationAppWin.WindowHandle,
                _dictationAppWin.GetTopWindowTitle()));
        }

        protected override void DoToggleUnderlineOnSelection()
        {
            _log.Info(string.Format("window={0} title={1}",
                _dictationAppWin.WindowHandle,
                _dictationAppWin.GetTopWindowTitle()));
        }

        protected override void DoToggleUnderline(string text)
        {
            _log.Info(string.Format("window={0} title={1}",
                _dictationAppWin.WindowHandle,
                _dictationAppWin.GetTopWindowTitle()));
        }

        /// <summary>
        /// No cut shortcut is sent and the clipboard is unchanged; copy and paste below send
        /// nothing either.
        /// </summary>
        protected override void DoCutSelection()
        {
            _log.Info(string.Format("window={0} title={1}",
                _dictationAppWin.WindowHandle,
                _dictationAppWin.GetTopWindowTitle()));
        }

        protected override void DoCopySelection()
        {
            _log.Info(string.Format("window={0} title={1}",
                 _dictationAppWin.WindowHandle,
                 _dictationAppWin.GetTopWindowTitle()));
        }

        protected override void DoPasteSelection()
        {
            _log.Info(string.Format("window={0} title={1}",
                _dictationAppWin.WindowHandle,
                _dictationAppWin.GetTopWindowTitle()));
        }

        /// <summary>
        /// The adjustText flag is ignored along with the deletion itself.
        /// </summary>
        protected override void DoDeleteSelection(bool adjustText)
        {
            _log.Info(string.Format("window={0} title={1}",
                _dictationAppWin.WindowHandle,
                _dictationAppWin.GetTopWindowTitle()));
        }

        /// <summary>
        /// Neither the word count nor direction changes anything; the sentence and paragraph delete
        /// overrides that follow are also no-ops.
        /// </summary>
        protected override void DoDeleteNextWord(int wordCount)
        {
            _log.Info(string.Format("window={0} title={1}",
                _dictationAppWin.WindowHandle,
                _dictationAppWin.GetTopWindowTitle()));
        }

        protected override void DoDeletePreviousWord(int wordCount)
        {
            _log.Info(string.Format("window={0} title={1}",
                _dictationAppWin.WindowHandle,
                _dictationAppWin.GetTopWindowTitle()));
        }

        protected override void DoDeleteCurrentSentence()
        {
            _log.Info(string.Format("window={0} title={1}",
                _dictationAppWin.WindowHandle,
                _dictationAppWin.GetTopWindowTitle()));
        }

        protected override void DoDeleteNextSentence()
        {
            _log.Info(string.Format("window={0} title={1}",
                _dictationAppWin.WindowHandle,
                _dictationAppWin.GetTopWindowTitle()));
        }

        protected override void DoDeletePreviousSentence()
        {
            _log.Info(string.Format("window={0} title={1}",
                _dictationAppWin.WindowHandle,
                _dictationAppWin.GetTopWindowTitle()));
        }

        protected override void DoDeleteCurrentParagraph()
        {
            _log.Info(string.Format("window={0} title={1}",
                _dictationAppWin.WindowHandle,
                _dictationAppWin.GetTopWindowTitle()));
        }

        protected override void DoDeleteNextParagraph()
        {
            _log.Info(string.Format("window={0} title={1}",
                _dictationAppWin.WindowHandle,
                _dictationAppWin.GetTopWindowTitle()));
        }

        protected override void DoDeletePreviousParagraph()
        {
            _log.Info(string.Format("window={0} title={1}",
                _dictationAppWin.WindowHandle,
                _dictationAppWin.GetTopWindowTitle()));
        }

        /// <summary>
        /// No scrolling happens; scroll down and scroll caret behave the same.
        /// </summary>
        protected override void DoScrollUp()
        {
            _log.Info(string.Format("window={0} title={1}",
                _dictationAppWin.WindowHandle,
                _dictationAppWin.GetTopWindowTitle()));
        }

        protected override void DoScrollDown()
        {
            _log.Info(string.Format("window={0} title={1}",
                _dictationAppWin.WindowHandle,
                _dictationAppWin.GetTopWindowTitle()));
        }

        protected override void DoScrollCaret()
        {
            _log.Info(string.Format("window={0} title={1}",
                _dictationAppWin.WindowHandle,
                _dictationAppWin.GetTopWindowTitle()));
        }

        /// <summary>
        /// Even the raw key path sends nothing, and the keys string and delay are unused.
        /// </summary>
        protected override void DoSendKeys(string keys, int delay)
        {
            _log.Info(string.Format("window={0} title={1}",
                _dictationAppWin.WindowHandle,
                _dictationAppWin.GetTopWindowTitle()));
        }

        /// <summary>
        /// There is no history to undo, so nothing is changed in the window.
        /// </summary>
        protected override void DoUndo()
        {
            _log.Info(string.Format("window={0} title={1}",
                _dictationAppWin.WindowHandle,
                _dictationAppWin.GetTopWindowTitle()));
        }

        #endregion

        #region Data

        /// <summary>
        /// Defines the <see cref="_log" />
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion
    }
}
