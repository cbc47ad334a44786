using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using ApplicationControl.Core;
using ApplicationInterfaceLib.Core;
using Range = ApplicationInterfaceLib.Core.Range;
using DesktopDictation.Config;
using log4net;
using WelreVan.Common.WindowsApi;

namespace DesktopDictation.DictationTarget {
    /// <summary>
    ///     Implementation of ITextField to support Slider integration
    /// </summary>
    public partial class ApplicationTextField : IApplicationTextField {
        #region Public Properties

        /// <summary>
        ///     Gets the reference handle to the window.  Since this isn't always looked up when ApplicationTextField is constructed, return a unique value if ApplicationTextField couldn't find its window.
        /// </summary>
        public IntPtr Id {
            // Falls back to the object's hash code when no window handle was captured at
            // construction, so callers comparing Ids still get a non-zero value for a field that
            // has no window.
            get {
                IntPtr id = this._dictationWindow;

                // IntPtr.Zero is the value the constructor stores when it was given no app window.
                if (id == IntPtr.Zero) {
                    id = new IntPtr(this.GetHashCode());
                }

                return id;
            }
        }

        /// <summary>
        /// Prefers the text control's own Id; when that is null or empty, the window-based Id is
        /// formatted as a string, so the result is never empty.
        /// </summary>
        public string ControlId {
            get {
                return this.ExecuteMethod(
                    () => {
                        if (!string.IsNullOrEmpty(this._textControl.Id)) {
                            return this._textControl.Id;
                        } else {
                            return this.Id.ToString();
                        }
                    }
                );
            }
        }

        /// <summary>
        /// Gets the text of the top level window.  This value will be matched against the set of Slider blocking application rules.
        /// </summary>
        public String Title {
            // When the top window title was unavailable or empty at construction, the hash code is
            // formatted with the invariant culture instead, so rule matching always receives a
            // non-empty value that does not depend on the user's culture.
            get {
                string title = this._topWindowTitle;

                if (string.IsNullOrEmpty(title)) {
                    title = this.GetHashCode().ToString(CultureInfo.InvariantCulture);
                }

                return title;
            }
        }

        /// <summary>
        /// Gets the class name of the top level window.  This value will be matched against the set of Slider blocking application rules.
        /// </summary>
        public virtual String ClassName {
            // Queried from the app window on every access, unlike the title, which is read once in
            // the constructor.
            get {
                return this._dictationAppWin.GetRealClassName();
            }
        }

        /// <summary>
        /// Compares the stored handle with the focus tracker's current window; a field built
        /// without an app window has handle zero and never reports focus.
        /// </summary>
        public bool IsFocused {
            get {
                return this.DoesWindowHaveFocus(this._dictationWindow);
            }
        }

        /// <summary>
        /// Snapshot of handle, process id, process name, class name and titles taken once in the
        /// constructor; it holds zeros and empty strings when no app window was supplied.
        /// </summary>
        public AppWindowData AppWindowData { get; }

        public bool IsRemoteApp { get; set; }

        public bool IsAutoCapitalizationEnabled { get; set; }

        public bool ExplicitAutoCapitalizationEnabled { get; set; }

        public bool IsAutoSpacingEnabled { get; set; }

        /// <summary>
        /// This flag and the capability flags that follow are read from the text control through
        /// ExecuteMethod on every access, so they reflect the control at call time and nothing is
        /// stored in this class.
        /// </summary>
        public bool IsCorrectionBox {
            get {
                return this.ExecuteMethod(
                    () => {
                        return this._textControl.IsCorrectionBox;
                    }
                );
            }
        }

        public bool IsSpeechBox {
            get {
                return this.ExecuteMethod(
                    () => {
                        return this._textControl.IsSpeechBox;
                    }
                );
            }
        }

        public bool IsSupportedApp {
            get {
                return this.ExecuteMethod(
                    () => {
                        return this._textControl.IsSupported;
                    }
                );
            }
        }

        /// <summary>
        /// Requires both the control's own flag and the ScreenScrapingEnabled setting. The setting
        /// defaults to true when unset, so it can only switch scraping off, never on.
        /// </summary>
        public bool IsScreenScrapingEnabled {
            get {
                return this.ExecuteMethod(
                    () => {
                        return this._textControl.IsScreenScrapingEnabled && AppSettings.Get(SettingKeys.ScreenScrapingEnabled, true);
                    }
                );
            }
        }

        public bool CanBoldItalicUnderline {
            get {
                return this.ExecuteMethod(
                    () => {
                        return this._textControl.CanBoldItalicUnderline;
                    }
                );
            }
        }

        public Usage IsFdUndoUsed {
            get {
                return this.ExecuteMethod(
                    () => {
                        return this._textControl.IsFdUndoUsed;
                    }
                );
            }
        }

        public bool IsTargetWindowSupported {
            get {
                return this.ExecuteMethod(
                    () => {
                        return this._textControl.IsTargetWindowSupported;
                    }
                );
            }
        }

        public bool IgnoreUnchangedFocus {
            get {
                return this.ExecuteMethod(
                    () => {
                        return this._textControl.IgnoreUnchangedFocus;
                    }
                );
            }
        }

        /// <summary>
        /// Unlike the neighbouring flags, this one is read straight from the control without going
        /// through ExecuteMethod.
        /// </summary>
        public bool IsAthena { 
            get {
                return this._textControl.IsAthena;
            }
        }

        public string VirtualLeftContext { get; set; }

        public string VirtualRightContext { get; set; }

        /// <summary>
        /// This flag and the next one decide whether InsertText2 runs in simple mode: when both are
        /// false, simple mode is on and the left and right context fix-ups are skipped. This flag
        /// also enables overwriting trailing spaces before text that starts with a sentence end.
        /// </summary>
        public bool AutoCapExistingTextAfterPeriod { get; set; }

        public bool AutoLowercaseTextPreviouslyAtBeginOfSentence { get; set; }

        /// <summary>
        /// The value is stored on the text control, not here. The setter lambda returns the value
        /// of the assignment only so that it fits the generic ExecuteMethod overload, and that
        /// value is discarded. InsertText2 copies the count into its insertion criteria, and the
        /// adjusting deletions pass it to DictationTextProcessing.
        /// </summary>
        public int NumSpacesAfterSentence {
            get {
                return this.ExecuteMethod(
                    () => {
                        return this._textControl.NumSpacesAfterSentence;
                    }
                );
            }
            set {
                this.ExecuteMethod(
                    () => {
                        // The assignment happens inside the control's ExecuteMethod, so the write
                        // follows whatever execution rules the control applies to reads.
                        return this._textControl.NumSpacesAfterSentence = value;
                    }
                );
            }
        }

        /// <summary>
        /// Also held by the text control. The constructor sets it to 2, and InsertText2 copies it
        /// into the insertion criteria when the live context differs from the caller's.
        /// </summary>
        public int NumNewLinesAfterParagraph {
            get {
                return this.ExecuteMethod(
                    () => {
                        return this._textControl.NumNewLinesAfterParagraph;
                    }
                );
            }
            set {
                this.ExecuteMethod(
                    () => {
                        return this._textControl.NumNewLinesAfterParagraph = value;
                    }
                );
            }
        }

        /// <summary>
        /// Held by the text control. Unlike the two counts above, the constructor does not set it,
        /// so it keeps whatever value the control starts with.
        /// </summary>
        public int NumSpacesAfterListItem {
            get {
                return this.ExecuteMethod(
                    () => {
                        return this._textControl.NumSpacesAfterListItem;
                    }
                );
            }
            set {
                this.ExecuteMethod(
                    () => {
                        return this._textControl.NumSpacesAfterListItem = value;
                    }
                );
            }
        }

        public string CaretPos { get; set; }

        /// <summary>
        /// Exposes the wrapped control directly; calls made through it bypass the _syncOps lock and
        /// the window checks used throughout this class.
        /// </summary>
        public ITextControl TextControl { get { return this._textControl; } }

        #endregion

        #region Private Fields

        /// <summary>
        /// Captured at construction. It supplies validity checks, refocusing, the class name and
        /// the focus test made after insertion.
        /// </summary>
        private readonly IAppWindow _dictationAppWin;
        /// <summary>
        /// Handle copied from the app window at construction, or IntPtr.Zero when none was given;
        /// Id, the focus checks and log messages use it.
        /// </summary>
        private readonly IntPtr _dictationWindow;
        private readonly string _topWindowTitle;
        private readonly IClipboard _clipboard;
        private readonly IKeyboard _keyboard;
        private readonly IFocusTracker _focusTracker;
        private readonly ICaret _caret;
        private readonly DictationTextProcessing _dtp;
        private readonly ITextControl _textControl;

        /// <summary>
        /// Written only by SaveCurrentSelection and read only by SetSavedSelection; both fields
        /// start at 0.
        /// </summary>
        private int _savedSelStart;
        private int _savedSelEnd;

        /// <summary>
        /// The selection the user had before a correction target was chosen; -1, set by
        /// ResetSelectionBeforeCorrection, means there is nothing to restore.
        /// </summary>
        private int _selStartBeforeCorrection;
        private int _selEndBeforeCorrection;

        /// <summary>
        /// Range of the text chosen for correction. InsertCorrection and CancelCorrection reselect
        /// it when either bound is above zero, and CanRestoreSelectionBeforeCorrection measures the
        /// earlier selection against it.
        /// </summary>
        private int _selStartToBeCorrectedText;
        private int _selEndToBeCorrectedText;
        /// <summary>
        /// Original text of the correction target. InsertCorrection passes it as the original text
        /// when the earlier selection has to be shifted after the correction.
        /// </summary>
        private string _toBeCorrectedText;

        /// <summary>
        /// Instance lock taken by most operations, so that reading the text and selection and then
        /// editing based on them is not interleaved with another operation on the same field.
        /// </summary>
        private readonly object _syncOps;

        private static readonly ILog _log;

        #endregion

        /// <summary>
        /// Read on each access, default false; when true, each field navigation method first strips
        /// the brackets from a field that is currently selected.
        /// </summary>
        private static bool FieldCommandsRemoveSelectedFieldBrackets {
            get {
                return AppSettings.Get(SettingKeys.FieldCommandsRemoveSelectedFieldBrackets, false);
            }
        }

        /// <summary>
        /// Zero, the default, means InsertText2 does not pause after inserting.
        /// </summary>
        private static int PostDictationInsertionWaitTimeInMilliseconds {
            get {
                return AppSettings.Get(SettingKeys.PostDictationInsertionWaitTimeInMilliseconds, 0);
            }
        }

        /// <summary>
        /// Runs once before the type is first used and logs the wait setting at that moment; later
        /// reads of the property go to AppSettings again, so a changed setting takes effect without
        /// this log reflecting it.
        /// </summary>
        static ApplicationTextField() {
            // Logger is keyed to this declaring type.
            _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

            _log.Info(string.Format("PostDictationInsertionWaitTimeInMilliseconds={0}", PostDictationInsertionWaitTimeInMilliseconds));
        }

        #region Public static methods

