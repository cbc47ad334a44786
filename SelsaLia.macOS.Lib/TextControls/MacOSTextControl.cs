/*
 * Drives one accessibility element as a dictation text target and picks one of three paths on each
 * call. For this application's own Speech Box it finds the NSTextView by identifier and reads or
 * edits it inside UiThreadUtil.InvokeIfRequired. For apps whose bundle is in MS_OFFICE_SUITE it
 * uses the clipboard and posted Command-key events. For other apps it reads the whole text through
 * AccessibilityService, edits it locally and writes it back. GetText is the shared reader behind
 * InsertText, GetTextLength and TestClipboardedText, and StartProcedure and StopProcedure keep a
 * single guid-keyed procedure flag.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using ApplicationControl.Core;
using ApplicationControl.Core.NotificationDisplay;
using ApplicationInterfaceLib.Core;
using AppKit;
using CoreGraphics;
using DesktopDictation.DictationTarget;
using SelsaLia.Core.UI.Pages;
using Foundation;
using log4net;
using ResourceManagement;
using SelsaLia.Core.UI.NativeWindow;
using SelsaLia.Core.UI.ViewModel;
using Newtonsoft.Json;
using SelsaLia.Core.UI;
using System.Runtime.InteropServices;

namespace SelsaLia.macOS.Lib.TextControls
{
    public class MacOSTextControl: ITextControl
    {
        private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        
        /// <summary>
        /// The target element; its WindowHandle is the handle passed to every AccessibilityService
        /// call in this class.
        /// </summary>
        private readonly IAppWindow AppElement;
        private readonly IWindowManager windowManager;
        private readonly IPageFactory pageFactory;
        private readonly INotificationDisplay notificationDisplay;
        private readonly IClipboard _clipboard;
        private readonly IKeyboard _keyboard;
        /// <summary>
        /// Key of the running procedure; StopProcedure resets it to Guid.Empty when it receives the
        /// matching key.
        /// </summary>
        private Guid _procGuid;

        public bool IsSupported { get; private set; } = true;

        public bool IsScreenScrapingEnabled { get; private set; } = true;

        public bool IsTargetWindowSupported { get; private set; } = true;

        public MacOSTextControl(
            IAppWindow appElement, 
            IWindowManager windowManager, 
            IPageFactory pageFactory, 
            INotificationDisplay notificationDisplay, 
            AccessibilityService axService, 
            IClipboard clipboard,
            IKeyboard keyboard
        )
        {
            AppElement = appElement;
            AxService = axService;
            // Evaluated once, here. A null element gives false, because the null-conditional
            // yields null, which is not == true.
            IsSendKeysUsedToInsertText = AppElement?.IsMsOfficeSuiteApp() == true;
            
            this.windowManager = windowManager;
            this.pageFactory = pageFactory;
            this.notificationDisplay = notificationDisplay;
            _clipboard = clipboard;
            _keyboard = keyboard;
        }

        /// <summary>
        /// Accessibility identifier of the element. IsCorrectionBox and IsSpeechBox compare it, and
        /// a null result makes both of those Id tests false.
        /// </summary>
        public string Id => AxService.GetIdentifier(AppElement.WindowHandle);

        public string ParagraphMarker => Environment.NewLine;

        private AccessibilityService AxService { get; set; }

        private global::SelsaLia.Core.UI.SelsaLia_Core_UIPage MainPage => App.CorePage;

        /// <summary>
        /// Uses the same role test as FormatText, so it is true exactly when FormatText would send
        /// shortcuts, except that the Speech Box is always excluded.
        /// </summary>
        public bool CanBoldItalicUnderline => !IsSpeechBox && (AxService.GetRole(AppElement.WindowHandle).Contains("AXTextView") || AxService.GetRole(AppElement.WindowHandle).Contains("AXTextArea"));

        public bool IgnoreUnchangedFocus { get; private set; }
        public bool IsSendKeysUsedToInsertText { get; private set; }

        public bool IsCorrectionBox =>
            Id != null && Id.Equals("CorrectionTextBox", StringComparison.CurrentCultureIgnoreCase);
        /// <summary>
        /// &amp;&amp; binds tighter than ||. This is true either when Id is SpeechBoxTextBox, or
        /// when the element belongs to this process and its top window has the Speech Box title.
        /// </summary>
        public bool IsSpeechBox => Id != null && Id.Equals("SpeechBoxTextBox", StringComparison.CurrentCultureIgnoreCase) ||
                                   AppElement.IsSelf() && AppElement.IsSpeechBoxWindow();
        
        public bool IsProcedureInProgress { get; private set; }
        public Usage IsFdUndoUsed => Usage.Always;
        public bool IsTeEdit => false;
        public bool IsAthena => false;

        public int NumNewLinesAfterParagraph { get; set; }

        public int NumSpacesAfterSentence { get; set; }

        public int NumSpacesAfterListItem { get; set; }

        public virtual void Copy()
        {
            // The own Speech Box uses the editor's Copy action on the UI thread. MS_OFFICE_SUITE
            // apps get Command+C posted to the frontmost app. Any other target uses
            // AccessibilityService's copy of the selection.
            if (AppElement.IsSelf() && IsSpeechBox)
            {
                UiThreadUtil.InvokeIfRequired(() =>
                {
                    var editor = GetSpeechBoxEditor();
                    editor?.Copy(editor);
                });
            }
            else if (AppElement?.IsMsOfficeSuiteApp() == true)
            {
                SendKeyCode(NSKey.C, CGEventFlags.MaskCommand);
            }
            else
            {
                AxService.CopySelectedText(AppElement.WindowHandle);
            }
        }
        public virtual void Cut()
        {
            if (AppElement.IsSelf() && IsSpeechBox)
            {
                UiThreadUtil.InvokeIfRequired(() =>
                {
                    var editor = GetSpeechBoxEditor();
                    editor?.Cut(editor);
                });
            }
            else if (AppElement?.IsMsOfficeSuiteApp() == true)
            {
                SendKeyCode(NSKey.X, CGEventFlags.MaskCommand);
            }
            else
            {
                AxService.CutSelectedText(AppElement.WindowHandle);
            }
        }
        /// <summary>
        /// MS_OFFICE_SUITE targets get a Delete key event. Elsewhere the selection is replaced with
        /// an empty string through InsertText, which also covers the Speech Box.
        /// </summary>
        public virtual void DeleteSelection()
        {
            if (AppElement?.IsMsOfficeSuiteApp() == true)
            {
                SendKeyCode(NSKey.Delete);
            }
            else
            {
                InsertText("");
            }
        }
        /// <summary>
        /// Runs the delegate directly on the calling thread and returns its result.
        /// </summary>
        public virtual T ExecuteMethod<T>(Func<T> method) => method();
        /// <summary>
        /// Each requested flag posts its own Command shortcut, in the order bold, italic,
        /// underline. For example, Bold|Underline posts Command+B and then Command+U. Roles without
        /// AXTextView or AXTextArea get an error notification instead.
        /// </summary>
        public virtual void FormatText(TextFormat format)
        {
            if (!AxService.GetRole(AppElement.WindowHandle).Contains("AXTextView") && !AxService.GetRole(AppElement.WindowHandle).Contains("AXTextArea"))
            {
                notificationDisplay.ShowMessage(new ShowMessageNotification(0, "", "Formatting is not supported by current input.", NotificationLevel.Error));
            }
            else
            {
                if (format.HasFlag(TextFormat.Bold))
                {
                    SendKeyCode(NSKey.B, CGEventFlags.MaskCommand);
                }
                if (format.HasFlag(TextFormat.Italic))
                {
                    SendKeyCode(NSKey.I, CGEventFlags.MaskCommand);
                }
                if (format.HasFlag(TextFormat.Underline))
                {
                    SendKeyCode(NSKey.U, CGEventFlags.MaskCommand);
                }
            }
        }
        public virtual Rectangle GetCaretRec()
        {
            return AxService.GetClientCaretRect(AppElement.WindowHandle); 
        }
        /// <summary>
        /// Reports the selection as start and end offsets, where end is location plus length; a
        /// range at 4 with length 3 gives 4 and 7. It always returns 0. In the Speech Box path both
        /// offsets stay 0 when the editor is not found.
        /// </summary>
        public virtual int GetSelection(out int selectionStart, out int selectionEnd)
        {
            if (AppElement.IsSelf() && IsSpeechBox)
            {
                var start = 0;
                var end = 0;
                UiThreadUtil.InvokeIfRequired(() =>
                {
                    var editor = GetSpeechBoxEditor();
                    if (editor == null) return;
                    start = (int)editor.SelectedRange.Location;
                    end = (int)(editor.SelectedRange.Location + editor.SelectedRange.Length);
                });
                selectionStart = start;
                selectionEnd = end;
            }
            else
            {
                var selection = AxService.GetSelectedTextRange(AppElement.WindowHandle);
                selectionStart = (int)selection.Location;
                selectionEnd = (int)(selection.Location + selection.Length);
            }
            return 0;
        }
        /// <summary>
        /// Tries the Speech Box editor first, then two MS_OFFICE_SUITE strategies, then the
        /// element's own AX text. Each path returns an empty string rather than null.
        /// </summary>
        public virtual string GetText()
        {
            if (AppElement.IsSelf() && IsSpeechBox)
            {
                var text = string.Empty;
                UiThreadUtil.InvokeIfRequired(() => text = GetSpeechBoxEditor()?.Value ?? string.Empty);
                return text;
            }

            // Container roles from MS_OFFICE_ROLES hold no text themselves, so the first text
            // descendant is read instead. If there is none, the next branch is tried.
            if (AppElement.IsMsOfficeSuiteApp() && AppElement.IsPossibleMSTextAncestor())
            {
                var textDescendant = AxService.GetTextDescendant(AppElement.WindowHandle, 0);
                if (textDescendant != IntPtr.Zero)
                {
                    var msDocLines = AxService.GetText(textDescendant);
                    return msDocLines?.ToString() ?? string.Empty;
                }
            }
            // IsText is also true for those container roles, so this branch also runs when the
            // descendant lookup above failed. The page pieces are joined with no separator, and
            // zero handles are skipped.
            if (AppElement.IsMsOfficeSuiteApp() && AppElement.IsText())
            {
                var msDoc = AxService.GetMSOfficeLayoutParent(AppElement.WindowHandle);
                if (msDoc != IntPtr.Zero)
                {
                    var msDocLines = AxService.GetPageContents(msDoc, 0);
                    var msFinalDocText = string.Empty;
                    foreach (var msPiece in msDocLines)
                    {
                        if (msPiece != IntPtr.Zero)
                        {
                            msFinalDocText += AxService.GetText(msPiece)?.ToString() ?? string.Empty;
                        }

                    }
                    return msFinalDocText ?? string.Empty;
                }
            }
            return AxService.GetText(AppElement.WindowHandle)?.ToString() ?? string.Empty;
        }
        /// <summary>
        /// Reads the full text on every call, so it costs as much as GetText.
        /// </summary>
        public virtual int GetTextLength() => GetText()?.Length ?? 0;
        public virtual void InsertRtfText(string rtf)
        {
            UiThreadUtil.InvokeIfRequired(() =>
            {
                notificationDisplay.ShowMessage(new ShowMessageNotification(0, "Not supported", "RTF Insertion not supported by standard AX interface", NotificationLevel.Error));
            });
        }
        /// <summary>
        /// The whole insertion, including its sleeps and key posting, is passed as one delegate to
        /// UiThreadUtil.InvokeIfRequired.
        /// </summary>
        public virtual void InsertText(string text)
        {
            UiThreadUtil.InvokeIfRequired(() =>
            {
                // The Speech Box path throws when the editor is missing or not editable. Otherwise
                // it replaces the range chosen by SpeechBoxReplacementRange with the text,
                // treating null as empty.
                if (AppElement.IsSelf() && IsSpeechBox)
                {
                    var speechBoxEditor = GetSpeechBoxEditor();
                    if (speechBoxEditor == null || !speechBoxEditor.Editable)
                    {
                        throw new InvalidOperationException("The Speech Box editor is not available for insertion.");
                    }

                    using var insertedText = new NSString(text ?? string.Empty);
                    speechBoxEditor.InsertText(insertedText, SpeechBoxReplacementRange(speechBoxEditor));
                }
                else if (AppElement.GetProcessName() != null && AppElement.IsMsOfficeSuiteApp())
                {
                    // ParagraphMarker is Environment.NewLine, a single line feed on macOS, so this
                    // detects text that ends a paragraph.
                    var endsWithParagraph = text.EndsWith(ParagraphMarker);
                    var lengthBeforePaste = 0;
                    _log.Debug($"using clipboard to insert text {text}");
                    if (endsWithParagraph)
                    {
                        text += "\u200B"; // Zero width space character allows speech editors to know it was paragraph should be inserted
                        // The length is captured before the paste so TestClipboardedText can tell
                        // when the pasted text has arrived.
                        lengthBeforePaste = GetText()?.Length ?? 0;
                    }

                    _clipboard.SetText(text, DesktopDictation.TextDataFormat.Text);
                    Thread.Sleep(50);

                    var processId = AppElement.GetProcessId();
                    // Command+V is posted to the element's own process id, not to whichever app is
                    // frontmost.
                    SendKeyCode(NSKey.V, CGEventFlags.MaskCommand, processId);

                    // Once the length has grown by exactly the pasted length, one Delete key event
                    // is sent, aimed at the trailing zero-width space. For example, with 10
                    // characters before, "ok" plus line feed plus the marker is 4 characters, so
                    // the wait is for 14. If the length never matches, no Delete is sent.
                    if (endsWithParagraph &&
                        TestClipboardedText(text, lengthBeforePaste))
                    {
                        SendKeyCode(NSKey.Delete, processId: processId);
                    }
                }
                else
                {
                    // Generic path: the whole field text is read, the selected range is replaced
                    // locally, and the full result is written back through SetText before the
                    // caret is moved.
                    text ??= "";
                    var cursorRange = AxService.GetSelectedTextRange(AppElement.WindowHandle);
                    var mutableText = new NSMutableAttributedString(GetText());
                    var rawText = mutableText.Value;
                    // A field that holds only BOM, zero-width space or line-break characters
                    // counts as empty. The placeholders are dropped and insertion starts at 0, so
                    // they do not end up around the new text.
                    if (!string.IsNullOrEmpty(rawText) &&
                        rawText.Trim('\uFEFF', '\u200B', '\n', '\r').Length == 0)
                    {
                        _log.Debug($"Stripping zero-width placeholders from empty field (was {rawText.Length} chars)");
                        mutableText = new NSMutableAttributedString("");
                        cursorRange = new NSRange(0, 0);
                    }
                    //if insert is too big don't insert using AX, use clipboard
                    if (mutableText.Length + text.Length > 2040)
                    {
                        _clipboard.SetText(text, DesktopDictation.TextDataFormat.Text);
                        Thread.Sleep(50);
                        var processId = AppElement.GetProcessId();
                        SendKeyCode(NSKey.V, CGEventFlags.MaskCommand, processId);
                        return;
                    }
                    // Example: text abc with a selection at 1 of length 1 and inserted XY becomes
                    // aXYc, and the caret is then set to 1 + 2 = 3.
                    mutableText.Replace(cursorRange, text);
                    AxService.SetText(AppElement.WindowHandle, mutableText.MutableString);
                    _log.Debug($"after calling SetText() at {cursorRange.Location}: {mutableText}");
                    Thread.Sleep(50); 
                    AxService.SetSelectedTextRange(AppElement.WindowHandle, new NSRange(cursorRange.Location + text.Length, 0));


                    // For an element matching IsEpicRegularTextArea, a Space and then a Delete key
                    // event are posted to the frontmost app, after the AX write and a further 50
                    // ms pause.
                    if (AppElement.IsEpicRegularTextArea())
                    {
                        Thread.Sleep(50);
                        SendKeyCode(NSKey.Space);
                        SendKeyCode(NSKey.Delete);
                    }

                }
            });
        }

        /// <summary>
        /// Looks up this application's window whose Identifier is
        /// SpeechBoxViewModel.WindowIdentifier and searches its content view. Returns null when
        /// that window is not open. Every caller runs it inside UiThreadUtil.InvokeIfRequired.
        /// </summary>
        private NSTextView GetSpeechBoxEditor()
        {
            var window = NSApplication.SharedApplication.Windows
                .FirstOrDefault(window => window.Identifier == SpeechBoxViewModel.WindowIdentifier);
            return FindSpeechBoxEditor(window?.ContentView);
        }

        /// <summary>
        /// Prefers the range reported through accessibility when it is found and lies within the
        /// editor's text; otherwise it falls back to the editor's own SelectedRange. For example,
        /// with 10 characters, an AX range at 8 of length 5 ends at 13 and is rejected.
        /// </summary>
        private NSRange SpeechBoxReplacementRange(NSTextView editor)
        {
            var localRange = editor.SelectedRange;
            var length = editor.Value?.Length ?? 0;
            if (AxService.TryGetSelectedTextRange(AppElement.WindowHandle, out var accessibilityRange) &&
                accessibilityRange.Location != NSRange.NotFound &&
                accessibilityRange.Location >= 0 &&
                accessibilityRange.Length >= 0 &&
                accessibilityRange.Location + accessibilityRange.Length <= length)
            {
                return accessibilityRange;
            }

            return localRange;
        }

        /// <summary>
        /// Depth-first search for the NSTextView whose accessibility identifier is
        /// SpeechBoxTextBox, ignoring case. A scroll view's document view is searched before its
        /// subviews, and the first match wins.
        /// </summary>
        private static NSTextView FindSpeechBoxEditor(NSView view)
        {
            if (view == null)
            {
                return null;
            }

            if (view is NSTextView textView &&
                string.Equals(view.AccessibilityIdentifier, "SpeechBoxTextBox", StringComparison.OrdinalIgnoreCase))
            {
                return textView;
            }

            if (view is NSScrollView scrollView)
            {
                var scrolledTextView = FindSpeechBoxEditor(scrollView.DocumentView as NSView);
                if (scrolledTextView != null)
                {
                    return scrolledTextView;
                }
            }

            foreach (var subview in view.Subviews)
            {
                var child = FindSpeechBoxEditor(subview);
                if (child != null)
                {
                    return child;
                }
            }

            return null;
        }

        /// <summary>
        /// Shows a notification, then inserts the general pasteboard's string through InsertText,
        /// or an empty string when the pasteboard holds no string.
        /// </summary>
        public virtual void Paste()
        {
            UiThreadUtil.InvokeIfRequired(() =>
            {
                notificationDisplay.ShowMessage(new ShowMessageNotification(0, "", "Paste", NotificationLevel.Error));
                var pasteText = NSPasteboard.GeneralPasteboard.GetStringForType(NSPasteboard.NSPasteboardTypeString) ?? "";
                InsertText(pasteText);
            });
        }
        /// <summary>
        /// Posts LeftArrow and then RightArrow to the frontmost application instead of making an
        /// accessibility scroll call.
        /// </summary>
        public virtual void ScrollCaret()
        {
            SendKeyCode(NSKey.LeftArrow);
            SendKeyCode(NSKey.RightArrow);
        }
        public virtual void ScrollDown()
        {
            SendKeyCode(NSKey.PageDown);
        }
        public virtual void ScrollUp()
        {
            SendKeyCode(NSKey.PageUp);
        }
        /// <summary>
        /// A selectionEnd of -1 means the end of the text. The Speech Box path clamps: with 10
        /// characters, (12, 5) becomes location 10 and end 10, an empty range at the end, which is
        /// then scrolled into view. The AX path passes the values through unclamped.
        /// </summary>
        public virtual void SetSelection(int selectionStart, int selectionEnd)
        {
            if (AppElement.IsSelf() && IsSpeechBox)
            {
                UiThreadUtil.InvokeIfRequired(() =>
                {
                    var editor = GetSpeechBoxEditor();
                    if (editor == null)
                    {
                        return;
                    }

                    var length = editor.Value?.Length ?? 0;
                    var location = Math.Max(0, selectionStart);
                    var end = selectionEnd == -1 ? length : selectionEnd;
                    if (location > length)
                    {
                        location = length;
                    }

                    if (end < location)
                    {
                        end = location;
                    }

                    if (end > length)
                    {
                        end = length;
                    }

                    editor.SetSelectedRange(new NSRange(location, end - location));
                    editor.ScrollRangeToVisible(new NSRange(location, 0));
                });
            }
            else
            {
                if (selectionEnd == -1)
                {
                    selectionEnd = GetTextLength();
                }

                AxService.SetSelectedTextRange(AppElement.WindowHandle, new NSRange(selectionStart, selectionEnd - selectionStart));
            }
        }
        /// <summary>
        /// Always throws NotImplementedException.
        /// </summary>
        public void Undo()
        {
            throw new NotImplementedException("Should use built-in selsalia undo");
        }

        public void StopFormatting(TextFormat format)
        {
            // Not Supported
        }

        /// <summary>
        /// Only one procedure runs at a time. A second start returns Guid.Empty without touching
        /// the current key, and StopProcedure ends the procedure only when given the key returned
        /// here.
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

        public void StopProcedure(Guid key)
        {
            if (IsProcedureInProgress == false)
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
        /// uint.MaxValue means no process id was given, so the event goes to the frontmost
        /// application's pid; null flags mean no modifiers. One CGEvent, created with keyDown set
        /// to true, is posted.
        /// </summary>
        protected void SendKeyCode(NSKey key, CGEventFlags? flags = null, uint processId = uint.MaxValue)
        {
            UiThreadUtil.InvokeIfRequired(() =>
            {
                var pid = (int)(processId == uint.MaxValue ? (uint)NSWorkspace.SharedWorkspace.FrontmostApplication.ProcessIdentifier : processId);
                new CGEvent(null, (ushort)key, true) { Flags = flags ?? 0 }.PostToPid(pid);
            });
        }

        /// <summary>
        /// Polls GetText up to five times, 50 ms apart, until its length equals the earlier length
        /// plus insertedText.Length. The first check compares against 0, so at least one read
        /// happens. After five reads without a match it logs and returns false.
        /// </summary>
        bool TestClipboardedText(string insertedText, int length)
        {
            var currentLength = 0;
            const int maxCount = 5;
            const int millisecondTimeout = 50;
            var countSoFar = 0;

            while (currentLength != length + insertedText.Length)
            {
                if (countSoFar++ >= maxCount)
                {
                    _log.Info($"Could not determine if text was inserted using clipboard, last text checked was '{insertedText.EscapeCRLF()}, length was {currentLength} looking for {length + insertedText.Length}'... returning false");
                    return false;
                }
                currentLength = GetText()?.Length ?? 0;
                Thread.Sleep(millisecondTimeout);
            }

            return true;
        }
    }
}
