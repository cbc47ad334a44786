using System;
using System.Drawing;
using ApplicationInterfaceLib.Core;

namespace SelsaLia.Tests.Engine
{
    /// <summary>
    /// A text field held in memory, standing in for the macOS host's text control: a text with a
    /// selection, edited the way an accessibility text field is.
    /// </summary>
    public class MemoryTextControl : ITextControl
    {
        /// <summary>
        /// Public so tests can set text and selection directly; such writes skip the clamping in
        /// SetSelection.
        /// </summary>
        public string Text = string.Empty;
        public int SelStart;
        public int SelEnd;

        public MemoryTextControl(string text)
        {
            Text = text;
            // The caret starts at the end with nothing selected.
            SelStart = SelEnd = text.Length;
        }

        public string Id => "memory";
        public bool IsSupported => true;
        public bool CanBoldItalicUnderline => false;
        public bool IsScreenScrapingEnabled => true;
        public bool IsTargetWindowSupported => true;
        public bool IgnoreUnchangedFocus => false;
        public bool IsSendKeysUsedToInsertText => false;
        public bool IsCorrectionBox => false;
        public bool IsSpeechBox => false;
        public Usage IsFdUndoUsed => Usage.Yes;
        public bool IsTeEdit => false;
        public bool IsAthena => false;
        public string ParagraphMarker => Environment.NewLine;
        public int NumNewLinesAfterParagraph { get; set; }
        public int NumSpacesAfterSentence { get; set; }
        public int NumSpacesAfterListItem { get; set; }

        public string GetText() => Text;
        public int GetTextLength() => Text.Length;

        public void InsertText(string text)
        {
            // Replaces the selected range with the text, or inserts at the caret when the
            // selection is empty, then leaves the caret after the inserted text.
            Text = Text.Substring(0, SelStart) + text + Text.Substring(SelEnd);
            SelStart = SelEnd = SelStart + text.Length;
        }

        public int GetSelection(out int selectionStart, out int selectionEnd)
        {
            selectionStart = SelStart;
            selectionEnd = SelEnd;
            return 0;
        }

        public void SetSelection(int selectionStart, int selectionEnd)
        {
            // Clamps both ends to 0..Text.Length and keeps the end at or after the start. For
            // example, on "abcdef", SetSelection(8, 3) gives 6..6.
            SelStart = Math.Max(0, Math.Min(selectionStart, Text.Length));
            SelEnd = Math.Max(SelStart, Math.Min(selectionEnd, Text.Length));
        }

        /// <summary>
        /// Deleting replaces the selection with nothing, which leaves the caret at the selection
        /// start.
        /// </summary>
        public void DeleteSelection() => InsertText(string.Empty);
        public void FormatText(TextFormat format) { }
        public void StopFormatting(TextFormat format) { }
        public void Cut() { }
        public void Copy() { }
        public void Paste() { }
        /// <summary>
        /// Throws, so a test fails if undo goes through the control. IsFdUndoUsed reports Yes.
        /// </summary>
        public void Undo() => throw new NotSupportedException();
        public void ScrollUp() { }
        public void ScrollDown() { }
        public void ScrollCaret() { }
        public Rectangle GetCaretRec() => Rectangle.Empty;
        public Guid StartProcedure() => Guid.NewGuid();
        public void StopProcedure(Guid key) { }
        public void KillBugs() { }
        public void TryKillBugs() { }
        /// <summary>
        /// Runs the method inline on the calling thread.
        /// </summary>
        public T ExecuteMethod<T>(Func<T> method) => method();
    }
}

namespace SelsaLia.Tests.Engine
{
    using System.Collections.Generic;
    using DesktopDictation.DictationTarget;

    /// <summary>
    /// The window of the in-memory text field, standing in for the macOS host's window object.
    /// </summary>
    public class MemoryAppWindow : IAppWindow
    {
        /// <summary>
        /// Built from the same handle and process values the other members return, so every view of
        /// this window agrees.
        /// </summary>
        public AppWindowData AppWindowData => new AppWindowData(WindowHandle, GetProcessId(), GetProcessName(), "", "Editor", WindowHandle);
        public IntPtr WindowHandle => new IntPtr(42);
        public void ClearWindowTitleCache() { }
        public bool Focus() => true;
        public IAppWindow GetChildAppWindow(Predicate<IAppWindow> getChildWindow) => null;
        public List<IAppWindow> GetChildren() => new List<IAppWindow>();
        public Rectangle GetDimensions() => Rectangle.Empty;
        public string GetClassName() => "";
        public uint GetProcessId() => 1;
        public string GetProcessName() => "editor";
        public string GetRealClassName() => "";
        /// <summary>
        /// The window is its own top window and has no children.
        /// </summary>
        public IAppWindow GetTopAppWindow() => this;
        public IntPtr GetTopWindowHandle() => WindowHandle;
        public string GetTopWindowTitle() => "Editor";
        public string GetWindowTitle() => "Editor";
        public bool IsFocused() => true;
        public bool IsRemoteApp() => false;
        public bool IsVMWareProxyApp() => false;
        public bool IsSilverlight() => false;
        public bool IsValid() => true;
        public bool IsWPF() => false;
        public string ToJsonString() => "{}";
    }
}
