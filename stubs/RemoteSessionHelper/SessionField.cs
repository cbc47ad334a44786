// Stand-in for the text field of the application inside the remote session: its text and selection
// held in memory, edited as a text control is (the project's ApplicationTextField does the field's
// work on it), and printed whenever the text changes. SessionWindow is the window it sits in.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text.Json;
using ApplicationInterfaceLib.Core;
using DesktopDictation.DictationTarget;

namespace RemoteSessionHelper
{
    public class SessionField : ITextControl
    {
        readonly object _sync = new object();
        string _text;
        int _selStart;
        int _selEnd;

        public SessionField(string text)
        {
            _text = text;
            _selStart = _selEnd = text.Length;
            Print();
        }

        public string Id => "SessionField";
        public bool IsSupported => true;
        public bool CanBoldItalicUnderline => false;
        public bool IsScreenScrapingEnabled => true;
        public bool IsTargetWindowSupported => true;
        public bool IgnoreUnchangedFocus => false;
        public bool IsSendKeysUsedToInsertText => false;
        public bool IsCorrectionBox => false;
        public bool IsSpeechBox => false;
        /// <summary>The field has no undo of its own; the program undoes through its history.</summary>
        public Usage IsFdUndoUsed => Usage.Yes;
        public bool IsTeEdit => false;
        public bool IsAthena => false;
        public string ParagraphMarker => "\n";
        public int NumNewLinesAfterParagraph { get; set; }
        public int NumSpacesAfterSentence { get; set; }
        public int NumSpacesAfterListItem { get; set; }

        public string GetText()
        {
            lock (_sync) return _text;
        }

        public int GetTextLength() => GetText().Length;

        /// <summary>Replaces the selection; the caret ends after the inserted text.</summary>
        public void InsertText(string text)
        {
            lock (_sync)
            {
                text = text ?? string.Empty;
                string before = _text;
                _text = _text.Substring(0, _selStart) + text + _text.Substring(_selEnd);
                _selStart = _selEnd = _selStart + text.Length;
                if (_text != before) Print();
            }
        }

        public void DeleteSelection() => InsertText(string.Empty);

        public int GetSelection(out int selectionStart, out int selectionEnd)
        {
            lock (_sync)
            {
                selectionStart = _selStart;
                selectionEnd = _selEnd;
                return _selEnd - _selStart;
            }
        }

        /// <summary>An end of -1 is the end of the text; the range is kept within the text.</summary>
        public void SetSelection(int selectionStart, int selectionEnd)
        {
            lock (_sync)
            {
                if (selectionEnd == -1) selectionEnd = _text.Length;
                _selStart = Math.Max(0, Math.Min(selectionStart, _text.Length));
                _selEnd = Math.Max(_selStart, Math.Min(selectionEnd, _text.Length));
            }
        }

        /// <summary>Nothing is shown, so there is no caret to scroll to or to place.</summary>
        public void ScrollCaret() { }
        public Rectangle GetCaretRec() => Rectangle.Empty;
        public void KillBugs() { }
        public void TryKillBugs() { }
        public Guid StartProcedure() => Guid.NewGuid();
        public void StopProcedure(Guid key) { }
        public T ExecuteMethod<T>(Func<T> method) => method();

        public void FormatText(TextFormat format) => throw new NotSupportedException();
        public void StopFormatting(TextFormat format) => throw new NotSupportedException();
        public void Cut() => throw new NotSupportedException();
        public void Copy() => throw new NotSupportedException();
        public void Paste() => throw new NotSupportedException();
        public void Undo() => throw new NotSupportedException();
        public void ScrollUp() => throw new NotSupportedException();
        public void ScrollDown() => throw new NotSupportedException();

        void Print() => Console.WriteLine("field: " + JsonSerializer.Serialize(_text));
    }

    /// <summary>The window of the session's application, in this process.</summary>
    public class SessionWindow : IAppWindow
    {
        readonly string _application;

        public SessionWindow(string application)
        {
            _application = application;
        }

        public IntPtr WindowHandle => new IntPtr(Environment.ProcessId);
        public AppWindowData AppWindowData => new AppWindowData(WindowHandle, GetProcessId(), GetProcessName(), GetRealClassName(), GetTopWindowTitle(), GetTopWindowHandle());
        public uint GetProcessId() => (uint)Environment.ProcessId;
        public string GetProcessName() => _application;
        public string GetRealClassName() => string.Empty;
        public IntPtr GetTopWindowHandle() => WindowHandle;
        public string GetTopWindowTitle() => _application;
        public string GetWindowTitle() => _application;
        public bool IsValid() => true;
        public bool IsFocused() => true;
        public bool Focus() => true;
        public override string ToString() => _application;

        public void ClearWindowTitleCache() => throw new NotSupportedException();
        public IAppWindow GetChildAppWindow(Predicate<IAppWindow> getChildWindow) => throw new NotSupportedException();
        public List<IAppWindow> GetChildren() => throw new NotSupportedException();
        public Rectangle GetDimensions() => throw new NotSupportedException();
        public string GetClassName() => throw new NotSupportedException();
        public IAppWindow GetTopAppWindow() => throw new NotSupportedException();
        public bool IsRemoteApp() => throw new NotSupportedException();
        public bool IsVMWareProxyApp() => throw new NotSupportedException();
        public bool IsSilverlight() => throw new NotSupportedException();
        public bool IsWPF() => throw new NotSupportedException();
        public string ToJsonString() => throw new NotSupportedException();
    }
}
