namespace ApplicationControl.Core
{
    using System;
    using System.Drawing;
    using System.Reflection;
    using System.Text.RegularExpressions;
    using System.Threading;
    using ApplicationInterfaceLib.Core;
    using Range = ApplicationInterfaceLib.Core.Range;
    using DesktopDictation;
    using DesktopDictation.Config;
    using DesktopDictation.DictationTarget;
    using log4net;
    using WelreVan.Common.WindowsApi;
    using RemoteClient;

    /// <summary>
    /// Common base for per-application handlers. Every public operation takes _syncOps, checks that
    /// the target window is still valid and then calls a protected Do* method. Most Do* methods
    /// throw NotSupportedException here, so a handler supports only what it overrides.
    /// </summary>
    public abstract class ApplicationBase : IApplicationTextField
    {
        /// <summary>
        /// The logger is named after the declaring type, so every derived handler logs under
        /// ApplicationBase rather than under its own type.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected readonly IAppWindow _dictationAppWin;

        protected readonly IKeyboard _keyboard;

        protected readonly IClipboard _clipboard;

        protected readonly ICaret _caret;

        protected readonly DictationTextProcessing _dtp;

        /// <summary>
        /// Returns false for a null window as well as for one that reports itself invalid. Callers
        /// do not need a separate null check.
        /// </summary>
        public static bool IsValidAppWin(IAppWindow appWin)
        {
            if (appWin != null && appWin.IsValid())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A zero handle short-circuits to "not focused" without asking the window, so a window
        /// with no handle never counts as focused.
        /// </summary>
        protected static bool DoesWindowHaveFocus(IAppWindow appWin)
        {
            if (appWin.WindowHandle == IntPtr.Zero)
            {
                return false;
            }

            return appWin.IsFocused();
        }

        /// <summary>
        /// A caret whose client rectangle has zero width or zero height counts as hidden.
        /// Rectangle.Empty from a failed lookup is therefore treated as not visible.
        /// </summary>
        protected static bool IsCaretVisible(ICaret caret)
        {
            // The call's return value is ignored; only the rectangle it writes out is checked.
            caret.GetClientRectangle(out var rect);
            return rect.Width > 0 && rect.Height > 0;
        }

        /// <summary>
        ///     Only one thread can access this class at a time
        /// </summary>
        private readonly object _syncOps = new object();

        #region Constructor

        /// <summary>
        ///     Construct a default enabled application field
        /// </summary>
        /// <param name="dictationAppWin">IAppWindow containing this contact.</param>
        protected ApplicationBase(
            IAppWindow dictationAppWin, 
            IKeyboard keyboard, 
            IClipboard clipboard, 
            ICaret caret,
            DictationTextProcessing dtp)
        {
            // The dependencies are stored as given. Only dictationAppWin is null-checked, and only
            // for AppWindowData. Most members dereference _dictationAppWin directly, so a null
            // window works only where EnsureIsWindow is skipped.
            this._dictationAppWin = dictationAppWin;
            this._keyboard = keyboard;
            this._clipboard = clipboard;
            this._caret = caret;
            this._dtp = dtp;

            // Without a window, AppWindowData gets a placeholder with zero handles and empty
            // strings, so the property is never null.
            this.AppWindowData = dictationAppWin != null ? dictationAppWin.AppWindowData : new AppWindowData(IntPtr.Zero, 0, string.Empty, string.Empty, string.Empty, IntPtr.Zero);
            // Default layout: two spaces after a sentence, two new lines after a paragraph and one
            // space after a list bullet. Derived handlers may change these after base
            // construction.
            this.NumSpacesAfterSentence = 2;
            this.NumNewLinesAfterParagraph = 2;
            this.NumSpacesAfterListItem = 1;
            this.IsRemoteApp = false;
            this.IsCorrectionBox = false;
            this.IsSpeechBox = false;
            this.IsAutoCapitalizationEnabled = true;
            this.IsFdUndoUsed = Usage.No;
            this.IsAutoSpacingEnabled = true;
            this.IsSupportedApp = true;
            this.IsScreenScrapingEnabled = true;
            // Handlers start as supported apps with auto-spacing, auto-capitalization and screen
            // scraping enabled, but not as target-window-supported. A derived class must opt in to
            // that.
            this.IsTargetWindowSupported = false;
            this.IgnoreUnchangedFocus = true;
        }

        #endregion

        #region Public Methods

        /// <summary>
        ///     Whether the application supports Rich Text Format (RTF)
        /// </summary>
        [Obsolete("IsRtfSupported has been deprecated. All handlers now attempt to paste rich text through the Clipboard.", true)]
        public bool IsRtfSupported
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Marked Obsolete with error=true, so calling it does not compile. The empty body means a
        /// handler holds nothing that needs releasing here.
        /// </summary>
        [Obsolete("Dispose has been deprecated. Handlers no longer have to be disposed.", true)]
        public void Dispose()
        {
        }

        #region Deprecated methods and properties now handled by C# classes

        /// <summary>
        /// These deprecated members all compile to errors for callers. The Do* equivalents that
        /// take arbitrary text still exist below but are not reachable through any public method.
        /// </summary>
        [Obsolete("Uppercase has been deprecated. Handlers no longer uppercase arbitrary text.", true)]
        public void Uppercase(string text)
        {
        }

        [Obsolete("Lowercase has been deprecated. Handlers no longer lower case arbitrary text.", true)]
        public void Lowercase(string text)
        {
        }

        [Obsolete("Propercase has been deprecated. Handlers no longer proper case arbitrary text.", true)]
        public void Propercase(string text)
        {
        }

        [Obsolete("ToggleBold has been deprecated. Handlers no longer bold arbitrary text.", true)]
        public void ToggleBold(string text)
        {
        }

        [Obsolete("ToggleItalic has been deprecated. Handlers no longer italicize arbitrary text.", true)]
        public void ToggleItalic(string text)
        {
        }

        [Obsolete("ToggleUnderline has been deprecated. Handlers no longer underline arbitrary text.", true)]
        public void ToggleUnderline(string text)
        {
        }

        [Obsolete("HasSelectionChanged has been deprecated. Handlers no longer monitor whether selection has changed.", true)]
        public bool HasSelectionChanged()
        {
            return false;
        }

        [Obsolete("SetProperty has been deprecated. Properties supporting default values can also be set directly.", true)]
        public void SetProperty(string name, string value)
        {
        }

        [Obsolete("This property is deprecated. The value was never used.", true)]
        public string ApplicationProcessorName { get; }

        #endregion

        /// <summary>
        /// Uses the window handle when there is one. Otherwise it falls back to the object's hash
        /// code, which is stable for this instance but is not guaranteed unique across instances.
        /// </summary>
        public virtual IntPtr Id
        {
            get
            {
                var id = _dictationAppWin.WindowHandle;
                if (id == IntPtr.Zero)
                {
                    id = new IntPtr(GetHashCode());
                }

                return id;
            }
        }

        /// <summary>
        /// ControlId is the string form of Id, so it inherits the hash-code fallback for
        /// handle-less windows.
        /// </summary>
        public virtual string ControlId
        {
            get
            {
                return Id.ToString();
            }
        }

        /// <summary>
        /// Read from settings on every access, defaulting to false. A changed setting therefore
        /// takes effect on the next field command without rebuilding the handler.
        /// </summary>
        protected static bool FieldCommandsRemoveSelectedFieldBrackets
        {
            get
            {
                return AppSettings.Get(SettingKeys.FieldCommandsRemoveSelectedFieldBrackets, false);
            }
        }

        /// <summary>
        /// Gets application window title.
        /// </summary>
        public virtual string Title
        {
            get
            {
                // A null or empty top-window title is replaced by the hash code as a string. Title
                // is never empty, but it is not then a real title.
                string title = _dictationAppWin.GetTopWindowTitle();
                if (string.IsNullOrEmpty(title))
                {
                    title = GetHashCode().ToString();
                }

                return title;
            }
        }

        /// <summary>
        /// Gets application class name. I.e. "Notepad"
        /// </summary>
        public virtual string ClassName
        {
            get
            {
                return _dictationAppWin.GetRealClassName();
            }
        }

        /// <summary>
        /// Whether the application window has focus.
        /// </summary>
        public bool IsFocused
        {
            // Focus is re-queried on every read and is not cached.
            get
            {
                return DoesWindowHaveFocus(_dictationAppWin);
            }
        }

        public AppWindowData AppWindowData { get; }

        public bool IsRemoteApp { get; set; }

        public bool IsCorrectionBox { get; protected set; }

        public bool IsSpeechBox { get; protected set; }

        public bool IsAutoSpacingEnabled { get; set; }

        public bool IsSupportedApp { get; protected set; }

        public bool IsScreenScrapingEnabled { get; protected set; }

        /// <summary>
        /// Set only in the constructor, to Usage.No, and has no setter. Derived classes cannot
        /// change it.
        /// </summary>
        public Usage IsFdUndoUsed { get; }

        public bool IsTargetWindowSupported { get; protected set; }

        public bool CanBoldItalicUnderline { get; protected set; }

        public bool IgnoreUnchangedFocus { get; protected set; }

        public string VirtualLeftContext { get; set; }

        public string VirtualRightContext { get; set; }

        /// <summary>
        /// Handlers that keep their own left context override this; the base keeps none.
        /// </summary>
        public virtual void ClearLeftContext()
        {
        }

        public bool AutoCapExistingTextAfterPeriod { get; set; }

        public bool AutoLowercaseTextPreviouslyAtBeginOfSentence { get; set; }

        public string CaretPos { get; set; }

        #endregion

        #region Control related virtual functions that inheriting classes should implement

        /// <summary>
        /// This function ensures that the thread safety and exception handling is performed for the 
        /// passed in internal method.
        /// </summary>
        /// <param name="method">Inheriting class method to call</param>
        private void ExecuteMethod(Action method)
        {
            // The Action overload wraps the call in a Func that returns true. Derived classes then
            // have a single generic ExecuteMethod to override for locking or exception handling.
            ExecuteMethod(() =>
            {
                method();
                return true;
            });
        }

        /// <summary>
        /// The base version adds nothing around the call. Exceptions, including
        /// NotSupportedException from unimplemented Do* methods and the invalid-window exception
        /// from EnsureIsWindow, reach the caller unless a derived class overrides this.
        /// </summary>
        protected virtual T ExecuteMethod<T>(Func<T> method)
        {
            // base class assumes thread safety and no exception handling. Inheriting classes with unsafe code (UIA) should overwrite this function
            // and perform the lock and try/catch at a higher level.
            return method();
        }

        /// <summary>
        ///     Checks whether text exists within the application
        /// </summary>
        /// <param name="text">string - text to check whether it exists in the application</param>
        /// <param name="ignoreCase">bool - ignore case or not</param>
        /// <returns>boolean - true if the text exists</returns>
        public bool DoesTextExist(string text, bool ignoreCase = true)
        {
            return ExecuteMethod(() =>
            {
                // Each public operation takes the same lock, so calls run one at a time per
                // handler. C# lock is re-entrant on the same thread, so a Do* method may call
                // another public method, as DoInsertClipboard does, without deadlocking.
                lock (_syncOps)
                {
                    // The window is validated inside the lock so it cannot be checked by one call
                    // and used by another in between.
                    this.EnsureIsWindow(_dictationAppWin);
                    return DoDoesTextExist(text, ignoreCase);
                }
            });
        }

        public string InsertSimpleText(string text)
        {
            // Simple insertion uses the text unchanged as its adjusted form, with empty contexts
            // on both sides.
            return this.InsertText(string.Empty, string.Empty, text, text, string.Empty, string.Empty);
        }

        public string InsertText(string leftContext, string adjustedLeftContext, string text, string adjustedText, string rightContext, string adjustedRightContext)
        {
            // The left word count of 4 is passed through, but the base DoInsertText2 recomputes it
            // from the inserted text. Only an override that keeps the argument sees the 4. The
            // right count is 1.
            return InsertText2(leftContext, adjustedLeftContext, text, adjustedText, rightContext, adjustedRightContext, 4, 1)
                .InsertedText;
        }

        /// <summary>
        /// Inserts specified text at the specified context within the current control.
        /// </summary>
        /// <param name="leftContext">left context for text to be inserted.</param>
        /// <param name="adjustedLeftContext">left context for text to be inserted with punctuation inserted by dictation.</param>
        /// <param name="text">text to insert.</param>
        /// <param name="adjustedText">text with punctuation inserted by dictation.</param>
        /// <param name="rightContext">right context for text to be inserted.</param>
        /// <param name="adjustedRightContext">right context for text to be inserted with punctuation inserted by dictation.</param>
        public InsertTextResult InsertText2(string leftContext, string adjustedLeftContext, string text, string adjustedText, string rightContext, string adjustedRightContext, int leftWordCount, int rightWordCount)
        {
            return ExecuteMethod(
                () =>
                {
                    lock (_syncOps)
                    {
                        this.EnsureIsWindow(_dictationAppWin);

                        // Every null string becomes empty before the Do* call, so overrides never
                        // see null text or contexts here.
                        leftContext = leftContext ?? string.Empty;
                        adjustedLeftContext = adjustedLeftContext ?? string.Empty;
                        text = text ?? string.Empty;
                        adjustedText = adjustedText ?? string.Empty;
                        rightContext = rightContext ?? string.Empty;
                        adjustedRightContext = adjustedRightContext ?? string.Empty;

                        // The bullet replacement is read from settings on every call. An empty
                        // value means no replacement.
                        var replacementString = AppSettings.Get(SettingKeys.ReplaceBulletChar, string.Empty);
                        if (!string.IsNullOrEmpty(replacementString))
                        {
                            // Only the inserted text and its adjusted form get the bullet
                            // replaced. Left and right contexts keep their original bullets.
                            text = text.Replace("•", replacementString);
                            adjustedText = adjustedText.Replace("•", replacementString);
                        }

                        return DoInsertText2(leftContext, adjustedLeftContext, text, adjustedText, rightContext, adjustedRightContext, leftWordCount, rightWordCount);
                    }
                });
        }

        public void InsertClipboard(CompressedClipboardData data)
        {
            // The clipboard payload is passed through unchanged. In the base implementation the
            // paste happens via PasteSelection.
            ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    DoInsertClipboard(data);
                }
            });
        }

        public void TransferText(string text)
        {
            ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    
                    // Same bullet replacement as InsertText2. The null-conditional operator keeps
                    // a null text null instead of throwing.
                    var replacementString = AppSettings.Get(SettingKeys.ReplaceBulletChar, string.Empty);
                    if (!string.IsNullOrEmpty(replacementString))
                    {
                        text = text?.Replace("•", replacementString);
                    }

                    // If TransferText() is given text without CRLFs we will replace LFs with CRLFs 
                    // everywhere.  This may include a transfer destination where a simple LF is 
                    // 'correct' so this is a questionable decision, but it was made to mimic the 
                    // CRLFs normally used in Windows text.
                    if (!string.IsNullOrEmpty(text))
                    {
                        // Only a line feed not already preceded by a carriage return is expanded.
                        // For example "a\nb\r\nc" becomes "a\r\nb\r\nc", and existing CRLF pairs
                        // are never doubled.
                        text = Regex.Replace(text, @"(?<!\r)\n", "\r\n");
                    }

                    // The text goes to the clipboard before DoTransferText runs, so an override
                    // can paste it. A null text is passed on unchanged.
                    CopyToClipboardAndDelay(text, TextDataFormat.Text);
                    DoTransferText(text);
                }
            });
        }

        /// <summary>
        /// Sets the clipboard and then blocks the calling thread while still holding _syncOps.
        /// Every other operation on this handler waits for the full delay.
        /// </summary>
        protected void CopyToClipboardAndDelay(string text, TextDataFormat format)
        {
            // The clipboard write is handed to the UI thread and may complete after this method
            // continues. The sleep below is what gives it time before anything pastes.
            UiThreadUtil.BeginInvokeIfRequired(
                () =>
                {
                    _clipboard.SetText(text, format);
                });

            // The remote and proxy checks are made on every call, not cached, because they pick
            // the delay.
            bool isRemoteApp = _dictationAppWin.IsRemoteApp();
            bool isVMWareProxyApp = _dictationAppWin.IsVMWareProxyApp();
            // The full text is logged at debug level, so large or sensitive transfers appear in
            // debug logs.
            _log.Debug($"isRemoteApp: {isRemoteApp}, isVMWareProxyApp: {isVMWareProxyApp}, text: {text}");

            // CTX-63877, DNSBUGS-3127: WPF takes some time to see the clipboard change event.
            if (isRemoteApp || isVMWareProxyApp)
            {
                // Remote and proxy targets wait 500 ms. Local targets wait 50 ms.
                Thread.Sleep(500);
            }
            else
            {
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Cancels a text transfer.
        /// </summary>
        public void CancelTransfer()
        {
            ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    DoCancelTransfer();
                }
            });
        }

        /// <summary>
        /// Gets all displayed text of the application.
        /// </summary>
        public string GetAllText()
        {
            return ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    return DoGetAllText();
                }
            });
        }

        /// <summary>
        /// Gets all editable text within the application.
        /// </summary>
        public string GetSelectableText()
        {
            return ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    return DoGetSelectableText();
                }
            });
        }

        /// <summary>
        /// Gets the left context for the current selection.
        /// </summary>
        /// <param name="wordCount">number of words to get.</param>
        /// <returns>string containing left context.</returns>
        public string GetLeftContext(int wordCount)
        {
            // A word count of zero returns at once without taking the lock or checking the window.
            // Negative counts still go to DoGetLeftContext.
            if (wordCount == 0)
                return string.Empty;

            return ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    return DoGetLeftContext(wordCount);
                }
            });
        }

        /// <summary>
        /// Gets the right context for the current selection.
        /// </summary>
        /// <param name="wordCount">number of words to get.</param>
        /// <returns>string containing right context.</returns>
        public string GetRightContext(int wordCount)
        {
            // The zero shortcut works the same way as in GetLeftContext. It does not validate the
            // window.
            if (wordCount == 0)
                return string.Empty;

            return ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    return DoGetRightContext(wordCount);
                }
            });
        }

        public Context GetContext(int leftWordCount, int rightWordCount)
        {
            return ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    return DoGetContext(leftWordCount, rightWordCount);
                }
            });
        }

        /// <summary>
        /// Saves a selection within the application. For example, if missed-text has been dictated 
        /// then a selection will have been made around the missed text.
        /// </summary>
        public void SaveCurrentSelection()
        {
            // Unlike most operations, saving and restoring a selection do not call EnsureIsWindow.
            // Any window check is up to the override.
            ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    DoSaveCurrentSelection();
                }
            });
        }

        /// <summary>
        /// Selects the saved selection within the application.
        /// </summary>
        public void SetSavedSelection()
        {
             ExecuteMethod(() =>
             {
                 lock (_syncOps)
                 {
                     DoSetSavedSelection();
                 }
             });
        }

        /// <summary>
        /// Selects the first instance of the specified text within the application.
        /// If no text is found then no selection will be made.
        /// </summary>
        /// <param name="text">text to select.</param>
        /// <returns>string containing the actual text was selected.</returns>
        public string SelectText(string text)
        {
            // SelectText always ignores case. Use SelectTextIgnoreCaseOverload for a
            // case-sensitive search.
            return this.SelectTextIgnoreCaseOverload(text, true);
        }

        public string SelectTextIgnoreCaseOverload(string text, bool ignoreCase)
        {
            return ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    return DoSelectText(text, ignoreCase);
                }
            });
        }

        /// <summary>
        /// Selects the given range of text.  A range is a pair of integers that represenent an
        /// index within a text length.  The first (start) value will always be less than the 
        /// second (end) value.  The end value is actually the first character /not/ selected.
        /// <para/>
        /// Examples:
        /// 
        /// <code>
        /// (0, 0)  // no text selected, caret in at the beginnning
        /// (0, 1)  // one character selected - the character in position 0
        /// (1, 3)  // two charactes selected - characters in positions 1 and 2
        /// </code>
        /// </summary>
        /// <param name="selection">text range to select.</param>
        public void SelectRange(Range selection)
        {
            // The documented range rule, with start below end and end exclusive, is not checked
            // here. Enforcing it is left to DoSelectRange.
            ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    DoSelectRange(selection);
                }
            });
        }

        /// <summary>
        /// Finds the next instance of the previously selected text and selects that instance.
        /// </summary>
        /// <returns>string containing the selected text if successful.</returns>
        public string SelectNext()
        {
            return ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    return DoSelectNext();
                }
            });
        }

        /// <summary>
        /// Finds the previous instance of the previously selected text and selects that instance.
        /// </summary>
        /// <returns>string containing the selected text if successful.</returns>
        public string SelectPrevious()
        {
            return ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    return DoSelectPrevious();
                }
            });
        }

        /// <summary>
        /// Selects the next x number of words or characters within the application.
        /// </summary>
        /// <param name="wordCount">number of words or characters to select.</param>
        /// <returns>string of selected text if successful.</returns>
        public string SelectNextWord(int wordCount)
        {
            return ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    return DoSelectNextWord(wordCount);
                }
            });
        }

        /// <summary>
        /// Selects the previous x number of words or characters within the application.
        /// </summary>
        /// <param name="wordCount">number of words or characters to select.</param>
        /// <returns>string of selected text if successful.</returns>
        public string SelectPreviousWord(int wordCount)
        {
            return ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    return DoSelectPreviousWord(wordCount);
                }
            });
        }

        /// <summary>
        /// Selects the current sentence at the current focus.
        /// </summary>
        /// <returns>string of selected sentence if successful.</returns>
        public string SelectCurrentSentence()
        {
            return ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    return DoSelectCurrentSentence();
                }
            });
        }

        /// <summary>
        /// Selects the next sentence from the current focus.
        /// </summary>
        /// <returns>string of selected sentence if successful.</returns>
        public string SelectNextSentence()
        {
            return ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    return DoSelectNextSentence();
                }
            });
        }

        /// <summary>
        /// Selects the previous sentence from the current focus.
        /// </summary>
        /// <returns>string of selected sentence if successful.</returns>
        public string SelectPreviousSentence()
        {
            return ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    return DoSelectPreviousSentence();
                }
            });
        }

        /// <summary>
        /// Selects the current paragraph at the current focus.
        /// </summary>
        /// <returns>string of selected paragraph if successful.</returns>
        public string SelectCurrentParagraph()
        {
            return ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    return DoSelectCurrentParagraph();
                }
            });
        }

        /// <summary>
        /// Selects the next paragraph from the current focus.
        /// </summary>
        /// <returns>string of selected paragraph if successful.</returns>
        public string SelectNextParagraph()
        {
            return ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    return DoSelectNextParagraph();
                }
            });
        }

        /// <summary>
        /// Selects the previous paragraph from the current focus.
        /// </summary>
        /// <returns>string of selected paragraph if successful.</returns>
        public string SelectPreviousParagraph()
        {
            return ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    return DoSelectPreviousParagraph();
                }
            });
        }

        /// <summary>
        /// Selects the next word from the current focus.
        /// </summary>
        /// <param name="startWord">first word from start of selection.</param>
        /// <param name="endWord">last word of the selection.</param>
        /// <returns>string of selected paragraph if successful.</returns>
        public string SelectWordThroughWord(string startWord, string endWord)
        {
            return ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    return DoSelectWordThroughWord(startWord, endWord);
                }
            });
        }

        /// <summary>
        /// Selects all the editable text within the application.
        /// </summary>
        public void SelectAll()
        {
            ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    DoSelectAll();
                }
            });
        }

        /// <summary>
        /// Clears any selection that has been made.
        /// </summary>
        public void UnselectText()
        {
            ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    DoUnselectText();
                }
            });
        }

        /// <summary>
        /// Gets the text that is currently selected within the application.
        /// </summary>
        /// <returns>string of currently selected text within the application.</returns>
        public string GetSelectedText()
        {
            return ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    return DoGetSelectedText();
                }
            });
        }

        /// <summary>
        /// Gets the range of text that is currently selected within the application.
        /// </summary>
        /// <returns>Selection data if there is a selection, null otherwise.</returns>
        public Range GetSelectedRange()
        {
            return ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    return DoGetSelectedRange();
                }
            });
        }

        /// <summary>
        /// In the base implementation this copies the selection, which replaces the user's
        /// clipboard contents, and then reads them back.
        /// </summary>
        public CompressedClipboardData GetSelectionClipboard()
        {
            return ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    return this.DoGetSelectionClipboard();
                }
            });
        }

        /// <summary>
        /// Makes a correction on the specified context.
        /// </summary>
        /// <param name="leftContext">left context for text to be inserted.</param>
        /// <param name="adjustedLeftContext">left context including automatic text adjustment.</param>
        /// <param name="text">text to insert.</param>
        /// <param name="adjustedText">text with spaces, punctuation, and capitalization adjustments.</param>
        /// <param name="rightContext">right context for text to be inserted.</param>
        /// <param name="adjustedRightContext">right context including automatic text adjustment.</param>
        /// <param name="bold">true to bold text; false to remove bold.</param>
        /// <param name="italics">true to italicize text; false to remove italics.</param>
        /// <param name="underline">true to underline text; false to remove underline.</param>
        public void InsertCorrection(string leftContext, string adjustedLeftContext, string text, string adjustedText, string rightContext, string adjustedRightContext, bool bold = false, bool italics = false, bool underline = false)
        {
            ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    // Correction calls focus the target window before the Do* method runs, so
                    // keystroke-based overrides reach it. The return value of Focus is ignored,
                    // and the operation continues even if focus fails.
                    _dictationAppWin.Focus();
                    DoInsertCorrection(leftContext, adjustedLeftContext, text, adjustedText, rightContext, adjustedRightContext, bold, italics, underline);
                }
            });
        }

        /// <summary>
        /// Cancels the current correction if possible and places focus back on the correction
        /// box.
        /// </summary>
        public void CancelCorrection()
        {
            ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    // Refocuses the window the same way before cancelling. Focus failure is not
                    // checked.
                    _dictationAppWin.Focus();
                    DoCancelCorrection();
                }
            });
        }

        /// <summary>
        /// Gets the rectangle coordinates that the current caret position in the control resides within.
        /// </summary>
        /// <returns>Rectangle of the current caret position.</returns>
        public Rectangle GetClientCaretRectangle()
        {
            return ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    // Any failure becomes Rectangle.Empty: an invalid window, a missing override
                    // (NotSupportedException) or an override error. Callers cannot tell these
                    // apart from a real empty caret.
                    try
                    {
                        this.EnsureIsWindow(_dictationAppWin);
                        return DoGetClientCaretRectangle();
                    }
                    catch
                    {
                        // Some inheriting classes return false if text selection is not possible. I.e. a read-only control.
                        return Rectangle.Empty;
                    }
                }
            });
        }

        public RECT GetPortableClientCaretRectangle()
        {
            // Goes through the public method, so it takes the lock and has the same Empty
            // fallback.
            var rc = GetClientCaretRectangle();
            return new RECT(rc);
        }

        /// <summary>
        /// Inserts the text immediately before the current selection.
        /// </summary>
        /// <param name="text">text to insert.</param>
        public void InsertBefore(string text)
        {
            ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    DoInsertBefore(text);
                }
            });
        }

        /// <summary>
        /// Inserts the text immediately after the current selection.
        /// </summary>
        /// <param name="text">text to insert.</param>
        public void InsertAfter(string text)
        {
            ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    DoInsertAfter(text);
                }
            });
        }

        /// <summary>
        /// Moves the current focus to the next field. If the currently focused field is the last field then the first
        /// field will be focused.
        /// </summary>
        public void MoveToNextField()
        {
            ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    DoMoveToNextField();
                }
            });
        }

        /// <summary>
        /// Moves the current focus to the previous field. If the currently focused field is the first field then the
        /// last field will be focused.
        /// </summary>
        public void MoveToPreviousField()
        {
            ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    DoMoveToPreviousField();
                }
            });
        }

        /// <summary>
        /// Moves the current focus to the first field.
        /// </summary>
        public void MoveToFirstField()
        {
            ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    DoMoveToFirstField();
                }
            });
        }

        /// <summary>
        /// Moves the current focus to the last field.
        /// </summary>
        public void MoveToLastField()
        {
            ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    DoMoveToLastField();
                }
            });
        }

        /// <summary>
        /// Moves the current focus to the next empty field. If the currently focused field is the last field then the
        /// first empty field will be focused.
        /// </summary>
        public void MoveToNextEmptyField()
        {
            ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    DoMoveToNextEmptyField();
                }
            });
        }

        /// <summary>
        /// Moves the current focus to the previous empty field. If the currently focused field is the first field then
        /// the last empty field will be focused.
        /// </summary>
        public void MoveToPreviousEmptyField()
        {
            ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    DoMoveToPreviousEmptyField();
                }
            });
        }

        /// <summary>
        /// Moves the current focus to the first empty field.
        /// </summary>
        public void MoveToFirstEmptyField()
        {
            ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    DoMoveToFirstEmptyField();
                }
            });
        }

        /// <summary>
        /// Moves the current focus to the last empty field.
        /// </summary>
        public void MoveToLastEmptyField()
        {
            ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    DoMoveToLastEmptyField();
                }
            });
        }

        /// <summary>
        /// Removes all fields that exist in the source, including the field content.
        /// It does not matter whether the fields are empty or have content in them.
        /// This effectively can convert a templated document into a document containing only the content.
        /// </summary>
        public void RemoveAllFields()
        {
            ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    DoRemoveAllFields();
                }
            });
        }

        /// <summary>
        /// Moves the current focus to the beginning of the current sentence.
        /// </summary>
        public void MoveToBeginningOfSentence()
        {
            ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    DoMoveToBeginningOfSentence();
                }
            });
        }

        /// <summary>
        /// Moves the current focus to the end of the current sentence.
        /// </summary>
        public void MoveToEndOfSentence()
        {
            ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    DoMoveToEndOfSentence();
                }
            });
        }

        /// <summary>
        /// Moves the current focus to the beginning of the current paragraph.
        /// </summary>
        public void MoveToBeginningOfParagraph()
        {
            ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    DoMoveToBeginningOfParagraph();
                }
            });
        }

        /// <summary>
        /// Moves the current focus to the end of the current paragraph.
        /// </summary>
        public void MoveToEndOfParagraph()
        {
            ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    DoMoveToEndOfParagraph();
                }
            });
        }

        /// <summary>
        /// Moves the current focus to the beginning of the document.
        /// </summary>
        public void MoveToBeginningOfDocument()
        {
            ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    DoMoveToBeginningOfDocument();
                }
            });
        }

        /// <summary>
        /// Moves the current focus to the end of the document
        /// </summary>
        public void MoveToEndOfDocument()
        {
            ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    DoMoveToEndOfDocument();
                }
            });
        }

        /// <summary>
        /// Uppercases the current selection.
        /// </summary>
        public void UppercaseSelection()
        {
            ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    DoUppercaseSelection();
                }
            });
        }

        /// <summary>
        /// Lowercases the current selection.
        /// </summary>
        public void LowercaseSelection()
        {
            ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    DoLowercaseSelection();
                }
            });
        }

        /// <summary>
        /// Propercases the current selection.
        /// </summary>
        public void PropercaseSelection()
        {
            ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    DoPropercaseSelection();
                }
            });
        }

        /// <summary>
        /// Bolds or un-bolds the current selection.
        /// </summary>
        public void ToggleBoldOnSelection()
        {
            ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    DoToggleBoldOnSelection();
                }
            });
        }

        /// <summary>
        /// Italicizes or un-italicizes the current selection.
        /// </summary>
        public void ToggleItalicOnSelection()
        {
            ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    DoToggleItalicOnSelection();
                }
            });
        }

        /// <summary>
        /// Toggles current selection between underline and not underlined.
        /// </summary>
        public void ToggleUnderlineOnSelection()
        {
            ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    DoToggleUnderlineOnSelection();
                }
            });
        }

        /// <summary>
        /// Cuts the currently selected text from the application.
        /// </summary>
        public void CutSelection()
        {
            ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    DoCutSelection();
                }
            });
        }

        /// <summary>
        /// Copies the currently selected text from the application.
        /// </summary>
        public void CopySelection()
        {
            ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    DoCopySelection();
                }
            });
        }

        /// <summary>
        /// Pastes the clipboard to the current cursor location within the application.
        /// </summary>
        public void PasteSelection()
        {
            ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    DoPasteSelection();
                }
            });
        }

        /// <summary>
        /// Deletes the currently selected text from the application.
        /// </summary>
        public void DeleteSelection()
        {
            ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    // Plain delete passes false, so the deleted text's neighbours are not
                    // adjusted. DeleteSelectionAdjustingText passes true.
                    this.DoDeleteSelection(false);
                }
            });
        }

        public void DeleteSelectionAdjustingText()
        {
            ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    this.DoDeleteSelection(true);
                }
            });
        }

        public void DeleteNextWord(int wordCount)
        {
            ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    this.DoDeleteNextWord(wordCount);
                }
            });
        }

        public void DeletePreviousWord(int wordCount)
        {
            ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    this.DoDeletePreviousWord(wordCount);
                }
            });
        }

        public void DeleteCurrentSentence()
        {
            ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    this.DoDeleteCurrentSentence();
                }
            });
        }

        public void DeleteNextSentence()
        {
            ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    this.DoDeleteNextSentence();
                }
            });
        }

        public void DeletePreviousSentence()
        {
            ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    this.DoDeletePreviousSentence();
                }
            });
        }

        public void DeleteCurrentParagraph()
        {
            ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    this.DoDeleteCurrentParagraph();
                }
            });
        }

        public void DeleteNextParagraph()
        {
            ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    this.DoDeleteNextParagraph();
                }
            });
        }

        public void DeletePreviousParagraph()
        {
            ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    this.DoDeletePreviousParagraph();
                }
            });
        }

        /// <summary>
        /// Scrolls up the equivalent of one page on the current control.
        /// </summary>
        public void ScrollUp()
        {
            ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    DoScrollUp();
                }
            });
        }

        /// <summary>
        /// Scrolls down the equivalent of one page on the current control.
        /// </summary>
        public void ScrollDown()
        {
            ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    DoScrollDown();
                }
            });
        }

        /// <summary>
        /// Scrolls to display the current cursor position
        /// </summary>
        public void ScrollCaret()
        {
            ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    this.DoScrollCaret();
                }
            });
        }

        /// <summary>
        /// Sends keyboard input to the control.
        /// </summary>
        /// <param name="keys">Sequence of keystrokes.</param>
        /// <param name="delay">Hold-down delay in milliseconds. Different from DefaultSendKeyDelayMilliseconds (>= 100).</param>
        public void SendKeys(string keys, int delay = -1)
        {
            // The delay defaults to -1, which is passed through unchanged to the keyboard in the
            // base implementation.
            ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    // The keys are logged before the window check, so a send that then fails on an
                    // invalid window is still logged.
                    _log.Info($"keys='{keys}' delay={delay}");
                    this.EnsureIsWindow(_dictationAppWin);
                    DoSendKeys(keys, delay);
                }
            });
        }

        /// <summary>
        /// Sends keyboard input to the control
        /// </summary>
        /// <param name="keys">Sequence of keystrokes.</param>
        /// <param name="delay">Hold-down delay in milliseconds. Different from DefaultSendKeyDelayMilliseconds (>= 100).</param>
        public void SendFdKeys(System.Collections.Generic.List<FdKey> keys, int delay = -1)
        {
            ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    // The key list is formatted for the log with the same options and count of 1
                    // that DoSendFdKeys uses to send it.
                    _log.Info($"keys='{_keyboard.GetKeysString(keys, SendKeyOptions.None, 1)}' delay={delay}");
                    this.EnsureIsWindow(_dictationAppWin);
                    DoSendFdKeys(keys, delay);
                }
            });
        }

        /// <summary>
        /// Undo the last change to the application
        /// </summary>
        public void Undo()
        {
            ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    DoUndo();
                }
            });
        }

        /// <summary>
        /// Bolds a specified number of words starting at the current selection.
        /// </summary>
        /// <param name="wordCount">number of words to bold.</param>
        public void BoldNextWord(int wordCount)
        {
            ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    DoBoldNextWord(wordCount);
                }
            });
        }

        /// <summary>
        /// Bolds a specified number of words ending at the current selection.
        /// </summary>
        /// <param name="wordCount">number of words to bold.</param>
        public void BoldPreviousWord(int wordCount)
        {
            ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    DoBoldPreviousWord(wordCount);
                }
            });
        }

        /// <summary>
        /// Italicizes a specified number of words starting at the current selection.
        /// </summary>
        /// <param name="wordCount">number of words to italicize.</param>
        public void ItalicizeNextWord(int wordCount)
        {
            ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    DoItalicizeNextWord(wordCount);
                }
            });
        }

        /// <summary>
        /// Italicizes a specified number of words ending at the current selection.
        /// </summary>
        /// <param name="wordCount">number of words to italicize.</param>
        public void ItalicizePreviousWord(int wordCount)
        {
            ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    DoItalicizePreviousWord(wordCount);
                }
            });
        }

        /// <summary>
        /// Underlines a specified number of words starting at the current selection.
        /// </summary>
        /// <param name="wordCount">number of words to underline.</param>
        public void UnderlineNextWord(int wordCount)
        {
            ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    DoUnderlineNextWord(wordCount);
                }
            });
        }

        /// <summary>
        /// Underlines a specified number of words ending at the current selection.
        /// </summary>
        /// <param name="wordCount">number of words to underline.</param>
        public void UnderlinePreviousWord(int wordCount)
        {
            ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    DoUnderlinePreviousWord(wordCount);
                }
            });
        }

        /// <summary>
        /// Lowercases a specified number of words starting at the current selection.
        /// </summary>
        /// <param name="wordCount">number of words to lowercase.</param>
        public void LowercaseNextWord(int wordCount)
        {
            ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    DoLowercaseNextWord(wordCount);
                }
            });
        }

        /// <summary>
        /// Lowercases a specified number of words ending at the current selection.
        /// </summary>
        /// <param name="wordCount">number of words to lowercase.</param>
        public void LowercasePreviousWord(int wordCount)
        {
            ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    DoLowercasePreviousWord(wordCount);
                }
            });
        }

        /// <summary>
        /// Uppercases a specified number of words starting at the current selection.
        /// </summary>
        /// <param name="wordCount">number of words to uppercase.</param>
        public void UppercaseNextWord(int wordCount)
        {
            ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    DoUppercaseNextWord(wordCount);
                }
            });
        }

        /// <summary>
        /// Uppercases a specified number of words ending at the current selection.
        /// </summary>
        /// <param name="wordCount">number of words to uppercase.</param>
        public void UppercasePreviousWord(int wordCount)
        {
            ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    DoUppercasePreviousWord(wordCount);
                }
            });
        }

        /// <summary>
        /// Propercases a specified number of words starting at the current selection.
        /// </summary>
        /// <param name="wordCount">number of words to propercase.</param>
        public void PropercaseNextWord(int wordCount)
        {
            ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    DoPropercaseNextWord(wordCount);
                }
            });
        }

        /// <summary>
        /// Propercases a specified number of words ending at the current selection.
        /// </summary>
        /// <param name="wordCount">number of words to propercase.</param>
        public void PropercasePreviousWord(int wordCount)
        {
            ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    DoPropercasePreviousWord(wordCount);
                }
            });
        }

        /// <summary>
        /// Toggles the current case between lower and propper.
        /// </summary>
        public void ToggleCase()
        {
            ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    DoToggleCase();
                }
            });
        }

        #endregion

        /// <summary>
        /// Returns false and changes nothing if any text is already selected. Otherwise it returns
        /// true even when DoSelectText finds no match, so true means a selection was attempted.
        /// </summary>
        public bool SelectLastDictationIfNoTextSelected(string lastDictatedText)
        {
            return ExecuteMethod(() =>
            {
                lock (_syncOps)
                {
                    this.EnsureIsWindow(_dictationAppWin);
                    // The selection check and the selection run inside the same lock, so no other
                    // call on this handler can change the selection in between.
                    if (!string.IsNullOrEmpty(DoGetSelectedText()))
                    {
                        return false;
                    }

                    // Uses the Do* method directly because the lock is already held. The match is
                    // case-insensitive and the selected text it returns is discarded.
                    DoSelectText(lastDictatedText, true);
                    return true;
                }
            });
        }

        #region Control specific implementation methods for inheriting classes

        protected virtual bool DoDoesTextExist(string text, bool ignoreCase = true)
        {
            throw new NotSupportedException();
        }

        protected virtual string DoInsertText(string leftContext, string adjustedLeftContext, string text, string adjustedText, string rightContext, string adjustedRightContext)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Base insertion captures the context, inserts the text and captures the context again.
        /// </summary>
        protected virtual InsertTextResult DoInsertText2(string leftContext, string adjustedLeftContext, string text, string adjustedText, string rightContext, string adjustedRightContext, int leftWordCount, int rightWordCount)
        {
            // left context is 1 more than the number of words inserted
            leftWordCount = _dtp.GetWords(adjustedText).Length + 1;

            // Object initializers run in written order. OriginalContext is read before the insert
            // and Context after it, so reordering these lines would make both contexts describe
            // the same state.
            return new InsertTextResult { 
                OriginalContext = this.DoGetContext(leftWordCount, rightWordCount), 
                InsertedText = this.DoInsertText(leftContext, adjustedLeftContext, text, adjustedText, rightContext, adjustedRightContext),
                Context = this.DoGetContext(leftWordCount, rightWordCount)
            };
        }

        /// <summary>
        /// Replaces the clipboard with the given data and pastes through the public PasteSelection.
        /// That re-enters the held lock on the same thread and checks the window again.
        /// </summary>
        protected virtual void DoInsertClipboard(CompressedClipboardData data)
        {
            _clipboard.SetData(data);
            PasteSelection();
        }

        /// <summary>
        /// TransferText has already put the text on the clipboard. The base transfer inserts it
        /// directly with empty contexts, and the word counts of 0 are recomputed by DoInsertText2.
        /// </summary>
        protected virtual void DoTransferText(string text)
        {
            this.DoInsertText2(string.Empty, string.Empty, text, text, string.Empty, string.Empty, 0, 0);
        }

        /// <summary>
        /// Base cancel only tries once to refocus the target window. The result of that attempt is
        /// ignored.
        /// </summary>
        protected virtual void DoCancelTransfer()
        {
            this.EnsureDictationWindowHasFocus(true);
        }

        protected virtual string DoGetAllText()
        {
            throw new NotSupportedException();
        }

        protected virtual string DoGetSelectableText()
        {
            throw new NotSupportedException();
        }

        protected virtual string DoGetLeftContext(int wordCount)
        {
            throw new NotSupportedException();
        }

        protected virtual string DoGetRightContext(int wordCount)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Builds a full context by calling five Do* methods. A handler must override all five, or
        /// this method, before GetContext or the base insertion will work.
        /// </summary>
        protected virtual Context DoGetContext(int leftWordCount, int rightWordCount)
        {
            return new Context
                       {
                           Left = DoGetLeftContext(leftWordCount),
                           Right = DoGetRightContext(rightWordCount),
                           Selected = DoGetSelectedText(),
                           Selectable = DoGetSelectableText(),
                           AllText = DoGetAllText()
                       };
        }

        protected virtual void DoSaveCurrentSelection()
        {
            throw new NotSupportedException();
        }

        protected virtual void DoSetSavedSelection()
        {
            throw new NotSupportedException();
        }

        protected virtual string DoSelectText(string text, bool ignoreCase = true)
        {
            throw new NotSupportedException();
        }

        protected virtual string DoSelectNext()
        {
            throw new NotSupportedException();
        }

        protected virtual void DoSelectRange(Range select)
        {
            throw new NotSupportedException();
        }

        protected virtual string DoSelectPrevious()
        {
            throw new NotSupportedException();
        }

        protected virtual string DoSelectNextWord(int wordCount)
        {
            throw new NotSupportedException();
        }

        protected virtual string DoSelectPreviousWord(int wordCount)
        {
            throw new NotSupportedException();
        }

        protected virtual string DoSelectCurrentSentence()
        {
            throw new NotSupportedException();
        }

        protected virtual string DoSelectNextSentence()
        {
            throw new NotSupportedException();
        }

        protected virtual string DoSelectPreviousSentence()
        {
            throw new NotSupportedException();
        }

        protected virtual string DoSelectCurrentParagraph()
        {
            throw new NotSupportedException();
        }

        protected virtual string DoSelectNextParagraph()
        {
            throw new NotSupportedException();
        }

        protected virtual string DoSelectPreviousParagraph()
        {
            throw new NotSupportedException();
        }

        protected virtual string DoSelectWordThroughWord(string startWord, string endWord)
        {
            throw new NotSupportedException();
        }

        protected virtual void DoSelectAll()
        {
            throw new NotSupportedException();
        }

        protected virtual void DoUnselectText()
        {
            throw new NotSupportedException();
        }

        protected virtual string DoGetSelectedText()
        {
            throw new NotSupportedException();
        }

        protected virtual Range DoGetSelectedRange()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Depends on DoCopySelection, which throws in the base class, so this works only where
        /// copy is overridden.
        /// </summary>
        protected virtual CompressedClipboardData DoGetSelectionClipboard()
        {
            DoCopySelection();
            return _clipboard.GetData();
        }

        protected virtual void DoInsertCorrection(string leftContext, string adjustedLeftContext, string text, string adjustedText, string rightContext, string adjustedRightContext, bool bold = false, bool italics = false, bool underline = false)
        {
            throw new NotSupportedException();
        }

        protected virtual void DoCancelCorrection()
        {
            throw new NotSupportedException();
        }

        protected virtual Rectangle DoGetClientCaretRectangle()
        {
            throw new NotSupportedException();
        }

        protected virtual void DoInsertBefore(string text)
        {
            throw new NotSupportedException();
        }

        protected virtual void DoInsertAfter(string text)
        {
            throw new NotSupportedException();
        }

        protected virtual void DoMoveToNextField()
        {
            throw new NotSupportedException();
        }

        protected virtual void DoMoveToPreviousField()
        {
            throw new NotSupportedException();
        }

        protected virtual void DoMoveToFirstField()
        {
            throw new NotSupportedException();
        }

        protected virtual void DoMoveToLastField()
        {
            throw new NotSupportedException();
        }

        protected virtual void DoMoveToNextEmptyField()
        {
            throw new NotSupportedException();
        }

        protected virtual void DoMoveToPreviousEmptyField()
        {
            throw new NotSupportedException();
        }

        protected virtual void DoMoveToFirstEmptyField()
        {
            throw new NotSupportedException();
        }

        protected virtual void DoMoveToLastEmptyField()
        {
            throw new NotSupportedException();
        }

        protected virtual void DoRemoveAllFields()
        {
            throw new NotSupportedException();
        }

        protected virtual void DoMoveToBeginningOfSentence()
        {
            throw new NotSupportedException();
        }

        protected virtual void DoMoveToEndOfSentence()
        {
            throw new NotSupportedException();
        }

        protected virtual void DoMoveToBeginningOfParagraph()
        {
            throw new NotSupportedException();
        }

        protected virtual void DoMoveToEndOfParagraph()
        {
            throw new NotSupportedException();
        }

        protected virtual void DoMoveToBeginningOfDocument()
        {
            throw new NotSupportedException();
        }

        protected virtual void DoMoveToEndOfDocument()
        {
            throw new NotSupportedException();
        }

        protected virtual void DoUppercase(string text)
        {
            throw new NotSupportedException();
        }

        protected virtual void DoLowercase(string text)
        {
            throw new NotSupportedException();
        }

        protected virtual void DoPropercase(string text)
        {
            throw new NotSupportedException();
        }

        protected virtual void DoUppercaseSelection()
        {
            throw new NotSupportedException();
        }

        protected virtual void DoLowercaseSelection()
        {
            throw new NotSupportedException();
        }

        protected virtual void DoPropercaseSelection()
        {
            throw new NotSupportedException();
        }

        protected virtual void DoToggleBoldOnSelection()
        {
            throw new NotSupportedException();
        }

        protected virtual void DoToggleBold(string text)
        {
            throw new NotSupportedException();
        }

        protected virtual void DoToggleItalicOnSelection()
        {
            throw new NotSupportedException();
        }

        protected virtual void DoToggleItalic(string text)
        {
            throw new NotSupportedException();
        }

        protected virtual void DoToggleUnderlineOnSelection()
        {
            throw new NotSupportedException();
        }

        protected virtual void DoToggleUnderline(string text)
        {
            throw new NotSupportedException();
        }

        protected virtual void DoCutSelection()
        {
            throw new NotSupportedException();
        }

        protected virtual void DoCopySelection()
        {
            throw new NotSupportedException();
        }

        protected virtual void DoPasteSelection()
        {
            throw new NotSupportedException();
        }

        protected virtual void DoDeleteSelection(bool adjustText)
        {
            throw new NotSupportedException();
        }

        protected virtual void DoDeleteNextWord(int wordCount)
        {
            throw new NotSupportedException();
        }

        protected virtual void DoDeletePreviousWord(int wordCount)
        {
            throw new NotSupportedException();
        }

        protected virtual void DoDeleteCurrentSentence()
        {
            throw new NotSupportedException();
        }

        protected virtual void DoDeleteNextSentence()
        {
            throw new NotSupportedException();
        }

        protected virtual void DoDeletePreviousSentence()
        {
            throw new NotSupportedException();
        }

        protected virtual void DoDeleteCurrentParagraph()
        {
            throw new NotSupportedException();
        }

        protected virtual void DoDeleteNextParagraph()
        {
            throw new NotSupportedException();
        }

        protected virtual void DoDeletePreviousParagraph()
        {
            throw new NotSupportedException();
        }

        protected virtual void DoScrollUp()
        {
            throw new NotSupportedException();
        }

        protected virtual void DoScrollDown()
        {
            throw new NotSupportedException();
        }

        protected virtual void DoScrollCaret()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Base key sending goes straight to the shared keyboard and does not focus the window
        /// first.
        /// </summary>
        protected virtual void DoSendKeys(string keys, int delay)
        {
            _keyboard.SendKeys(keys, delay);
        }

        /// <summary>
        /// Sends the key list once with no options. The delay is passed through unchanged.
        /// </summary>
        protected virtual void DoSendFdKeys(System.Collections.Generic.List<FdKey> keys, int delay)
        {
            _keyboard.SendKeys(keys, SendKeyOptions.None, 1, delay);
        }

        protected virtual void DoUndo()
        {
            throw new NotSupportedException();
        }

        protected virtual void DoBoldNextWord(int wordCount)
        {
            throw new NotSupportedException();
        }

        protected virtual void DoBoldPreviousWord(int wordCount)
        {
            throw new NotSupportedException();
        }

        protected virtual void DoItalicizeNextWord(int wordCount)
        {
            throw new NotSupportedException();
        }

        protected virtual void DoItalicizePreviousWord(int wordCount)
        {
            throw new NotSupportedException();
        }

        protected virtual void DoUnderlineNextWord(int wordCount)
        {
            throw new NotSupportedException();
        }

        protected virtual void DoUnderlinePreviousWord(int wordCount)
        {
            throw new NotSupportedException();
        }

        protected virtual void DoLowercaseNextWord(int wordCount)
        {
            throw new NotSupportedException();
        }

        protected virtual void DoLowercasePreviousWord(int wordCount)
        {
            throw new NotSupportedException();
        }

        protected virtual void DoUppercaseNextWord(int wordCount)
        {
            throw new NotSupportedException();
        }

        protected virtual void DoUppercasePreviousWord(int wordCount)
        {
            throw new NotSupportedException();
        }

        protected virtual void DoPropercaseNextWord(int wordCount)
        {
            throw new NotSupportedException();
        }

        protected virtual void DoPropercasePreviousWord(int wordCount)
        {
            throw new NotSupportedException();
        }

        protected virtual void DoToggleCase()
        {
            throw new NotSupportedException();
        }

        #endregion

        /// <summary>
        /// Indicate the number of new lines to apply after a paragraph to the application.
        /// </summary>
        public virtual int NumNewLinesAfterParagraph { get; set; }

        /// <summary>
        /// Indicate the number of spaces to apply after a sentence to the application.
        /// </summary>
        public virtual int NumSpacesAfterSentence { get; set; }

        /// <summary>
        /// Indicate the number of spaces to apply after list bullet to the application.
        /// The default spaces for the fields is one.
        /// </summary>
        public virtual int NumSpacesAfterListItem { get; set; }

        public virtual bool IsAutoCapitalizationEnabled { get; set; }

        public virtual bool ExplicitAutoCapitalizationEnabled { get; set; }

        #region Private and protected methods

        /// <summary>
        /// Throws when the window reports itself invalid. The message is the same for every
        /// operation, so the stack trace shows which one failed.
        /// </summary>
        protected virtual void EnsureIsWindow(IAppWindow appWin)
        {
            // ApplicationNull skips validation entirely, so a handler without a real window can
            // run its operations. Every other handler needs a non-null appWin here.
            if (this is ApplicationNull)
            {
                return;
            }

            if (!appWin.IsValid())
            {
                throw new Exception("ApplicationBase::EnsureIsWindow window handle is no longer valid");
            }
        }

        /// <summary>
        /// Checks that the dictation window has focus and optionally tries one time to set the dictation window focus.
        /// </summary>
        /// <returns>true if has focus, false otherwise.</returns>
        protected bool EnsureDictationWindowHasFocus()
        {
            return EnsureDictationWindowHasFocus(false);
        }

        /// <summary>
        /// Checks that the dictation window has focus and optionally tries one time to set the dictation window focus.
        /// </summary>
        /// <param name="refocus">if true then this function will attempt to set focus on the dictation window if it does not have focus.</param>
        /// <returns>true if refocused, false otherwise.</returns>
        protected bool EnsureDictationWindowHasFocus(bool refocus)
        {
            // Checks focus first and tries Focus only when refocus is requested and focus is
            // missing. It tries just once, and the result is whatever Focus reports.
            var hasFocus = DoesWindowHaveFocus(_dictationAppWin);

            if (!hasFocus && refocus)
            {
                hasFocus = _dictationAppWin.Focus();
            }

            // Returns whether the window has focus, or got it from the single attempt. It does not
            // report whether a refocus happened.
            return hasFocus;
        }

        /// <summary>
        /// Returns our friendly name.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            return this.GetType().Name ?? "";
        }

        #endregion

    }
}