        /// <summary>
        /// Returns null instead of throwing, both for a null control and when the constructor
        /// throws; the exception is logged.
        /// </summary>
        public static ApplicationTextField GetInstance(ITextControl textControl, IAppWindow dictationAppWin, IClipboard clipboard, IKeyboard keyboard, IFocusTracker focusTracker, ICaret caret, DictationTextProcessing dtp) {
            if (textControl == null) {
                return null;
            }
            try {
                // Any failure inside the constructor, such as a call on the app window throwing,
                // ends up in the catch below.
                return new ApplicationTextField(textControl, dictationAppWin, clipboard, keyboard, focusTracker, caret, dtp);
            } catch (Exception ex) {
                _log.Error(ex);
                return null;
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Creates a text field for the given text control and its window
        /// </summary>
        public ApplicationTextField(ITextControl textControl, IAppWindow dictationAppWin, IClipboard clipboard, IKeyboard keyboard, IFocusTracker focusTracker, ICaret caret, DictationTextProcessing dtp) {
            // The lock object is created before anything else. Order matters later in the
            // constructor: _textControl must be assigned before the count properties at the end,
            // because their setters route through ExecuteMethod and write to that control.
            this._syncOps = new object();

            this._textControl = textControl;
            this._clipboard = clipboard;
            this._keyboard = keyboard;
            this._focusTracker = focusTracker;
            this._caret = caret;
            this._dtp = dtp;
            this._dictationAppWin = dictationAppWin;
            // Each value derived from the app window falls back to zero or empty when there is
            // none, which is what lets Id and Title fall back to the hash code.
            this._dictationWindow = dictationAppWin != null ? dictationAppWin.WindowHandle : IntPtr.Zero;
            // A null title from the window is also turned into an empty string, so Title's empty
            // check covers both cases.
            this._topWindowTitle = dictationAppWin != null ? dictationAppWin.GetTopWindowTitle() ?? string.Empty : string.Empty;
            // AppWindowData asks the app window for each value separately, including the top
            // window title a second time.
            this.AppWindowData = dictationAppWin != null ? new AppWindowData(dictationAppWin.WindowHandle, dictationAppWin.GetProcessId(), dictationAppWin.GetProcessName(),
                                                                             dictationAppWin.GetRealClassName(), dictationAppWin.GetTopWindowTitle(), dictationAppWin.GetTopWindowHandle()) :
                                                            new AppWindowData(IntPtr.Zero, 0, string.Empty, string.Empty, string.Empty, IntPtr.Zero);
            // Defaults are two new lines after a paragraph and two spaces after a sentence, with
            // auto capitalization and auto spacing on and remote mode off; callers can overwrite
            // them afterwards.
            this.NumNewLinesAfterParagraph = 2;
            this.NumSpacesAfterSentence = 2;
            this.IsRemoteApp = false;
            this.IsAutoCapitalizationEnabled = true;
            this.IsAutoSpacingEnabled = true;
        }

        /// <summary>
        /// For example "ApplicationTextField(SomeControl)": the name of this type followed by the
        /// runtime type of the wrapped control. InsertCorrection uses it in its focus failure
        /// message.
        /// </summary>
        public override string ToString() {
            return this.GetType().Name + "(" + this._textControl.GetType().Name + ")";
        }

        #endregion

        #region Transfer Text Methods

        /// <summary>
        /// Inserts text with no caller context: the same string is passed as both raw and adjusted
        /// text with empty contexts, so any adjustment can only come from InsertText2 comparing
        /// those empty contexts with the live text. The lock is taken again inside InsertText on
        /// the same thread.
        /// </summary>
        public string InsertSimpleText(string text) {
            return this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info("text='" + TextUtil.EscapeCRLF(text) + "'");

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return null;
                        }

                        // KillBugs runs here and again inside InsertText and InsertText2; each
                        // layer calls it.
                        this._textControl.KillBugs();
                        return this.InsertText(string.Empty, string.Empty, text, text, string.Empty, string.Empty);
                    }
                }
            );
        }

        /// <summary>
        /// Convenience form of InsertText2 that asks for four words of left context and one word of
        /// right context, and returns only the text that was actually inserted.
        /// </summary>
        public string InsertText(string leftContext, string adjustedLeftContext, string text, string adjustedText, string rightContext, string adjustedRightContext) {
            return this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info("leftContext='" + TextUtil.EscapeCRLF(leftContext) + "' adjustedLeftContext='" + TextUtil.EscapeCRLF(adjustedLeftContext) + "' text='" + TextUtil.EscapeCRLF(text) + "' adjustedText='" + TextUtil.EscapeCRLF(adjustedText) + "' rightContext='" + TextUtil.EscapeCRLF(rightContext) + "' adjustedRightContext='" + TextUtil.EscapeCRLF(adjustedRightContext) + "'");

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return null;
                        }

                        // After the window check and KillBugs, all the work is done by
                        // InsertText2.
                        this._textControl.KillBugs();
                        return this.InsertText2(leftContext, adjustedLeftContext, text, adjustedText, rightContext, adjustedRightContext, 4, 1).InsertedText;
                    }
                }
            );
        }

        /// <summary>
        /// Inserts dictated text and repairs the text around it. The steps run in this order:
        /// snapshot the original context, normalize nulls and line breaks, redo the adjustment if
        /// the live context differs, replace bullets, optionally widen the selection over trailing
        /// spaces, insert, rewrite the right context and then the left context, pause, step back
        /// over trailing spaces, refresh the context (polling for keystroke-driven controls), and
        /// send follow-up keys. Returns null when the window is no longer valid.
        /// </summary>
        public InsertTextResult InsertText2(string leftContext, string adjustedLeftContext, string text, string adjustedText, string rightContext, string adjustedRightContext, int leftWordCount, int rightWordCount) {
            return this.ExecuteMethod(
                () => {
                    InsertTextResult result;

                    lock (this._syncOps) {
                        result = new InsertTextResult();
                        // Taken before any edit and before the window check, so OriginalContext
                        // describes the field as it was. This nested public call re-enters the
                        // lock.
                        result.OriginalContext = this.GetContext(leftWordCount, rightWordCount);

                        // Simple mode applies when the UseSimpleMode setting is on, or when both
                        // after-period capitalization and lowercasing of a former sentence start
                        // are off. In simple mode the caller's adjusted contexts are discarded, so
                        // only the inserted text can differ from what was dictated.
                        var simpleMode = AppSettings.Get(SettingKeys.UseSimpleMode, false) || (!this.AutoCapExistingTextAfterPeriod && !this.AutoLowercaseTextPreviouslyAtBeginOfSentence);

                        _log.Info("leftContext='" + TextUtil.EscapeCRLF(leftContext) + "' adjustedLeftContext='" + TextUtil.EscapeCRLF(adjustedLeftContext) + "' text='" + TextUtil.EscapeCRLF(text) + "' adjustedText='" + TextUtil.EscapeCRLF(adjustedText) + "' rightContext='" + TextUtil.EscapeCRLF(rightContext) + "' adjustedRightContext='" + TextUtil.EscapeCRLF(adjustedRightContext) + "' " +
                                  String.Format("leftWordCount={0} ", leftWordCount) +
                                  String.Format("rightWordCount={0} ", rightWordCount) +
                                  String.Format("simpleMode={0}", simpleMode));

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return null;
                        }

                        // KillBugs runs only after the window is known to be valid.
                        this._textControl.KillBugs();

                        int selStart, selEnd;
                        // This single read of the selection is the base for every later offset in
                        // this method; the control's selection is not read again until the
                        // trailing-space step.
                        this._textControl.GetSelection(out selStart, out selEnd);

                        // Null arguments become empty strings, so the comparisons, Replace calls
                        // and Length uses below need no null checks.
                        leftContext = leftContext ?? "";
                        adjustedLeftContext = adjustedLeftContext ?? "";
                        text = text ?? "";
                        adjustedText = adjustedText ?? "";
                        rightContext = rightContext ?? "";
                        adjustedRightContext = adjustedRightContext ?? "";

                        // Windows line breaks are replaced by the control's paragraph marker only
                        // when DictationTextProcessing says that marker is itself a carriage
                        // return or new line, so lengths match the way the control counts
                        // characters. For example "a\r\nb" (4 characters) becomes "a\rb" (3) for a
                        // control whose marker is "\r".
                        if (text.Contains("\r\n") && _dtp.IsCarriageReturnOrNewLine(_textControl.ParagraphMarker)) {
                            text = text.Replace("\r\n", _textControl.ParagraphMarker);
                        }

                        if (adjustedText.Contains("\r\n") && _dtp.IsCarriageReturnOrNewLine(_textControl.ParagraphMarker)) {
                            adjustedText = adjustedText.Replace("\r\n", _textControl.ParagraphMarker);
                        }

                        try {
                            // Reads at least as many left words as the caller's left context
                            // holds, so the live context covers the same span as the one it is
                            // compared with; if GetWords yields three words and leftWordCount is
                            // 1, three words are read.
                            var leftWordCount_ = Math.Max(this._dtp.GetWords(leftContext).Length, leftWordCount);
                            // Uses the selection read above, so the comparison and the later edits
                            // refer to the same caret.
                            var context = this.GetContext(leftWordCount_, rightWordCount, selStart, selEnd);
                            // When this setting is on and the caret sits at position 0, the
                            // live-context check is skipped and the caller's context and
                            // adjustments are used as given.
                            var useLastDictationAsContextWhenSelectionIsZero = AppSettings.Get(SettingKeys.UseLastDictationAsContextWhenSelectionIsZero, false) && selStart == 0;
                            if (!useLastDictationAsContextWhenSelectionIsZero) {
                                // Virtual context counts only outside simple mode, and only when
                                // the caller actually adjusted one of the two contexts.
                                var useVirtualContext = !simpleMode && (adjustedLeftContext != leftContext || adjustedRightContext != rightContext);
                                // When the text around the caret no longer matches what the caller
                                // saw, the adjustment is redone against the live context with this
                                // field's capitalization, spacing and line-count settings, and the
                                // caller's contexts and adjusted text are replaced by the new
                                // results. Any exception in this block is logged, and insertion
                                // carries on with the values assigned up to that point.
                                if (context.HasChanged(leftContext, rightContext, useVirtualContext)) {
                                    // The two trailing null arguments leave those criteria inputs
                                    // unset; only the text and the live left and right context
                                    // drive the recomputation.
                                    var insertionCriteria = this._dtp.GetTextInsertionCriteria(text, context.Left, context.Right, null, null);
                                    insertionCriteria.IsAutoCapitalizationEnabled = this.IsAutoCapitalizationEnabled;
                                    insertionCriteria.IsAutoSpacingEnabled = this.IsAutoSpacingEnabled;
                                    insertionCriteria.NumSpacesAfterSentence = this.NumSpacesAfterSentence;
                                    insertionCriteria.NumNewLinesAfterParagraph = this.NumNewLinesAfterParagraph;
                                    insertionCriteria.NumSpacesAfterListItem = this.NumSpacesAfterListItem;
                                    this._dtp.Adjust(insertionCriteria);
                                    _log.InfoFormat("context changed oldLeftContext='{0}' newLeftContext='{1}' oldRightContext='{2}' newRightContext='{3}' oldAdjustedText='{4}' newAdjustedText='{5}'",
                                        TextUtil.EscapeCRLF(leftContext), TextUtil.EscapeCRLF(context.Left),
                                        TextUtil.EscapeCRLF(rightContext), TextUtil.EscapeCRLF(context.Right),
                                        TextUtil.EscapeCRLF(adjustedText), TextUtil.EscapeCRLF(insertionCriteria.AdjustedInsertText));
                                    leftContext = context.Left;
                                    rightContext = context.Right;
                                    // From here on, leftContext and rightContext hold the live
                                    // text, so the fix-up searches below look for what is really
                                    // in the control.
                                    adjustedText = insertionCriteria.AdjustedInsertText;
                                    adjustedLeftContext = insertionCriteria.LeftContext.AdjustedValue;
                                    adjustedRightContext = insertionCriteria.RightContext.AdjustedValue;
                                }
                            }
                        } catch (Exception ex) {
                            _log.Error("context change check failed", ex);
                        }

                        // Applied after the recomputation, so a freshly adjusted text also gets
                        // the replacement. Both raw and adjusted text are changed, so later length
                        // arithmetic and searches stay consistent with each other.
                        var bulletReplacement = AppSettings.Get(SettingKeys.ReplaceBulletChar, string.Empty);

                        if (!string.IsNullOrEmpty(bulletReplacement)) {
                            text = text.Replace("•", bulletReplacement);
                            adjustedText = adjustedText.Replace("•", bulletReplacement);
                        }

                        //fix left spaces prior to inserting text

                        if (!simpleMode) {
                            // When the adjusted text starts with a sentence-ending character and
                            // after-period capitalization is on, the selection is widened left
                            // over the trailing spaces of the adjusted left context, so the
                            // insertion overwrites them; for example, with selStart 10 and two
                            // trailing spaces the range becomes 8 to selEnd.
                            if (!string.IsNullOrEmpty(adjustedText) && this._dtp.IsEndOfSentence(adjustedText.Substring(0, 1)) && this.AutoCapExistingTextAfterPeriod) {
                                _log.Info("Before insert text: Overwrite left context trailing spaces");
                                this._textControl.SetSelection(selStart - this._dtp.GetNumTrailingSpaces(adjustedLeftContext), selEnd);
                            }
                        } else {
                            // In simple mode the adjusted contexts are set back to the raw ones,
                            // which makes both fix-up blocks below do nothing.
                            adjustedLeftContext = leftContext;
                            adjustedRightContext = rightContext;
                        }

                        // Replaces the current selection, widened or not, with the adjusted text.
                        this._textControl.InsertText(adjustedText);

                        //fix right spaces after inserting text

                        var leftSelectedIndex = selStart;
                        // From here, selStart and selEnd mean the caret after the inserted text,
                        // computed rather than read back: with selStart 5 and adjusted text "Hello
                        // " (6 characters) both become 11. leftSelectedIndex keeps the insertion
                        // start for the left fix-up.
                        selStart = selStart + adjustedText.Length;
                        selEnd = selStart;
                        var rightSelectedIndex = selStart;

                        // Right fix-up. The caret goes to the end of the insertion, and only a
                        // rightward, case-sensitive search is made for the original right context.
                        // If it is found, it is deleted or replaced by the adjusted right context
                        // and the caret returns to the end of the insertion; if it is not found,
                        // nothing changes.
                        if (adjustedRightContext != rightContext) {
                            var rightContextStart = 0;
                            var rightContextEnd = 0;

                            this._textControl.SetSelection(rightSelectedIndex, rightSelectedIndex);

                            // Searching only to the right of the insertion end keeps an identical
                            // string earlier in the document from being matched.
                            if (this.FindText(rightContext, false, true, false, out rightContextStart, out rightContextEnd)) {
                                _log.Info(string.Format("Adjusting text to right of insertion: Current=\"{0}\" at [{1},{2}], New=\"{3}\"",
                                    rightContext, rightContextStart, rightContextEnd, adjustedRightContext));

                                this._textControl.SetSelection(rightContextStart, rightContextEnd);

                                if (string.IsNullOrEmpty(adjustedRightContext)) {
                                    // An empty adjusted right context means the original text
                                    // there, such as extra spaces, is removed outright.
                                    this.DeleteSelection();
                                } else {
                                    // TransferText re-enters the lock and may go through
                                    // InsertText2 or a clipboard paste, depending on how the
                                    // control inserts text.
                                    this.TransferText(adjustedRightContext);
                                }

                                this._textControl.SetSelection(selStart, selEnd);
                            }
                        }

                        //fix left spaces after inserting text

                        if (adjustedLeftContext != leftContext) {
                            // The left fix-up runs after the right one. Doing it first could
                            // change the text length before the insertion and move
                            // rightSelectedIndex off the right context.
                            var leftContextStart = 0;
                            var leftContextEnd = 0;

                            // The caret goes to the insertion start, and a leftward,
                            // case-sensitive search finds the original left context, which is then
                            // deleted or replaced.
                            this._textControl.SetSelection(leftSelectedIndex, leftSelectedIndex);

                            if (this.FindText(leftContext, true, false, false, out leftContextStart, out leftContextEnd)) {
                                _log.Info(string.Format("Adjusting text to left of insertion: Current=\"{0}\" at [{1},{2}], New=\"{3}\"",
                                    leftContext, leftContextStart, leftContextEnd, adjustedLeftContext));

                                this._textControl.SetSelection(leftContextStart, leftContextEnd);

                                if (string.IsNullOrEmpty(adjustedLeftContext)) {
                                    this.DeleteSelection();
                                } else {
                                    this.TransferText(adjustedLeftContext);
                                }

                                // For Athena controls, the caret is placed at the end of the
                                // inserted text as found by a rightward, case-sensitive search;
                                // the discard receives the start, which is not needed.
                                if (this._textControl.IsAthena && this.FindText(adjustedText, false, true, false, out var __, out var adjustedTextEnd, false)) {
                                    this._textControl.SetSelection(adjustedTextEnd, adjustedTextEnd);
                                } else {
                                    // Otherwise the caret moves by the change in left-context
                                    // length: a left context "end." that becomes "end. " gives a
                                    // delta of 1, so a caret at 11 moves to 12.
                                    int delta = adjustedLeftContext.Length - leftContext.Length;

                                    selStart += delta;
                                    selEnd += delta;

                                    this._textControl.SetSelection(selStart, selEnd);
                                }
                            }
                        }

                        // Optional pause after insertion; with the default of 0 nothing waits.
                        if (PostDictationInsertionWaitTimeInMilliseconds > 0) {
                            Thread.Sleep(PostDictationInsertionWaitTimeInMilliseconds);
                        }

                        //backup over trailing spaces when they were included in the insertion text

                        var numTrailingSpaces = this._dtp.GetNumTrailingSpaces(adjustedText);

                        // Trailing spaces in the inserted text are stepped back over, so the caret
                        // ends right after the last non-space character. Controls that insert
                        // through their API get a direct SetSelection that is read back and, if it
                        // did not land, a fallback to Left keystrokes; controls that insert by
                        // keystrokes get only the keystrokes.
                        if (numTrailingSpaces > 0) {
                            _log.Info(string.Format("After insert text: Backup {0} trailing spaces", numTrailingSpaces));

                            if (!this._textControl.IsSendKeysUsedToInsertText) {
                                // For example, a caret at 12 after "Hello  " with two trailing
                                // spaces gives a target of 10.
                                var newSel = selStart - numTrailingSpaces;
                                this._textControl.SetSelection(newSel, newSel);

                                // Optional pauses before and after the read-back, default 0, give
                                // slow controls time before their reported selection is compared.
                                var insertTextTrailingWhitespaceDelay = AppSettings.Get(SettingKeys.InsertTextTrailingWhitespaceAdjustmentDelay, 0);
                                if (insertTextTrailingWhitespaceDelay > 0) {
                                    Thread.Sleep(insertTextTrailingWhitespaceDelay);
                                }
                                this._textControl.GetSelection(out selStart, out selEnd);
                                if (insertTextTrailingWhitespaceDelay > 0) {
                                    Thread.Sleep(insertTextTrailingWhitespaceDelay);
                                }

                                // Either bound differing from the target counts as a miss,
                                // including a selection that was not collapsed.
                                if (selStart != newSel || selEnd != newSel) {
                                    _log.Warn("Could not move caret to end of non-whitespace using API.  Trying SendKeys.");
                                    // Sends one Left key per trailing space, counted from wherever
                                    // the control's caret actually is.
                                    this._keyboard.SendKeys(FdKey.Left, SendKeyOptions.PressMultipleTimes, numTrailingSpaces);

                                    //a hack for TeChrome to get around it reporting we're before the trailing spaces when we move the caret 
                                    Thread.Sleep(50);
                                    // This second read only decides whether a warning is logged;
                                    // nothing else is tried.
                                    this._textControl.GetSelection(out selStart, out selEnd);

                                    if (selStart != newSel || selEnd != newSel) {
                                        _log.Warn("Could not move caret to end of non-whitespace using SendKeys.");
                                    }
                                }
                            } else {
                                // Keystroke-driven controls skip the API attempt and receive one
                                // Left key per trailing space directly.
                                this._keyboard.SendKeys(FdKey.Left, SendKeyOptions.PressMultipleTimes, numTrailingSpaces);

                                //a hack for RtfRichTextBox to get around it reporting we're before the trailing spaces when we move the caret 
                                Thread.Sleep(50);
                            }

                            // The trailing spaces are dropped from adjustedText, so the
                            // verification below and the returned InsertedText cover only the
                            // words; for example "Hello  " becomes "Hello". TrimEnd here removes
                            // only the space character.
                            adjustedText = adjustedText.TrimEnd(' ');
                        }

                        //update the word counts, in case the number of words changes, because of adjustment of inserted text
                        leftWordCount = Math.Max(this._dtp.GetWords(adjustedText).Length + 1, leftWordCount);
                        // Reads at least one more word than the inserted text holds, so the new
                        // left context spans the insertion and the word before it; "quick brown
                        // fox" (three words) with leftWordCount 2 reads four words.
                        result.Context = this.GetContext(leftWordCount, rightWordCount);

                        // Keystroke-driven controls may not show the typed text immediately, so
                        // the left context is polled until it ends with the inserted text,
                        // compared without regard to case and with line breaks normalized. With
                        // the defaults of 5 rechecks and 50 ms, this waits at most about 250 ms.
                        if (this._textControl.IsSendKeysUsedToInsertText) {
                            var numTimesToRecheckDictationWasInserted = 0;
                            var maxTimesToRecheckDictationWasInserted = AppSettings.Get(SettingKeys.MaxTimesToRecheckDictationWasInserted, 5);
                            var recheckDictationWasInsertedDelayInMilliseconds = AppSettings.Get(SettingKeys.RecheckDictationWasInsertedDelayInMilliseconds, 50);

                            //recheck the left context, in case the text insertion didn't catch up
                            while (!this.DoesLeftContextEndWithText(result.Context.Left, adjustedText)) {
                                // After the last recheck, the left context is rebuilt from the
                                // pre-insertion left context plus the inserted text, and the
                                // inserted text is appended to Selectable after a space, so
                                // callers still get a context that includes it.
                                if (numTimesToRecheckDictationWasInserted >= maxTimesToRecheckDictationWasInserted) {
                                    _log.WarnFormat("Could not verify that text was inserted.  newLeftContext='{0}', which does not include text='{1}'", TextUtil.EscapeCRLF(result.Context.Left), TextUtil.EscapeCRLF(adjustedText));

                                    //use the simple method of getting context
                                    result.Context.Left = this._dtp.GetLeftContext(leftContext + adjustedText, leftWordCount);
                                    result.Context.Selectable = result.Context.Selectable + " " + adjustedText;

                                    break;
                                }

                                numTimesToRecheckDictationWasInserted++;

                                Thread.Sleep(recheckDictationWasInsertedDelayInMilliseconds);
                                // Each retry re-reads the whole text and selection through the
                                // public GetContext.
                                result.Context = this.GetContext(leftWordCount, rightWordCount);
                            }
                        }

                        //send KeyUp events after inserting text to make sure CTRL, ALT, and Shift aren't held down
                        if (this._dictationAppWin.IsFocused()) {
                            try {
                                var pressKeysAfterInsertingText = AppSettings.Get(SettingKeys.PressKeysAfterInsertingText, "");

                                if (!string.IsNullOrEmpty(pressKeysAfterInsertingText)) {
                                    this._keyboard.SendKeys(pressKeysAfterInsertingText);
                                } else if (AppSettings.Get(SettingKeys.PressCtrlKeyAfterInsertingText, false)) {
                                    // A Ctrl press and release, or an Alt one below, is sent as a
                                    // hold-down followed by a release.
                                    this._keyboard.SendKeys(FdKey.CKey_CTRL, SendKeyOptions.HoldDown, 1);
                                    this._keyboard.SendKeys(FdKey.CKey_CTRL, SendKeyOptions.Release, 1);
                                } else if (AppSettings.Get(SettingKeys.PressAltKeyAfterInsertingText, false)) {
                                    this._keyboard.SendKeys(FdKey.CKey_ALT, SendKeyOptions.HoldDown, 1);
                                    this._keyboard.SendKeys(FdKey.CKey_ALT, SendKeyOptions.Release, 1);
                                }
                            } catch (Exception ex) {
                                _log.Error("failed to send keys after text insertion", ex);
                            }
                        }

                        // The returned text is the adjusted text without trailing spaces;
                        // InsertText passes it back to its own caller.
                        result.InsertedText = adjustedText;

                        return result;
                    }
                }
            );
        }

        /// <summary>
        /// Inserts the specified data to the selection, in the Dictation Target
        /// </summary>
        /// <remarks>
        /// If the Dictation Target is a RtfRichTextBox, then the selected data will be replaced
        /// with the data on the clipboard
        /// </remarks>
        /// <param name="data"></param>
        /// <exception cref="Exception">Thrown when Clipboard data could not be set</exception>
        public void InsertClipboard(CompressedClipboardData data) {
            // Replaces the system clipboard contents with the given data and then pastes over the
            // selection; the earlier clipboard contents are not restored. No window check is made
            // here apart from the one inside PasteSelection.
            this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        // Clipboard failures propagate to the caller, as the remarks above note.
                        this._clipboard.SetData(data);
                        this.PasteSelection();
                    }
                }
            );
        }

        /// <summary>
        /// Replaces the selection with the given text, choosing a route by how the control inserts
        /// text.
        /// </summary>
        public void TransferText(string text) {
            this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        if (!string.IsNullOrEmpty(text)) {
                            //make sure lone \n line breaks become \r\n
                            text = Regex.Replace(text, "(?<!\r)\n", "\r\n");
                        }

                        _log.Info("text='" + TextUtil.EscapeCRLF(text) + "'");

                        var bulletReplacement = AppSettings.Get(SettingKeys.ReplaceBulletChar, string.Empty);

                        if (!string.IsNullOrEmpty(bulletReplacement)) {
                            text = text.Replace("•", bulletReplacement);
                        }

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return;
                        }

                        this._textControl.KillBugs();

                        // For API-driven controls, putting a copy on the clipboard is best effort,
                        // and the text goes through InsertText2 with empty contexts and zero word
                        // counts. For keystroke-driven controls, the clipboard must be set and the
                        // window must have or regain focus before the text is pasted; a focus
                        // failure throws.
                        if (!this._textControl.IsSendKeysUsedToInsertText) {
                            
                            // set the clipboard, but don't worry if it didn't work
                            try {
                                this._clipboard.SetText(text, TextDataFormat.Text);
                            } catch {
                            }

                            // Zero word counts ask for as little context as possible, so this is a
                            // plain replacement of the selection.
                            this.InsertText2(string.Empty, string.Empty, text, text, string.Empty, string.Empty, 0, 0);
                        } else {
                            this._clipboard.SetText(text, TextDataFormat.Text);

                            // Refocuses when needed, because the paste goes to whichever window
                            // has focus.
                            if (!this.EnsureDictationWindowHasFocus(true)) {
                                throw new Exception("Failed to transfer text because target window couldn't be focused");
                            }

                            this.PasteSelection();
                        }
                    }
                }
            );
        }

        /// <summary>
        /// Only refocuses the window, ignoring whether that worked, and calls KillBugs; no text or
        /// selection changes.
        /// </summary>
        public void CancelTransfer() {
            this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Empty);

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return;
                        }

                        this.EnsureDictationWindowHasFocus(true);

                        this._textControl.KillBugs();
                    }
                }
            );
        }

        /// <summary>
        /// Uses TryKillBugs rather than KillBugs before reading the whole text.
        /// </summary>
        public string GetAllText() {
            return this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Empty);

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return null;
                        }

                        this._textControl.TryKillBugs();
                        return this._textControl.GetText();
                    }
                }
            );
        }

        /// <summary>
        /// Returns the text of the current document in the target, except for whatever text is selected.  This may be a virtual selection, i.e. it doesn't have to be the real selection. 
        /// </summary>
        /// <returns>The text of the current document, in the target, except for whatever text is selected</returns>
        public string GetSelectableText() {
            // Passes the full text and the selection start to DictationTextProcessing, which
            // decides what counts as selectable.
            return this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Empty);

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return null;
                        }

                        this._textControl.TryKillBugs();

                        // Also uses TryKillBugs above, like GetAllText.
                        var text = this._textControl.GetText();

                        int selStart, selEnd;
                        this._textControl.GetSelection(out selStart, out selEnd);

                        return this.GetSelectableText(text, selStart);
                    }
                }
            );
        }


        /// <summary>
        /// Gets the left context
        /// </summary>
        /// <param name="wordCount"></param>
        /// <returns></returns>
        public string GetLeftContext(int wordCount) {
            // Left context is taken from the text before the selection start. An empty string
            // comes back for a caret at 0, a start past the end of the text, or context that ends
            // in protected text.
            return this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Format("wordCount={0}", wordCount));

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return null;
                        }

                        this._textControl.KillBugs();

                        var text = this._textControl.GetText();

                        int selStart, selEnd;
                        this._textControl.GetSelection(out selStart, out selEnd);

                        return this.GetLeftContext(wordCount, text, selStart);
                    }
                }
            );
        }

        /// <summary>
        /// Gets the right context    
        /// </summary>
        /// <param name="wordCount"></param>
        /// <returns></returns>
        public string GetRightContext(int wordCount) {
            // Right context is taken from the selection end, so any selected text is in neither
            // side.
            return this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Format("wordCount={0}", wordCount));

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return null;
                        }

                        this._textControl.KillBugs();

                        var text = this._textControl.GetText();

                        int selStart, selEnd;
                        this._textControl.GetSelection(out selStart, out selEnd);

                        return this.GetRightContext(wordCount, text, selEnd);
                    }
                }
            );
        }

        /// <summary>
        /// Gets the left/right contexts of the Dictation Target
        /// </summary>
        /// <param name="leftWordCount"></param>
        /// <param name="rightWordCount"></param>
        /// <returns></returns>
        public Context GetContext(int leftWordCount, int rightWordCount) {
            // Reads the selection once and builds left, right, selected, selectable and full text
            // from a single read of the text, so all parts agree.
            return this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Format("leftWordCount={0} rightWordCount={1}", leftWordCount, rightWordCount));

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return null;
                        }

                        this._textControl.KillBugs();

                        int selStart, selEnd;
                        this._textControl.GetSelection(out selStart, out selEnd);
                        _log.Debug(string.Format("selStart: {0}, selEnd: {1}", selStart, selEnd));

                        var context = GetContext(leftWordCount, rightWordCount, selStart, selEnd);
                        _log.Info(string.Format("context {0}", context));
                        return context;
                    }
                }
            );
        }

        /// <summary>
        /// Searches both ways from the caret, not limited to whole words; only the found flag is
        /// returned.
        /// </summary>
        public bool DoesTextExist(string text, bool ignoreCase) {
            return this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Format("text='{0}' ignoreCase={1}", TextUtil.EscapeCRLF(text), ignoreCase));

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return false;
                        }

                        this._textControl.KillBugs();

                        int textStart, textEnd;
                        return this.FindText(text, ignoreCase, out textStart, out textEnd);
                    }
                }
            );
        }

        /// <summary>
        /// Case-insensitive selection that also records correction state, through
        /// SelectTextIgnoreCaseOverload.
        /// </summary>
        public string SelectText(string text) {
            return this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info("text='" + TextUtil.EscapeCRLF(text) + "'");

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return null;
                        }

                        this._textControl.KillBugs();
                        return this.SelectTextIgnoreCaseOverload(text, true);
                    }
                }
            );
        }

        /// <summary>
        /// Sets the selection exactly as given; nothing here clamps the range to the text length.
        /// </summary>
        public void SelectRange(Range range) {
            this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Format("range='{0},{1}'", range.Start, range.End));

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return;
                        }

                        this._textControl.KillBugs();
                        this._textControl.SetSelection(range.Start, range.End);
                    }
                }
            );
        }

        /// <summary>
        /// Stores the raw selection without a window check or KillBugs. SetSavedSelection puts it
        /// back; if nothing was saved, it sets 0 to 0.
        /// </summary>
        public void SaveCurrentSelection() {
            this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        int selStart, selEnd;
                        this._textControl.GetSelection(out selStart, out selEnd);
                        this._savedSelStart = selStart;
                        this._savedSelEnd = selEnd;
                    }
                }
            );
        }

        public void SetSavedSelection() {
            this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        this._textControl.SetSelection(this._savedSelStart, this._savedSelEnd);
                    }
                }
            );
        }

        /// <summary>
        /// Selects text for correction and records the state that InsertCorrection and
        /// CancelCorrection use.
        /// </summary>
        public string SelectTextIgnoreCaseOverload(string text, bool ignoreCase) {
            return this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Format("text='{0}' ignoreCase={1}", TextUtil.EscapeCRLF(text), ignoreCase));

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return null;
                        }

                        this._textControl.KillBugs();

                        try {
                            // State is reset first, so nothing from an earlier selection survives
                            // into this one.
                            this.ResetSelectionBeforeCorrection();

                            int selStart, selEnd;
                            this._textControl.GetSelection(out selStart, out selEnd);

                            //if text is empty then that means we just need the current selection

                            if (string.IsNullOrEmpty(text)) {
                                // An empty text records the current selection as the target and
                                // leaves the before-correction bounds at -1, so a later restore
                                // does nothing.
                                this._selStartToBeCorrectedText = selStart;
                                this._selEndToBeCorrectedText = selEnd;

                                return null;
                            }

                            // The current selection is remembered before the search moves it.
                            this._selStartBeforeCorrection = selStart;
                            this._selEndBeforeCorrection = selEnd;

                            int textStart, textEnd;
                            // Whole-word search in both directions from the caret. A miss clears
                            // the state again and returns null; any exception does the same and is
                            // rethrown.
                            if (!this.FindText(text, ignoreCase, true, out textStart, out textEnd)) {
                                this.ResetSelectionBeforeCorrection();
                                return null;
                            }

                            this._selStartToBeCorrectedText = textStart;
                            this._selEndToBeCorrectedText = textEnd;
                            // Records the requested text, not the control's possibly differently
                            // cased match.
                            this._toBeCorrectedText = text;

                            this._textControl.SetSelection(textStart, textEnd);

                            return text;
                        }
                        catch {
                            this.ResetSelectionBeforeCorrection();
                            throw;
                        }
                    }
                }
            );
        }

        public string SelectNext() {
            return this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Empty);

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return null;
                        }

                        this._textControl.KillBugs();

                        // Uses the current selection as the search term. With no selection, or
                        // with protected text selected, null is returned and the selection stays
                        // as it was.
                        var value = this.GetSelectedText();

                        if (!string.IsNullOrEmpty(value)) {
                            int selStart, selEnd;
                            this._textControl.GetSelection(out selStart, out selEnd);

                            // Collapsing to the end makes the rightward search start after the
                            // current occurrence, so that occurrence is not found again; the
                            // search ignores case and matches whole words. If nothing is found,
                            // the caret stays collapsed at the old end.
                            this._textControl.SetSelection(selEnd, selEnd);

                            int textStart, textEnd;
                            if (this.FindText(value, false, true, true, out textStart, out textEnd, true)) {
                                this._textControl.SetSelection(textStart, textEnd);
                                return value;
                            }
                        }

                        return null;
                    }
                }
            );
        }

        public string SelectPrevious() {
            return this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Empty);

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return null;
                        }

                        this._textControl.KillBugs();

                        var value = this.GetSelectedText();

                        if (!string.IsNullOrEmpty(value)) {
                            int selStart, selEnd;
                            this._textControl.GetSelection(out selStart, out selEnd);

                            // Collapsing to the start makes the leftward search find the
                            // occurrence before the current one; if none is found, the caret stays
                            // at the old start.
                            this._textControl.SetSelection(selStart, selStart);

                            int textStart, textEnd;
                            if (this.FindText(value, true, false, true, out textStart, out textEnd, true)) {
                                this._textControl.SetSelection(textStart, textEnd);
                                return value;
                            }
                        }

                        return null;
                    }
                }
            );
        }

        public string SelectNextWord(int wordCount) {
            return this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Format("wordCount={0}", wordCount));

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return null;
                        }

                        this._textControl.KillBugs();

                        int selStart, selEnd;
                        this._textControl.GetSelection(out selStart, out selEnd);

                        //move to the end of the current selction

                        var startIndex = selEnd;

                        // Starting from the selection end lets repeated calls step forward through
                        // the text.
                        this._textControl.SetSelection(startIndex, startIndex);

                        //retrieve the text

                        var text = this._textControl.GetText();

                        int wordStart, wordEnd;
                        // DictationTextProcessing returns the words and their range; the range is
                        // selected only when the words are non-empty, otherwise the caret stays
                        // collapsed at the old end.
                        var words = this._dtp.GetNextWords(text, startIndex, wordCount, true, out wordStart, out wordEnd);

                        if (!string.IsNullOrEmpty(words)) {
                            this._textControl.SetSelection(wordStart, wordEnd);
                        }

                        return words;
                    }
                }
            );
        }

        public string SelectPreviousWord(int wordCount) {
            return this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Format("wordCount={0}", wordCount));

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return null;
                        }

                        this._textControl.KillBugs();

                        int selStart, selEnd;
                        this._textControl.GetSelection(out selStart, out selEnd);

                        //move to the beginning of the current selection

                        var startIndex = selStart;

                        // Mirror of SelectNextWord, starting from the selection start and
                        // collecting words before it.
                        this._textControl.SetSelection(startIndex, startIndex);

                        //retreive the text

                        var text = this._textControl.GetText();

                        int wordStart, wordEnd;
                        var words = this._dtp.GetPreviousWords(text, startIndex, wordCount, true, out wordStart, out wordEnd);

                        if (!string.IsNullOrEmpty(words)) {
                            this._textControl.SetSelection(wordStart, wordEnd);
                        }

                        return words;
                    }
                }
            );
        }

        public string SelectCurrentSentence() {
            return this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Empty);

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return null;
                        }

                        this._textControl.KillBugs();

                        int selStart, selEnd;
                        this._textControl.GetSelection(out selStart, out selEnd);

                        //retrieve the text

                        var text = this._textControl.GetText();

                        int sentenceStart, sentenceEnd;
                        // The sentence around the selection end is selected; when none is found,
                        // the caret collapses to the selection end.
                        var sentence = this._dtp.GetCurrentSentence(text, selEnd, true, out sentenceStart, out sentenceEnd);

                        if (!string.IsNullOrEmpty(sentence)) {
                            this._textControl.SetSelection(sentenceStart, sentenceEnd);
                        } else {
                            this._textControl.SetSelection(selEnd, selEnd);
                        }

                        return sentence;
                    }
                }
            );
        }

        public string SelectNextSentence() {
            return this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Empty);

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return null;
                        }

                        this._textControl.KillBugs();

                        int selStart, selEnd;
                        this._textControl.GetSelection(out selStart, out selEnd);

                        //retrieve the text

                        var text = this._textControl.GetText();

                        int sentenceStart, sentenceEnd;
                        // Searches from the selection end; when there is no result, the selection
                        // collapses there.
                        var sentence = this._dtp.GetNextSentence(text, selEnd, true, out sentenceStart, out sentenceEnd);

                        if (!string.IsNullOrEmpty(sentence)) {
                            //select the sentence
                            this._textControl.SetSelection(sentenceStart, sentenceEnd);
                        } else {
                            this._textControl.SetSelection(selEnd, selEnd);
                        }

                        return sentence;
                    }
                }
            );
        }

        public string SelectPreviousSentence() {
            return this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Empty);

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return null;
                        }

                        this._textControl.KillBugs();

                        int selStart, selEnd;
                        this._textControl.GetSelection(out selStart, out selEnd);

                        //retrieve the text

                        var text = this._textControl.GetText();

                        int sentenceStart, sentenceEnd;
                        // Searches from the selection start and collapses there when nothing is
                        // found.
                        var sentence = this._dtp.GetPreviousSentence(text, selStart, true, out sentenceStart, out sentenceEnd);

                        if (!string.IsNullOrEmpty(sentence)) {
                            this._textControl.SetSelection(sentenceStart, sentenceEnd);
                        } else {
                            this._textControl.SetSelection(selStart, selStart);
                        }

                        return sentence;
                    }
                }
            );
        }

        public string SelectCurrentParagraph() {
            return this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Empty);

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return null;
                        }

                        this._textControl.KillBugs();

                        int selStart, selEnd;
                        this._textControl.GetSelection(out selStart, out selEnd);

                        //retrieve the text
                        var text = this._textControl.GetText();

                        int paraStart, paraEnd;
                        // The paragraph around the selection end is selected; an empty result
                        // collapses the caret to the selection end.
                        var paragraph = this._dtp.GetCurrentParagraph(text, selEnd, true, out paraStart, out paraEnd);

                        if (paragraph != string.Empty) {
                            this._textControl.SetSelection(paraStart, paraEnd);
                        } else {
                            this._textControl.SetSelection(selEnd, selEnd);
                        }

                        return paragraph;
                    }
                }
            );
        }

        public string SelectNextParagraph() {
            return this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Empty);

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return null;
                        }

                        this._textControl.KillBugs();

                        int selStart, selEnd;
                        this._textControl.GetSelection(out selStart, out selEnd);

                        //retrieve the text
                        var text = this._textControl.GetText();

                        int paraStart, paraEnd;
                        // Looks ahead from the selection end.
                        var paragraph = this._dtp.GetNextParagraph(text, selEnd, true, out paraStart, out paraEnd);

                        if (paragraph != string.Empty) {
                            this._textControl.SetSelection(paraStart, paraEnd);
                        } else {
                            this._textControl.SetSelection(selEnd, selEnd);
                        }

                        return paragraph;
                    }
                }
            );
        }

        public string SelectPreviousParagraph() {
            return this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Empty);

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return null;
                        }

                        this._textControl.KillBugs();

                        int selStart, selEnd;
                        this._textControl.GetSelection(out selStart, out selEnd);

                        //retrieve the text
                        var text = this._textControl.GetText();

                        int paraStart, paraEnd;
                        // Looks back from the selection start.
                        var paragraph = this._dtp.GetPreviousParagraph(text, selStart, true, out paraStart, out paraEnd);

                        if (paragraph != string.Empty) {
                            this._textControl.SetSelection(paraStart, paraEnd);
                        } else {
                            this._textControl.SetSelection(selStart, selStart);
                        }

                        return paragraph;
                    }
                }
            );
        }

        public string SelectWordThroughWord(string startWord, string endWord) {
            return this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info("startWord='" + startWord + "' endWord='" + endWord + "'");

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return null;
                        }

                        this._textControl.KillBugs();

                        // GetAllText is the public method, so the lock is re-entered and
                        // TryKillBugs runs after the KillBugs above.
                        var text = this.GetAllText();

                        int selStart, selEnd;
                        this._textControl.GetSelection(out selStart, out selEnd);
                        // The selection before correction is recorded even if no match follows;
                        // the correction range is written only on success, so a miss keeps any
                        // earlier range.
                        this._selStartBeforeCorrection = selStart;
                        this._selEndBeforeCorrection = selEnd;

                        // DictationTextProcessing searches from the selection start and overwrites
                        // selStart and selEnd with the span from the start word through the end
                        // word. A miss returns the empty string, not null.
                        if (!this._dtp.FindTextBetweenWords(startWord, endWord, text, selStart, out selStart, out selEnd)) {
                            return string.Empty;
                        }

                        this._textControl.SetSelection(selStart, selEnd);

                        // The selected text is read back from the control, so the recorded
                        // correction text is what the control actually selected; it comes back
                        // empty if the selection includes protected text.
                        var selectedText = this.GetSelectedText();
                        this._selStartToBeCorrectedText = selStart;
                        this._selEndToBeCorrectedText = selEnd;
                        this._toBeCorrectedText = selectedText;

                        _log.Info(string.Format("selStart={0} selEnd={1} selectedText='{2}'", selStart, selEnd, selectedText));
                        return selectedText;
                    }
                }
            );
        }

        /// <summary>
        /// Select all text in the Dictation Target
        /// </summary>
        public void SelectAll() {
            this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Empty);

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return;
                        }

                        this._textControl.KillBugs();
                        // -1 as the end is passed to the control unchanged, leaving the control to
                        // treat it as the end of the text.
                        this._textControl.SetSelection(0, -1);
                    }
                }
            );
        }

        public void UnselectText() {
            this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Empty);

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return;
                        }

                        int selStart, selEnd;
                        this._textControl.KillBugs();
                        this._textControl.GetSelection(out selStart, out selEnd);
                        // Collapses to the end of the selection, so the caret stays after any
                        // selected text.
                        this._textControl.SetSelection(selEnd, selEnd);
                    }
                }
            );
        }

        /// <summary>
        /// Raw selection, read without a window check or KillBugs.
        /// </summary>
        public Range GetSelectedRange() {
            return this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        var selStart = 0;
                        var selEnd = 0;
                        this._textControl.GetSelection(out selStart, out selEnd);
                        return new Range(selStart, selEnd);
                    }
                });
        }


        public string GetSelectedText() {
            return this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Empty);

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return null;
                        }

                        this._textControl.KillBugs();

                        var text = this._textControl.GetText();
                        // Reads the whole text and the selection, then slices out the selected
                        // part; the private overload handles clamping and protected text.
                        return this.GetSelectedText(text);
                    }
                }
            );
        }

        public CompressedClipboardData GetSelectionClipboard() {
            return this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        // Copies through the control and returns what the clipboard holds
                        // afterwards, which replaces the user's clipboard contents.
                        this.CopySelection();
                        return this._clipboard.GetData();
                    }
                }
            );
        }

        /// <summary>
        /// Inserts a correction over the recorded target and then tries to put the user's earlier
        /// selection back. It expects a prior SelectTextIgnoreCaseOverload or SelectWordThroughWord
        /// on the same field.
        /// </summary>
        public void InsertCorrection(string leftContext, string adjustedLeftContext, string text, string adjustedText, string rightContext, string adjustedRightContext, bool bold = false, bool italic = false, bool underline = false) {
            this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.InfoFormat("leftContext='{0}' adjustedLeftContext='{1}' text='{2}' adjustedText='{3}' rightContext='{4}' adjustedRightContext='{5}'",
                            TextUtil.EscapeCRLF(leftContext), TextUtil.EscapeCRLF(adjustedLeftContext), TextUtil.EscapeCRLF(text), TextUtil.EscapeCRLF(adjustedText), TextUtil.EscapeCRLF(rightContext), TextUtil.EscapeCRLF(adjustedRightContext));

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return;
                        }

                        // Throws only when focusing fails and the control does not report
                        // target-window support; with that support, the insertion goes ahead
                        // without focus.
                        if (!this.EnsureDictationWindowHasFocus(true) && !this.IsTargetWindowSupported) {
                            var msg = string.Format("Failed to insert correction into {0} because target window {1} couldn't be focused", this.ToString(), this._dictationWindow);
                            _log.Error(msg);
                            throw new Exception(msg);
                        }

                        this._textControl.KillBugs();

                        // The target is reselected only when one of its bounds is above zero, so
                        // the reset value -1 and a range of 0 to 0 leave the current selection
                        // alone.
                        if (this._selStartToBeCorrectedText > 0 || this._selEndToBeCorrectedText > 0) {
                            this._textControl.SetSelection(this._selStartToBeCorrectedText, this._selEndToBeCorrectedText);
                        }

                        // Uses the InsertText defaults of four left words and one right word.
                        this.InsertText(leftContext, adjustedLeftContext, text, adjustedText, rightContext, adjustedRightContext);

                        if (this.CanBoldItalicUnderline && !string.IsNullOrWhiteSpace(text)) {
                            // The styled range runs from the target start over the length of the
                            // adjusted text: a target at 20 and "Fixed" gives 20 to 25. Styling is
                            // skipped when the raw text is blank or the control cannot format.
                            var end = this._selStartToBeCorrectedText + adjustedText.Length;

                            try {
                                if (bold || italic || underline) {
                                    // Each requested toggle runs in turn on the same selected
                                    // range.
                                    this._textControl.SetSelection(this._selStartToBeCorrectedText, end);

                                    if (bold) {
                                        this.ToggleBoldOnSelection();
                                    }

                                    if (italic) {
                                        this.ToggleItalicOnSelection();
                                    }

                                    if (underline) {
                                        this.ToggleUnderlineOnSelection();
                                    }

                                    // sleep a bit before resetting the selection so that some bold/italic/underline toggles work
                                    Thread.Sleep(50);
                                    // Leaves the caret after the corrected text before the earlier
                                    // selection is restored.
                                    this._textControl.SetSelection(end, end);
                                }
                            }
                            catch (Exception ex) {
                                // prob bc no font is there... reset the selection
                                this._textControl.SetSelection(end, end);
                                // An exception while styling also leaves the caret at the end of
                                // the corrected text, so the restore proceeds from the same place.
                                _log.Warn("Couldn't style correction text", ex);
                            }
                        }

                        // reset the selection to what it was before
                        this.RestoreSelectionBeforeCorrection(leftContext, adjustedLeftContext, this._toBeCorrectedText, adjustedText, rightContext, adjustedRightContext);
                    }
                }
            );
        }

        /// <summary>
        /// Leaves the text untouched: refocuses (throwing on failure), reselects the target if one
        /// was recorded, and restores the earlier selection with empty context strings, so no
        /// length shift is applied.
        /// </summary>
        public void CancelCorrection() {
            this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Empty);

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return;
                        }

                        if (!this.EnsureDictationWindowHasFocus(true)) {
                            throw new Exception("Failed to refocus target window after cancelling correction");
                        }

                        this._textControl.KillBugs();

                        if (this._selStartToBeCorrectedText > 0 || this._selEndToBeCorrectedText > 0) {
                            this._textControl.SetSelection(this._selStartToBeCorrectedText, this._selEndToBeCorrectedText);
                        }

                        // The parameterless restore always clears the correction state afterwards.
                        this.RestoreSelectionBeforeCorrection();
                    }
                }
            );
        }

        /// <summary>
        /// Gets the position of the caret in the Dictation Target client coordinates
        /// </summary>
        /// <returns>Caret position in the Dictation Target client coordinates</returns>
        public Rectangle GetClientCaretRectangle() {
            // Prefers the control's own caret rectangle. Otherwise it returns Rectangle.Empty for
            // remote apps or when the window is not focused, and only then measures the system
            // caret.
            return this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Empty);

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return Rectangle.Empty;
                        }

                        this._textControl.KillBugs();

                        var caretRec = this._textControl.GetCaretRec();

                        if (caretRec != Rectangle.Empty) {
                            return caretRec;
                        }

                        if (this.IsRemoteApp) {
                            return Rectangle.Empty;
                        }

                        if (!this.DoesWindowHaveFocus(this._dictationWindow)) {
                            return Rectangle.Empty;
                        }

                        int selStart, selEnd;

                        // When GetSelection returns nonzero, the selection is collapsed to its end
                        // for measuring and then set back, so the rectangle belongs to the
                        // selection end; a zero return measures the caret as it is.
                        if (this._textControl.GetSelection(out selStart, out selEnd) != 0) {
                            this._textControl.SetSelection(selEnd, selEnd);

                            this._caret.GetClientRectangle(out caretRec);

                            this._textControl.SetSelection(selStart, selEnd);
                        } else {
                            this._caret.GetClientRectangle(out caretRec);
                        }

                        return caretRec;
                    }
                });
        }

        public RECT GetPortableClientCaretRectangle() {
            _log.Info(string.Empty);
            // Not locked itself; the conversion happens after GetClientCaretRectangle has released
            // the lock.
            return new RECT(this.GetClientCaretRectangle());
        }

        #endregion

        #region Editing Methods

        /// <summary>
        /// Moves the caret to the start of the nearest case-insensitive, whole-word match in either
        /// direction; no text is inserted here. Empty text or no match leaves the caret alone.
        /// </summary>
        public void InsertBefore(string text) {
            this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info("text='" + TextUtil.EscapeCRLF(text) + "'");

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return;
                        }

                        this._textControl.KillBugs();

                        if (string.IsNullOrEmpty(text)) {
                            return;
                        }

                        int textStart, textEnd;
                        if (this.FindText(text, true, true, out textStart, out textEnd)) {
                            this._textControl.SetSelection(textStart, textStart);
                        }
                    }
                }
            );
        }

        /// <summary>
        /// Same search as InsertBefore, but the caret goes to the end of the match.
        /// </summary>
        public void InsertAfter(string text) {
            this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info("text='" + TextUtil.EscapeCRLF(text) + "'");

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return;
                        }

                        this._textControl.KillBugs();

                        if (string.IsNullOrEmpty(text)) {
                            return;
                        }

                        int textStart, textEnd;
                        if (this.FindText(text, true, true, out textStart, out textEnd)) {
                            this._textControl.SetSelection(textEnd, textEnd);
                        }
                    }
                }
            );
        }

        public void MoveToNextField() {
            this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Empty);

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return;
                        }

                        this._textControl.KillBugs();

                        // Bracket removal runs before the selection and text are read, because
                        // deleting two characters shifts every later index.
                        if (FieldCommandsRemoveSelectedFieldBrackets) {
                            this.RemoveCurrentField();
                        }

                        int selStart, selEnd;

                        //retrieve the text

                        this._textControl.GetSelection(out selStart, out selEnd);

                        var text = this._textControl.GetText();

                        int fieldStart, fieldEnd;
                        // Searches forward from the selection end; if no field is found, the
                        // selection is unchanged.
                        if (!string.IsNullOrEmpty(this._dtp.GetNextField(text, selEnd, out fieldStart, out fieldEnd))) {
                            this._textControl.SetSelection(fieldStart, fieldEnd);
                        }

                        _log.Info("done");
                    }
                }
            );
        }

        public void MoveToNextEmptyField() {
            this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Empty);

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return;
                        }

                        this._textControl.KillBugs();

                        if (FieldCommandsRemoveSelectedFieldBrackets) {
                            this.RemoveCurrentField();
                        }

                        int selStart, selEnd;

                        //retrieve the text

                        this._textControl.GetSelection(out selStart, out selEnd);

                        var text = this._textControl.GetText();

                        int fieldStart, fieldEnd;
                        // Same as MoveToNextField, but DictationTextProcessing looks only for
                        // empty fields.
                        if (!string.IsNullOrEmpty(this._dtp.GetNextEmptyField(text, selEnd, out fieldStart, out fieldEnd))) {
                            this._textControl.SetSelection(fieldStart, fieldEnd);
                        }
                    }
                }
            );
        }

        public void MoveToPreviousField() {
            this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Empty);

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return;
                        }

                        this._textControl.KillBugs();

                        if (FieldCommandsRemoveSelectedFieldBrackets) {
                            this.RemoveCurrentField();
                        }

                        int selStart, selEnd;

                        //retrieve the text

                        this._textControl.GetSelection(out selStart, out selEnd);

                        var text = this._textControl.GetText();

                        int fieldStart, fieldEnd;
                        // Searches backward from the selection start.
                        if (!string.IsNullOrEmpty(this._dtp.GetPreviousField(text, selStart, out fieldStart, out fieldEnd))) {
                            this._textControl.SetSelection(fieldStart, fieldEnd);
                        }
                    }
                }
            );
        }

        public void MoveToPreviousEmptyField() {
            this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Empty);

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return;
                        }

                        this._textControl.KillBugs();

                        if (FieldCommandsRemoveSelectedFieldBrackets) {
                            this.RemoveCurrentField();
                        }

                        int selStart, selEnd;

                        //retrieve the text

                        this._textControl.GetSelection(out selStart, out selEnd);

                        var text = this._textControl.GetText();

                        int fieldStart, fieldEnd;
                        // Searches backward from the selection start for an empty field only.
                        if (!string.IsNullOrEmpty(this._dtp.GetPreviousEmptyField(text, selStart, out fieldStart, out fieldEnd))) {
                            this._textControl.SetSelection(fieldStart, fieldEnd);
                        }
                    }
                }
            );
        }

        public void MoveToFirstField() {
            this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Empty);

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return;
                        }

                        this._textControl.KillBugs();

                        if (FieldCommandsRemoveSelectedFieldBrackets) {
                            this.RemoveCurrentField();
                        }

                        //retrieve the text

                        var text = this._textControl.GetText();

                        int fieldStart, fieldEnd;
                        // The first field is found from the whole text, regardless of where the
                        // caret is.
                        if (!string.IsNullOrEmpty(this._dtp.GetFirstField(text, out fieldStart, out fieldEnd))) {
                            this._textControl.SetSelection(fieldStart, fieldEnd);
                        }
                    }
                }
            );
        }

        public void MoveToFirstEmptyField() {
            this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Empty);

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return;
                        }

                        this._textControl.KillBugs();

                        if (FieldCommandsRemoveSelectedFieldBrackets) {
                            this.RemoveCurrentField();
                        }

                        //retrieve the text

                        var text = this._textControl.GetText();

                        int fieldStart, fieldEnd;
                        // Whole-text search for the first empty field.
                        if (!string.IsNullOrEmpty(this._dtp.GetFirstEmptyField(text, out fieldStart, out fieldEnd))) {
                            this._textControl.SetSelection(fieldStart, fieldEnd);
                        }
                    }
                }
            );
        }

        public void MoveToLastField() {
            this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Empty);

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return;
                        }

                        this._textControl.KillBugs();

                        if (FieldCommandsRemoveSelectedFieldBrackets) {
                            this.RemoveCurrentField();
                        }

                        //retrieve the text

                        var text = this._textControl.GetText();

                        int fieldStart, fieldEnd;
                        // Whole-text search for the last field.
                        if (!string.IsNullOrEmpty(this._dtp.GetLastField(text, out fieldStart, out fieldEnd))) {
                            this._textControl.SetSelection(fieldStart, fieldEnd);
                        }
                    }
                }
            );
        }

        public void MoveToLastEmptyField() {
            this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Empty);

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return;
                        }

                        this._textControl.KillBugs();

                        if (FieldCommandsRemoveSelectedFieldBrackets) {
                            this.RemoveCurrentField();
                        }

                        //retrieve the text

                        var text = this._textControl.GetText();

                        int fieldStart, fieldEnd;
                        // Whole-text search for the last empty field.
                        if (!string.IsNullOrEmpty(this._dtp.GetLastEmptyField(text, out fieldStart, out fieldEnd))) {
                            this._textControl.SetSelection(fieldStart, fieldEnd);
                        }
                    }
                }
            );
        }

        /// <summary>
        /// Removes the square brackets of every field while keeping their contents, and keeps the
        /// selection on the same text. A setting, read before the lock is taken, chooses between
        /// two modes: deleting brackets in place, or rewriting the whole text.
        /// </summary>
        public void RemoveAllFields() {
            this.ExecuteMethod(
                () => {
                    // This flag control whether or not all text in the field is saved (most general replace all the text) or whether or not to remove just the brackets (more efficient, but possible for field to become non-indexible is the ocurrs after an end bracket)
                    bool replaceAllText = AppSettings.Get(SettingKeys.ReplaceAllTextWhenRemovingAllFields, false);

                    lock (this._syncOps) {
                        _log.Info(string.Empty);

                        var sw = new Stopwatch();
                        sw.Start();

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return;
                        }

                        // StartProcedure and StopProcedure bracket the whole edit on the control.
                        var proc = this._textControl.StartProcedure();

                        this._textControl.KillBugs();
                        var selectedRange = this.GetSelectedRange();

                        // A field is a bracket pair with no bracket inside it, so "[a]" matches,
                        // and in "[[a]]" only the inner "[a]" does.
                        var regex = new Regex(@"\[(?<inField>[^\[\]]*)\]");
                        var text = this._textControl.GetText();
                        var matches = regex.Matches(text);

                        var numBracketFieldIndexesBeforeSelectionStart = 0;
                        var numBracketFieldIndexesBeforeSelectionEnd = 0;
                        var numBracketChars = 0;

                        // Counts the bracket characters removed before each selection bound: a
                        // field ending at or before the bound removes 2, and a field that starts
                        // before the bound but ends after it removes only its opening bracket. For
                        // "a [x] b" with the caret at 7, the field ends at 5, so the caret moves
                        // to 5, the end of "a x b".
                        foreach (Match match in matches) {
                            var lo = match.Index;
                            var hi = match.Index + match.Length;

                            if (hi <= selectedRange.Start) {
                                numBracketFieldIndexesBeforeSelectionStart += 2;
                            } else if (lo < selectedRange.Start) {
                                numBracketFieldIndexesBeforeSelectionStart++;
                            }

                            if (hi <= selectedRange.End) {
                                numBracketFieldIndexesBeforeSelectionEnd += 2;
                            } else if (lo < selectedRange.End) {
                                numBracketFieldIndexesBeforeSelectionEnd++;
                            }


                            if (!replaceAllText) {
                                // Each earlier field has already lost two characters, so the
                                // opening bracket sits at the match index minus numBracketChars.
                                // After it is deleted, the closing bracket is one place left of
                                // its shifted position: for a second field "[y]" at index 8, the
                                // opening bracket is deleted at 6 and the closing one is then at
                                // 7, selected as 7 to 8.
                                var lowerIndex = match.Index - numBracketChars;
                                var upperIndex = lowerIndex + match.Length - 1; // - 1 since we're only deleting one at a time

                                this._textControl.SetSelection(lowerIndex, lowerIndex + 1);

                                // For TeEdit controls, each selection and deletion step is
                                // followed by a 50 ms pause.
                                if (this._textControl.IsTeEdit) {
                                    Thread.Sleep(50);
                                }

                                this._textControl.DeleteSelection();

                                if (this._textControl.IsTeEdit) {
                                    Thread.Sleep(50);
                                }

                                this._textControl.SetSelection(upperIndex - 1, upperIndex);

                                if (this._textControl.IsTeEdit) {
                                    Thread.Sleep(50);
                                }

                                this._textControl.DeleteSelection();

                                if (this._textControl.IsTeEdit) {
                                    Thread.Sleep(50);
                                }

                                // Two characters gone from this field shift every later match.
                                numBracketChars += 2;
                            }
                        }

                        // Replace-all mode builds the bracket-free text from the named group and
                        // writes it over a full selection through TransferText, so it follows
                        // TransferText's clipboard or keystroke route.
                        if (replaceAllText) {
                            // Replace the text with the NonFields example
                            var newText = regex.Replace(text, "${inField}");
                            // Select entire range
                            this.SelectAll();
                            // Replace Selection
                            this.TransferText(newText);
                        }

                        // The new bounds are clamped to the range 0 through the current text
                        // length.
                        var newSelectionStart = selectedRange.Start - numBracketFieldIndexesBeforeSelectionStart;
                        var newSelectionEnd = selectedRange.End - numBracketFieldIndexesBeforeSelectionEnd;

                        var textLength = this._textControl.GetTextLength();
                        if (newSelectionStart >= textLength) {
                            newSelectionStart = textLength;
                        }

                        if (newSelectionEnd >= textLength) {
                            newSelectionEnd = textLength;
                        }

                        if (newSelectionStart <= 0) {
                            newSelectionStart = 0;
                        }

                        if (newSelectionEnd <= 0) {
                            newSelectionEnd = 0;
                        }

                        // Re-Select the last selection, minus the trailing too many
                        var newSelectedRange = new Range(newSelectionStart, newSelectionEnd);
                        // Goes through the public SelectRange, which re-enters the lock and checks
                        // the window again.
                        this.SelectRange(newSelectedRange);

                        try {
                            // A scroll failure is logged but does not stop StopProcedure or the
                            // timing log.
                            this.ScrollCaret();
                        } catch {
                            _log.Info("ScrollCaret() failed");
                        }

                        this._textControl.StopProcedure(proc);

                        sw.Stop();
                        _log.Info(string.Format("RemoveAllFields took {0}ms", sw.ElapsedMilliseconds));
                    }
                }
            );
        }

        public void MoveToBeginningOfSentence() {
            this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Empty);

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return;
                        }

                        this._textControl.KillBugs();

                        int selStart, selEnd;
                        this._textControl.GetSelection(out selStart, out selEnd);

                        var text = this._textControl.GetText();

                        int sentenceStart, sentenceEnd;
                        // The sentence is looked up from the selection start and the caret goes to
                        // its beginning; with no sentence, the caret collapses to the selection
                        // end.
                        var sentence = this._dtp.GetCurrentSentence(text, selStart, true, out sentenceStart, out sentenceEnd);

                        if (sentence != string.Empty) {
                            this._textControl.SetSelection(sentenceStart, sentenceStart);
                        } else {
                            this._textControl.SetSelection(selEnd, selEnd);
                        }
                    }
                }
            );
        }

        public void MoveToEndOfSentence() {
            this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Empty);

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return;
                        }

                        this._textControl.KillBugs();

                        int selStart, selEnd;
                        this._textControl.GetSelection(out selStart, out selEnd);

                        var text = this._textControl.GetText();

                        int sentenceStart, sentenceEnd;
                        // Looked up from the selection end; the caret goes to the sentence end, or
                        // stays at the selection end.
                        var sentence = this._dtp.GetCurrentSentence(text, selEnd, true, out sentenceStart, out sentenceEnd);

                        if (sentence != string.Empty) {
                            this._textControl.SetSelection(sentenceEnd, sentenceEnd);
                        } else {
                            this._textControl.SetSelection(selEnd, selEnd);
                        }
                    }
                }
            );
        }

        public void MoveToBeginningOfParagraph() {
            this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Empty);

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return;
                        }

                        this._textControl.KillBugs();

                        int paraStart, paraEnd;
                        // Leftward, case-insensitive search for the paragraph marker; the caret
                        // goes just after the nearest marker before it, or to 0 when there is
                        // none.
                        var index = this.FindText(this._textControl.ParagraphMarker, true, false, true, out paraStart, out paraEnd) ? paraEnd : 0;

                        this._textControl.SetSelection(index, index);
                    }
                }
            );
        }

        public void MoveToEndOfParagraph() {
            this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Empty);

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return;
                        }

                        int paraStart, paraEnd;
                        // Rightward search; the caret goes to the start of the next marker, or to
                        // the text length when there is none.
                        var index = this.FindText(this._textControl.ParagraphMarker, false, true, true, out paraStart, out paraEnd) ? paraStart : this._textControl.GetTextLength();

                        this._textControl.SetSelection(index, index);
                    }
                }
            );
        }

        public void MoveToBeginningOfDocument() {
            this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Empty);

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return;
                        }

                        this._textControl.KillBugs();

                        this._textControl.SetSelection(0, 0);
                    }
                }
            );
        }

        public void MoveToEndOfDocument() {
            this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Empty);

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return;
                        }

                        this._textControl.KillBugs();

                        // Places the caret after the last character.
                        var end = this._textControl.GetTextLength();

                        this._textControl.SetSelection(end, end);
                    }
                }
            );
        }

        /// <summary>
        /// Marked obsolete with the error flag set, so code calling it on this class fails to
        /// compile; the body does nothing. The other obsolete members follow the same pattern.
        /// </summary>
        [Obsolete("Uppercase has been deprecated. Handlers no longer uppercase arbitrary text.", true)]
        public void Uppercase(string text) {
            // Do nothing... so all handlers don't have to implement this
        }

        [Obsolete("Lowercase has been deprecated. Handlers no longer lower case arbitrary text.", true)]
        public void Lowercase(string text) {
            // Do nothing... so all handlers don't have to implement this
        }

        [Obsolete("Propercase has been deprecated. Handlers no longer proper case arbitrary text.", true)]
        public void Propercase(string text) {
            // Do nothing... so all handlers don't have to implement this
        }

        public void UppercaseSelection() {
            this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Empty);

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return;
                        }

                        this._textControl.KillBugs();
                        // Replaces the selection with its uppercase form, using the current
                        // culture, by inserting over it.
                        var selectedText = this.GetSelectedText().ToUpper();
                        this._textControl.InsertText(selectedText);
                    }
                }
            );
        }

        public void LowercaseSelection() {
            this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Empty);

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return;
                        }

                        this._textControl.KillBugs();
                        // Replaces the selection with its lowercase form, using the current
                        // culture.
                        var selectedText = this.GetSelectedText().ToLower();
                        this._textControl.InsertText(selectedText);
                    }
                }
            );
        }

        public void PropercaseSelection() {
            this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Empty);

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return;
                        }

                        this._textControl.KillBugs();
                        var selectedText = this.GetSelectedText();
                        // Lowercasing first is needed because ToTitleCase leaves all-capital words
                        // unchanged: "hELLO WORLD" becomes "hello world" and then "Hello World".
                        var value = Thread.CurrentThread.CurrentCulture.TextInfo.ToTitleCase(selectedText.ToLower());
                        this._textControl.InsertText(value);
                    }
                }
            );
        }

        [Obsolete("ToggleBold has been deprecated. Handlers no longer bold arbitrary text.", true)]
        public void ToggleBold(string text) {
            // Do nothing... so all handlers don't have to implement this
        }

        [Obsolete("ToggleItalic has been deprecated. Handlers no longer italicize arbitrary text.", true)]
        public void ToggleItalic(string text) {
            // Do nothing... so all handlers don't have to implement this
        }

        [Obsolete("ToggleUnderline has been deprecated. Handlers no longer underline arbitrary text.", true)]
        public void ToggleUnderline(string text) {
            // Do nothing... so all handlers don't have to implement this
        }

        public void ToggleBoldOnSelection() {
            this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Empty);

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return;
                        }

                        this._textControl.KillBugs();
                        // Formatting is left to the control, which acts on the current selection.
                        this._textControl.FormatText(TextFormat.Bold);
                    }
                }
            );
        }

        public void ToggleItalicOnSelection() {
            this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Empty);

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return;
                        }

                        this._textControl.FormatText(TextFormat.Italic);
                    }
                }
            );
        }

        public void ToggleUnderlineOnSelection() {
            this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Empty);

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return;
                        }

                        this._textControl.KillBugs();
                        this._textControl.FormatText(TextFormat.Underline);
                    }
                }
            );
        }

        public void CutSelection() {
            this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Empty);

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return;
                        }

                        this._textControl.Cut();
                    }
                }
            );
        }

        public void CopySelection() {
            this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Empty);

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return;
                        }

                        this._textControl.KillBugs();
                        this._textControl.Copy();
                    }
                }
            );
        }

        /// <summary>
        /// Pastes whatever the clipboard holds into the control at its selection.
        /// </summary>
        public void PasteSelection() {
            this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Empty);

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return;
                        }

                        this._textControl.Paste();
                    }
                }
            );
        }

        /// <summary>
        /// Obsolete with the error flag set; any direct use fails to compile, and the getter
        /// returns true.
        /// </summary>
        [Obsolete("IsRtfSupported has been deprecated. All handlers now attempt to paste rich text through the Clipboard.", true)]
        public bool IsRtfSupported {
            get {
                return true; //all handlers can now attempt to paste styled text through the Clipboard
            }
        }

        public void DeleteSelection() {
            this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Empty);

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return;
                        }

                        this._textControl.KillBugs();
                        this._textControl.DeleteSelection();
                    }
                }
            );
        }

        /// <summary>
        /// Deletes the selection together with surrounding spacing chosen by
        /// DictationTextProcessing.
        /// </summary>
        public void DeleteSelectionAdjustingText() {
            this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Empty);

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return;
                        }

                        this._textControl.KillBugs();

                        int selStart, selEnd;

                        //retrieve selection and text before deletion

                        int adjStart, adjEnd, replaceTextIndex;
                        var text = this._textControl.GetText();
                        this._textControl.GetSelection(out selStart, out selEnd);

                        // DictationTextProcessing returns a widened range to delete, optional
                        // replacement text, and an adjusted count of spaces after a sentence,
                        // based on this field's NumSpacesAfterSentence.
                        var replaceText = this._dtp.DeleteSelectedText(text, selStart, selEnd, out adjStart, out adjEnd, out replaceTextIndex, this.NumSpacesAfterSentence, out var adjustedNumSpacesAfterSentence);

                        // A negative start or an empty or reversed range means no adjustment could
                        // be computed, so nothing is deleted.
                        if (adjStart < 0 || adjEnd <= adjStart) {
                            _log.Warn("Failed to adjust spaces before deletion");
                            return;
                        }

                        //adjust the selection to include additional spaces
                        this._textControl.SetSelection(adjStart, adjEnd);
                        this._textControl.DeleteSelection();
                        // The caret sits at the start of the removed range before any replacement
                        // is typed.
                        this._textControl.SetSelection(adjStart, adjStart);

                        if (string.IsNullOrEmpty(replaceText)) {
                            return;
                        }
                        
                        //insert replacement text
                        this._textControl.InsertText(replaceText);

                        // After the replacement is inserted, the caret goes the adjusted number of
                        // spaces past the range start: a start of 30 with 2 spaces puts it at 32.
                        var boundaryIndex = adjStart + adjustedNumSpacesAfterSentence;

                        this._textControl.SetSelection(boundaryIndex, boundaryIndex);
                    }
                }
            );
        }

        public void DeleteNextWord(int wordCount) {
            this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Format("wordCount={0}", wordCount));

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return;
                        }

                        this._textControl.KillBugs();

                        int selStart, selEnd;

                        //retrieve selection and text before deletion

                        this._textControl.GetSelection(out selStart, out selEnd);

                        // Deletion starts at the selection end after the selection is collapsed
                        // there, so the selected text itself is not what gets removed.
                        var startIndex = selEnd;

                        this._textControl.SetSelection(startIndex, startIndex);

                        var text = this._textControl.GetText();

                        int adjStart, adjEnd, adjSelEnd;
                        // DictationTextProcessing returns the range to remove, replacement text,
                        // and how far before the end of the inserted replacement the caret should
                        // end up.
                        string newText = this._dtp.DeleteNextWords(text, startIndex, wordCount, out adjStart, out adjEnd, out adjSelEnd, this.NumSpacesAfterSentence);

                        if (adjStart < 0 || adjEnd <= adjStart) {
                            return;
                        }

                        this._textControl.SetSelection(adjStart, adjEnd);

                        // With replacement text, it is typed over the range and the caret moves
                        // back adjSelEnd places from where the insertion left it: a caret at 40
                        // with adjSelEnd 3 ends at 37. Without it, the range is deleted and the
                        // caret sits at its start.
                        if (newText != string.Empty) {
                            this._textControl.InsertText(newText);

                            this._textControl.GetSelection(out selStart, out selEnd);
                            selStart = selStart - adjSelEnd;

                            this._textControl.SetSelection(selStart, selStart);
                        } else {
                            this._textControl.DeleteSelection();
                            this._textControl.SetSelection(adjStart, adjStart);
                        }
                    }
                }
            );
        }

        public void DeletePreviousWord(int wordCount) {
            this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Format("wordCount={0}", wordCount));

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return;
                        }

                        this._textControl.KillBugs();

                        int selStart, selEnd;

                        //retrieve selection and text before deletion

                        this._textControl.GetSelection(out selStart, out selEnd);

                        // Mirror of DeleteNextWord, starting from the selection start.
                        var startIndex = selStart;

                        this._textControl.SetSelection(startIndex, startIndex);

                        var text = this._textControl.GetText();

                        int adjStart, adjEnd, adjSelEnd;
                        string newText = this._dtp.DeletePreviousWords(text, startIndex, wordCount, out adjStart, out adjEnd, out adjSelEnd, this.NumSpacesAfterSentence);

                        if (adjStart < 0 || adjEnd <= adjStart) {
                            return;
                        }

                        this._textControl.SetSelection(adjStart, adjEnd);

                        if (newText != string.Empty) {
                            this._textControl.InsertText(newText);

                            this._textControl.GetSelection(out selStart, out selEnd);
                            selStart = selStart - adjSelEnd;

                            this._textControl.SetSelection(selStart, selStart);
                        } else {
                            this._textControl.DeleteSelection();
                            this._textControl.SetSelection(adjStart, adjStart);
                        }
                    }
                }
            );
        }

        public void DeleteCurrentSentence() {
            this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Empty);

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return;
                        }

                        this._textControl.KillBugs();

                        int selStart, selEnd;

                        //retrieve selection and text before deletion

                        this._textControl.GetSelection(out selStart, out selEnd);

                        // Sentence and paragraph deletions share one pattern: collapse the
                        // selection, let DictationTextProcessing compute a range around that
                        // point, and delete it only when the start is non-negative and the range
                        // non-empty, leaving the caret at the range start.
                        var startIndex = selEnd;

                        this._textControl.SetSelection(startIndex, startIndex);

                        //delete the sentence

                        var text = this._textControl.GetText();

                        int adjStart, adjEnd;
                        this._dtp.DeleteCurrentSentence(text, startIndex, out adjStart, out adjEnd);

                        if (adjStart >= 0 && adjEnd > adjStart) {
                            this._textControl.SetSelection(adjStart, adjEnd);
                            this._textControl.DeleteSelection();
                            this._textControl.SetSelection(adjStart, adjStart);
                        }
                    }
                }
            );
        }

        public void DeleteNextSentence() {
            this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Empty);

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return;
                        }

                        this._textControl.KillBugs();

                        int selStart, selEnd;

                        //retrieve selection and text before deletion

                        this._textControl.GetSelection(out selStart, out selEnd);

                        // Starts from the selection end.
                        var startIndex = selEnd;

                        this._textControl.SetSelection(startIndex, startIndex);

                        //delete the sentence

                        var text = this._textControl.GetText();

                        int adjStart, adjEnd;
                        this._dtp.DeleteNextSentence(text, startIndex, out adjStart, out adjEnd);

                        if (adjStart >= 0 && adjEnd > adjStart) {
                            this._textControl.SetSelection(adjStart, adjEnd);
                            this._textControl.DeleteSelection();
                            this._textControl.SetSelection(adjStart, adjStart);
                        }
                    }
                }
            );
        }

        public void DeletePreviousSentence() {
            this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Empty);

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return;
                        }

                        this._textControl.KillBugs();

                        int selStart, selEnd;

                        //retrieve selection and text before deletion

                        this._textControl.GetSelection(out selStart, out selEnd);

                        // Starts from the selection start.
                        var startIndex = selStart;

                        this._textControl.SetSelection(startIndex, startIndex);

                        //delete the sentence

                        var text = this._textControl.GetText();

                        int adjStart, adjEnd;
                        this._dtp.DeletePreviousSentence(text, startIndex, out adjStart, out adjEnd);

                        if (adjStart >= 0 && adjEnd > adjStart) {
                            this._textControl.SetSelection(adjStart, adjEnd);
                            this._textControl.DeleteSelection();
                            this._textControl.SetSelection(adjStart, adjStart);
                        }
                    }
                }
            );
        }

        public void DeleteCurrentParagraph() {
            this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Empty);

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return;
                        }

                        this._textControl.KillBugs();

                        int selStart, selEnd;

                        //retrieve selection and text before deletion

                        this._textControl.GetSelection(out selStart, out selEnd);

                        // Starts from the selection end.
                        var startIndex = selEnd;

                        this._textControl.SetSelection(startIndex, startIndex);

                        //delete the paragraph

                        var text = this._textControl.GetText();

                        int adjStart, adjEnd;
                        this._dtp.DeleteCurrentParagraph(text, startIndex, out adjStart, out adjEnd);

                        if (adjStart >= 0 && adjEnd > adjStart) {
                            this._textControl.SetSelection(adjStart, adjEnd);
                            this._textControl.DeleteSelection();
                            this._textControl.SetSelection(adjStart, adjStart);
                        }
                    }
                }
            );
        }

        public void DeleteNextParagraph() {
            this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Empty);

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return;
                        }

                        this._textControl.KillBugs();

                        int selStart, selEnd;

                        //retrieve selection and text before deletion

                        this._textControl.GetSelection(out selStart, out selEnd);

                        // Starts from the selection end and looks for the following paragraph.
                        var startIndex = selEnd;

                        this._textControl.SetSelection(startIndex, startIndex);

                        //delete the paragraph

                        var text = this._textControl.GetText();

                        int adjStart, adjEnd;
                        this._dtp.DeleteNextParagraph(text, startIndex, out adjStart, out adjEnd);

                        if (adjStart >= 0 && adjEnd > adjStart) {
                            this._textControl.SetSelection(adjStart, adjEnd);
                            this._textControl.DeleteSelection();
                            this._textControl.SetSelection(adjStart, adjStart);
                        }
                    }
                }
            );
        }

        public void DeletePreviousParagraph() {
            this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Empty);

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return;
                        }

                        this._textControl.KillBugs();

                        int selStart, selEnd;

                        //retrieve selection and text before deletion

                        this._textControl.GetSelection(out selStart, out selEnd);

                        // Starts from the selection start and looks for the preceding paragraph.
                        var startIndex = selStart;

                        this._textControl.SetSelection(startIndex, startIndex);

                        //delete the paragraph

                        var text = this._textControl.GetText();

                        int adjStart, adjEnd;
                        this._dtp.DeletePreviousParagraph(text, startIndex, out adjStart, out adjEnd);

                        if (adjStart >= 0 && adjEnd > adjStart) {
                            this._textControl.SetSelection(adjStart, adjEnd);
                            this._textControl.DeleteSelection();
                            this._textControl.SetSelection(adjStart, adjStart);
                        }
                    }
                }
            );
        }

        public void ScrollUp() {
            this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Empty);

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return;
                        }

                        this._textControl.KillBugs();
                        // KillBugs runs both before and after the scroll.
                        this._textControl.ScrollUp();
                        this._textControl.KillBugs();
                    }
                }
            );
        }

        public void ScrollDown() {
            this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Empty);

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return;
                        }

                        this._textControl.KillBugs();
                        this._textControl.ScrollDown();
                        this._textControl.KillBugs();
                    }
                }
            );
        }

        public void ScrollCaret() {
            this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Empty);

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return;
                        }

                        this._textControl.KillBugs();
                        // Brings the caret into view; RemoveAllFields also calls this after
                        // restoring the selection.
                        this._textControl.ScrollCaret();
                        this._textControl.KillBugs();
                    }
                }
            );
        }

        #endregion

        #region Dictation Processing Methods

        public void SendKeys(string keys, int delay = -1) {
            this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Format("keys='{0}' delay={1}", keys, delay)); // don't escape crlf (e.g. in the increase delay command)

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return;
                        }

                        this._textControl.KillBugs();
                        // Keys go to the keyboard as a string, and a delay of -1 is passed through
                        // unchanged.
                        this._keyboard.SendKeys(keys, delay);
                    }
                }
            );
        }

        public void SendFdKeys(List<FdKey> keys, int delay = -1) {
            this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        // The key list is formatted through the keyboard only for this log line.
                        _log.Info(string.Format("keys='{0}' delay={1}", this._keyboard.GetKeysString(keys, SendKeyOptions.None, 1), delay)); // don't escape crlf (e.g. in the increase delay command)

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return;
                        }

                        this._textControl.KillBugs();
                        this._keyboard.SendKeys(keys, SendKeyOptions.None, 1, delay);
                    }
                }
            );
        }

        public void Undo() {
            this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Empty);

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return;
                        }

                        this._textControl.KillBugs();
                        this._textControl.Undo();
                    }
                }
            );
        }

        public void BoldNextWord(int wordCount) {
            this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Format("wordCount={0}", wordCount));

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return;
                        }

                        this._textControl.KillBugs();
                        // Selects the next words, toggles bold on them, then sends one Left key.
                        // If no words were found, the toggle acts on the collapsed caret.
                        this.SelectNextWord(wordCount);
                        this.ToggleBoldOnSelection();
                        this._keyboard.SendKeys(FdKey.Left);
                    }
                }
            );
        }

        public void BoldPreviousWord(int wordCount) {
            this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Format("wordCount={0}", wordCount));

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return;
                        }

                        this._textControl.KillBugs();
                        // Selects the previous words, toggles bold, sends one Right key, then
                        // calls StopFormatting for bold on the control.
                        this.SelectPreviousWord(wordCount);
                        this.ToggleBoldOnSelection();
                        this._keyboard.SendKeys(FdKey.Right);
                        this._textControl.StopFormatting(TextFormat.Bold);
                    }
                }
            );
        }

        public void ItalicizeNextWord(int wordCount) {
            this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Format("wordCount={0}", wordCount));

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return;
                        }

                        this._textControl.KillBugs();
                        // Same pattern as BoldNextWord with italic.
                        this.SelectNextWord(wordCount);
                        this.ToggleItalicOnSelection();
                        this._keyboard.SendKeys(FdKey.Left);
                    }
                }
            );
        }

        public void ItalicizePreviousWord(int wordCount) {
            this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Format("wordCount={0}", wordCount));

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return;
                        }

                        this._textControl.KillBugs();
                        // Same pattern as BoldPreviousWord with italic, ending with StopFormatting
                        // for italic.
                        this.SelectPreviousWord(wordCount);
                        this.ToggleItalicOnSelection();
                        this._keyboard.SendKeys(FdKey.Right);
                        this._textControl.StopFormatting(TextFormat.Italic);
                    }
                }
            );
        }

        public void UnderlineNextWord(int wordCount) {
            this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Format("wordCount={0}", wordCount));

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return;
                        }

                        this._textControl.KillBugs();
                        // Same pattern as BoldNextWord with underline.
                        this.SelectNextWord(wordCount);
                        this.ToggleUnderlineOnSelection();
                        this._keyboard.SendKeys(FdKey.Left);
                    }
                }
            );
        }

        public void UnderlinePreviousWord(int wordCount) {
            this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Format("wordCount={0}", wordCount));

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return;
                        }

                        this._textControl.KillBugs();
                        // Same pattern as BoldPreviousWord with underline.
                        this.SelectPreviousWord(wordCount);
                        this.ToggleUnderlineOnSelection();
                        this._keyboard.SendKeys(FdKey.Right);
                        this._textControl.StopFormatting(TextFormat.Underline);
                    }
                }
            );
        }

        public void LowercaseNextWord(int wordCount) {
            this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Format("wordCount={0}", wordCount));

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return;
                        }

                        this._textControl.KillBugs();
                        // Selects and then lowercases through LowercaseSelection, which re-enters
                        // the lock and reads the selection again.
                        this.SelectNextWord(wordCount);
                        this.LowercaseSelection();
                    }
                }
            );
        }

        public void LowercasePreviousWord(int wordCount) {
            this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Format("wordCount={0}", wordCount));

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return;
                        }

                        this._textControl.KillBugs();
                        // Selects previous words, then lowercases them.
                        this.SelectPreviousWord(wordCount);
                        this.LowercaseSelection();
                    }
                }
            );
        }

        public void UppercaseNextWord(int wordCount) {
            this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Format("wordCount={0}", wordCount));

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return;
                        }

                        this._textControl.KillBugs();
                        // Selects next words, then uppercases them.
                        this.SelectNextWord(wordCount);
                        this.UppercaseSelection();
                    }
                }
            );
        }

        public void UppercasePreviousWord(int wordCount) {
            this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Format("wordCount={0}", wordCount));

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return;
                        }

                        this._textControl.KillBugs();
                        // Selects previous words, then uppercases them.
                        this.SelectPreviousWord(wordCount);
                        this.UppercaseSelection();
                    }
                }
            );
        }

        public void PropercaseNextWord(int wordCount) {
            this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Format("wordCount={0}", wordCount));

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return;
                        }

                        this._textControl.KillBugs();
                        // Selects next words, then capitalizes each word through
                        // PropercaseSelection.
                        this.SelectNextWord(wordCount);
                        this.PropercaseSelection();
                    }
                }
            );
        }

        public void PropercasePreviousWord(int wordCount) {
            this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Format("wordCount={0}", wordCount));

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return;
                        }

                        this._textControl.KillBugs();
                        // Selects previous words, then capitalizes each word.
                        this.SelectPreviousWord(wordCount);
                        this.PropercaseSelection();
                    }
                }
            );
        }



        public void ToggleCase() {
            this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Empty);

                        if (!this.IsWindowValid(this._dictationWindow)) {
                            return;
                        }

                        this._textControl.KillBugs();
                        var text = this.GetSelectedText();
                        if (string.IsNullOrEmpty(text)) {
                            return;
                        }
                        // The last character decides the direction: "Hello" ends in a lowercase
                        // letter and becomes "HELLO", "HELLO" becomes "hello", and a last
                        // character that is not an uppercase letter, as in "ok 1", leads to
                        // uppercase.
                        text = Char.IsUpper(text.Last()) ? text.ToLower() : text.ToUpper();
                        this._textControl.InsertText(text);
                    }
                }
            );
        }

        public bool SelectLastDictationIfNoTextSelected(string lastDictatedText) {
            return this.ExecuteMethod(
                () => {
                    lock (this._syncOps) {
                        _log.Info(string.Empty);

                        // Returns false when something is selected. Otherwise it tries SelectText
                        // and returns true whether or not the text was found.
                        if (!string.IsNullOrEmpty(this.GetSelectedText())) {
                            return false;
                        }

                        this.SelectText(lastDictatedText);
                        return true;
                    }
                }
            );
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Adapts an action to the control's Func-based ExecuteMethod by returning true, which is
        /// discarded.
        /// </summary>
        private void ExecuteMethod(Action method) {
            _textControl.ExecuteMethod(() => {
                method();
                return true;
            });
        }

        /// <summary>
        /// Passes the delegate straight to the control, which decides how it runs.
        /// </summary>
        private T ExecuteMethod<T>(Func<T> method) {
            return _textControl.ExecuteMethod(method);
        }


        /// <summary>
        /// Reads the live selection and slices it out of text the caller has already read.
        /// </summary>
        private string GetSelectedText(string text) {
            int selStart, selEnd;
            this._textControl.GetSelection(out selStart, out selEnd);

            return this.GetSelectedText(text, selStart, selEnd);
        }

        private string GetSelectedText(string text, int selStart, int selEnd) {
            // Bounds past the end are clamped: with 10 characters and a selection of 8 to 15, the
            // slice is 8 to 10, two characters.
            if (selStart > text.Length) {
                _log.Info(string.Format("selStart({0}) > textLength({1}), setting selStart=textLength...", selStart, text.Length));
                selStart = text.Length;
            }

            if (selEnd > text.Length) {
                _log.Info(string.Format("selEnd({0}) > textLength({1}), setting selEnd=textLength...", selEnd, text.Length));
                selEnd = text.Length;
            }

            // Empty or reversed ranges give an empty string.
            if (selEnd - selStart <= 0) {
                _log.Info("selLength <= 0, returning empty string...");
                return string.Empty;
            }

            var selectedText = text.Substring(selStart, selEnd - selStart);

            // A selection containing protected text is reported as empty, so callers that act on
            // selected text see nothing to change.
            if (this._dtp.ContainsProtectedText(selectedText)) {
                _log.Info("selected text contains protected text, returning empty string...");
                selectedText = string.Empty;
            }

            return selectedText;
        }

        private string GetSelectableText(string text, int selStart) {
            // DictationTextProcessing decides what part of the text is selectable around the
            // selection start.
            text = this._dtp.GetSelectableText(text, selStart);
            return text;
        }


        private string GetLeftContext(int wordCt, string text, int selStart) {
            // A caret at 0 has nothing before it.
            if (selStart == 0) {
                _log.Info("selStart is 0, returning empty string...");
                return string.Empty;
            }

            if (selStart > text.Length) {
                _log.Info(string.Format("selStart({0}) > textLength({1}), returning empty string...", selStart, text.Length));
                return string.Empty;
            }

            // The text before the caret is trimmed to the requested word count by
            // DictationTextProcessing; "Hello world" with the caret at 5 hands over "Hello".
            var val = text.Substring(0, selStart);
            val = this._dtp.GetLeftContext(val, wordCt);

            // Context ending in protected text is dropped entirely rather than shortened.
            if (this._dtp.DoesEndWithProtectedText(val)) {
                _log.Info("left context ends with protected text, returning empty string...");
                val = string.Empty;
            }

            return val;
        }

        private string GetRightContext(int wordCt, string text, int selEnd) {

            // A selection end at or past the end of the text means there is no right context;
            // otherwise the tail after it goes to DictationTextProcessing.
            if (selEnd >= text.Length) {
                _log.Info(string.Format("selEnd({0}) >= textLength({1}), returning empty string...", selEnd, text.Length));
                return string.Empty;
            }

            var val = text.Substring(selEnd);
            val = this._dtp.GetRightContext(val, wordCt);

            // Context starting with protected text is dropped entirely.
            if (this._dtp.DoesStartWithProtectedText(val)) {
                _log.Info("right context starts with protected text, returning empty string...");
                val = string.Empty;
            }

            return val;
        }


        private Context GetContext(int leftWordCt, int rightWordCt, int selStart, int selEnd) {
            // Re-reads the whole control text on each call.
            var text = this._textControl.GetText();
            return this.GetContext(leftWordCt, rightWordCt, text, selStart, selEnd);
        }

        private Context GetContext(int leftWordCt, int rightWordCt, string text, int selStart, int selEnd) {

            // Left uses the selection start and Right the selection end, so the selected text is
            // excluded from both and reported separately.
            var context = new Context() {
                Left = this.GetLeftContext(leftWordCt, text, selStart),
                Right = this.GetRightContext(rightWordCt, text, selEnd),
                Selected = this.GetSelectedText(text, selStart, selEnd),
                Selectable = this.GetSelectableText(text, selStart),
                AllText = text,
            };

            return context;
        }

        private bool DoesLeftContextEndWithText(string leftContext, string text) {

            // Null on either side counts as not matching.
            if (leftContext == null || text == null) {
                return false;
            }

            // Both strings have CRLF and lone CR turned into LF before a case-insensitive suffix
            // test, so "Said hello\r\nWorld" ends with "hello\nworld". An empty text matches any
            // left context.
            if (leftContext.Contains('\r') || leftContext.Contains('\n')) {
                leftContext = leftContext.Replace("\r\n", "\n");
                leftContext = leftContext.Replace("\r", "\n");
            }

            if (text.Contains('\r') || text.Contains('\n')) {
                text = text.Replace("\r\n", "\n");
                text = text.Replace("\r", "\n");
            }

            return leftContext.ToLower().EndsWith(text.ToLower());
        }

        private bool FindText(string findText, bool ignoreCase, out int textStart, out int textEnd) {
            // Searches both directions with no whole-word limit.
            return this.FindText(findText, true, true, ignoreCase, out textStart, out textEnd);
        }

        private bool FindText(string findText, bool ignoreCase, bool wholeWord, out int textStart, out int textEnd) {
            // Searches both directions, with the whole-word choice passed through.
            return this.FindText(findText, true, true, ignoreCase, out textStart, out textEnd, wholeWord);
        }

        private bool FindText(string findText, bool searchLeft, bool searchRight, bool ignoreCase, out int textStart, out int textEnd, bool wholeWord = false) {
            int selStart, selEnd;
            // The search position is always the selection start, whichever direction is searched.
            this._textControl.GetSelection(out selStart, out selEnd);

            return this.FindText(findText, selStart, searchLeft, searchRight, ignoreCase, out textStart, out textEnd, wholeWord);
        }

        private bool FindText(string findText, int position, bool searchLeft, bool searchRight, bool ignoreCase, out int textStart, out int textEnd, bool wholeWord = false) {
            var text = this._textControl.GetText();
            // Re-reads the text and hands the search to DictationTextProcessing, which returns the
            // match bounds through the out parameters.
            return this._dtp.FindText(findText, text, searchLeft, searchRight, wholeWord, position, ignoreCase, out textStart, out textEnd);
        }

        private void RestoreSelectionBeforeCorrection(string leftContext, string adjustedLeftContext, string originalText, string correctedText, string rightContext, string adjustedRightContext) {
            // Puts back the selection recorded before the correction when
            // CanRestoreSelectionBeforeCorrection allows it, then always clears the correction
            // state.
            if (this.CanRestoreSelectionBeforeCorrection(leftContext, adjustedLeftContext, rightContext, adjustedRightContext)) {
                int selStart = this._selStartBeforeCorrection;
                int selEnd = this._selEndBeforeCorrection;

                // Selection bounds after the corrected range are shifted by the total change in
                // length of the left context, text and right context; each difference counts only
                // when both of its strings are non-empty. A caret at 50 after "colour" is
                // corrected to "color" moves to 49. Bounds before the range stay where they are.
                if (this._selStartBeforeCorrection > this._selEndToBeCorrectedText || this._selEndBeforeCorrection > this._selEndToBeCorrectedText) {
                    int leftContextDiff = !string.IsNullOrEmpty(leftContext) && !string.IsNullOrEmpty(adjustedLeftContext) ? adjustedLeftContext.Length - leftContext.Length : 0;
                    int textDiff = !string.IsNullOrEmpty(originalText) && !string.IsNullOrEmpty(correctedText) ? correctedText.Length - originalText.Length : 0;
                    int rightContextDiff = !string.IsNullOrEmpty(rightContext) && !string.IsNullOrEmpty(adjustedRightContext) ? adjustedRightContext.Length - rightContext.Length : 0;

                    if (this._selStartBeforeCorrection > this._selEndToBeCorrectedText) {
                        selStart += leftContextDiff + textDiff + rightContextDiff;
                    }

                    if (this._selEndBeforeCorrection > this._selEndToBeCorrectedText) {
                        selEnd += leftContextDiff + textDiff + rightContextDiff;
                    }
                }

                this._textControl.SetSelection(selStart, selEnd);
            }

            this.ResetSelectionBeforeCorrection();
        }

        private void RestoreSelectionBeforeCorrection() {
            // Empty strings make every length difference zero and leave the context spans empty.
            this.RestoreSelectionBeforeCorrection(string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
        }

        private bool CanRestoreSelectionBeforeCorrection(string leftContext, string adjustedLeftContext, string rightContext, string adjustedRightContext) {
            // Negative bounds mean the state was reset or never recorded.
            if (this._selStartBeforeCorrection < 0 || this._selEndBeforeCorrection < 0 || this._selStartToBeCorrectedText < 0 || this._selEndToBeCorrectedText < 0) {
                return false;
            }

            //determine the index ranges using the length of the left/right contexts that may have changed
            var leftSelContextStart2 = this._selStartToBeCorrectedText - leftContext.Length;
            // The left span covers the left context's length before the target start, and the
            // right span covers its length after the target end; a target of 20 to 25 with left
            // context "the " gives a left span of 16 to 20.
            var leftSelContextEnd1 = this._selStartToBeCorrectedText;

            var rightSelContextStart1 = this._selEndToBeCorrectedText;
            var rightSelContextEnd2 = this._selEndToBeCorrectedText + rightContext.Length;

            //if the left or right contexts might have  been changed because of auto cap/spacing, selection can't be restored

            bool leftContextSelMayChange = (this._selStartBeforeCorrection > leftSelContextStart2 && this._selStartBeforeCorrection < leftSelContextEnd1) || (this._selEndBeforeCorrection > leftSelContextStart2 && this._selEndBeforeCorrection < leftSelContextEnd1);
            bool rightContextSelMayChange = (this._selStartBeforeCorrection > rightSelContextStart1 && this._selStartBeforeCorrection < rightSelContextEnd2) || (this._selEndBeforeCorrection > rightSelContextStart1 && this._selEndBeforeCorrection < rightSelContextEnd2);

            // A bound strictly inside a span whose context changed blocks the restore; on the
            // right side only a change in length counts. With a target of 20 to 25, an adjusted
            // left context "the " and an earlier caret at 18, nothing is restored.
            if ((leftContextSelMayChange && leftContext != adjustedLeftContext) || (rightContextSelMayChange && rightContext.Length != adjustedRightContext.Length)) {
                return false;
            }
            //if the selected text is selected, selection can't be restored
            if ((this._selStartBeforeCorrection >= this._selStartToBeCorrectedText && this._selStartBeforeCorrection <= this._selEndToBeCorrectedText) || (this._selEndBeforeCorrection >= this._selStartToBeCorrectedText && this._selEndBeforeCorrection <= this._selEndToBeCorrectedText)) {
                // A bound inside the target range, ends included, where the text was replaced,
                // also blocks the restore.
                return false;
            }

            return true;
        }

        private void ResetSelectionBeforeCorrection() {
            // Sets the -1 values that CanRestoreSelectionBeforeCorrection rejects;
            // InsertCorrection and CancelCorrection skip reselecting while both target bounds are
            // -1.
            this._selStartBeforeCorrection = -1;
            this._selEndBeforeCorrection = -1;
            this._selStartToBeCorrectedText = -1;
            this._selEndToBeCorrectedText = -1;
            this._toBeCorrectedText = string.Empty;
        }

        private void RemoveCurrentField() {
            // Acts only when the selection starts with "[" and ends with "]"; protected text also
            // makes the selection read as empty, which leaves it alone.
            var text = this._textControl.GetText();
            var currentSelection = this.GetSelectedText(text);

            // Bail if the current selection isn't a field
            if (string.IsNullOrEmpty(currentSelection) || !currentSelection.StartsWith("[") || !currentSelection.EndsWith("]")) {
                return;
            }

            // Get the current selection
            int currentStartIndex, currentEndIndex;
            this._textControl.GetSelection(out currentStartIndex, out currentEndIndex);

            // Remove the opening and closing brackets
            this._textControl.SetSelection(currentStartIndex, currentStartIndex + 1);
            // The public DeleteSelection is used, so the lock is re-entered and the window is
            // checked again.
            this.DeleteSelection();
            // After the opening bracket goes, the closing one is one place further left: on a
            // selection of 5 to 10 holding "[abc]", 5 to 6 is deleted first, then the closing
            // bracket sits at 8 and is selected as 8 to 9.
            this._textControl.SetSelection(currentEndIndex - 2, currentEndIndex - 1);
            this.DeleteSelection();
        }

        /// <summary>
        /// Checks for validity of the Dictation Target window
        /// </summary>
        /// <param name="hWnd">Reference handle of the Dictation Target window</param>
        /// <returns>True if the Dictation Target window is still valid</returns>
        private bool IsWindowValid(IntPtr hWnd) {
            // Validity comes from the app window object; the handle argument is not read.
            var valid = this._dictationAppWin.IsValid();

            if (!valid) {
                _log.Info("Window is no longer valid.  It was probably just closed.");
            }

            return valid;
        }

        private bool DoesWindowHaveFocus(IntPtr hWnd) {
            // A zero handle never counts as focused, and a null focused window compares unequal
            // through the null-conditional.
            if (hWnd != IntPtr.Zero && this._focusTracker.FocusedWindow?.WindowHandle == hWnd) {
                return true;
            }

            return false;
        }

        private bool EnsureDictationWindowHasFocus(bool refocus = false) {
            // Tries to focus only when refocus is true; the result of Focus becomes the return
            // value.
            var hasFocus = this.DoesWindowHaveFocus(this._dictationWindow);

            if (!hasFocus && refocus) {
                hasFocus = this._dictationAppWin.Focus();
            }

            return hasFocus;
        }

        #endregion

        #region Deprecated Methods

        /// <summary>
        /// Obsolete with the error flag set, so direct calls fail to compile; the body does
        /// nothing.
        /// </summary>
        [Obsolete("SetProperty has been deprecated. Properties supporting default values can also be set directly.", true)]
        public void SetProperty(string name, string value) {
            // Do nothing... so all handlers don't have to implement this
        }

        /// <summary>
        /// Obsolete with the error flag set; the property is never assigned.
        /// </summary>
        [Obsolete("This property is deprecated. The value was never used.", true)]
        public string ApplicationProcessorName { get; }

        /// <summary>
        /// Obsolete with the error flag set; always returns false.
        /// </summary>
        [Obsolete("HasSelectionChanged has been deprecated. Handlers no longer monitor whether selection has changed.", true)]
        public bool HasSelectionChanged() {
            return false;
        }

        /// <summary>
        /// Obsolete with the error flag set; releases nothing.
        /// </summary>
        [Obsolete("Dispose has been deprecated. Handlers no longer have to be disposed.", true)]
        public void Dispose() {
            // Do nothing... so all handlers don't have to implement this
        }

        #endregion
    }
}
