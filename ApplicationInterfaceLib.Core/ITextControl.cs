using System;
using System.Drawing;

namespace ApplicationInterfaceLib.Core
{
    /// <summary>
    /// Direct access to a text control's text, selection and formatting (the host implements it).
    /// </summary>
    public interface ITextControl
    {
        string Id { get; }
        bool IsSupported { get; }
        bool CanBoldItalicUnderline { get; }
        bool IsScreenScrapingEnabled { get; }
        bool IsTargetWindowSupported { get; }
        bool IgnoreUnchangedFocus { get; }
        bool IsSendKeysUsedToInsertText { get; }
        bool IsCorrectionBox { get; }
        bool IsSpeechBox { get; }
        /// <summary>
        /// Unlike the other flags, this one returns a Usage value rather than a bool.
        /// </summary>
        Usage IsFdUndoUsed { get; }
        bool IsTeEdit { get; }
        bool IsAthena { get; }
        string ParagraphMarker { get; }
        int NumNewLinesAfterParagraph { get; set; }
        int NumSpacesAfterSentence { get; set; }
        int NumSpacesAfterListItem { get; set; }

        string GetText();
        int GetTextLength();
        void InsertText(string text);
        void FormatText(TextFormat format);
        void StopFormatting(TextFormat format);
        int GetSelection(out int selectionStart, out int selectionEnd);
        void SetSelection(int selectionStart, int selectionEnd);
        void DeleteSelection();
        void Cut();
        void Copy();
        void Paste();
        void Undo();
        void ScrollUp();
        void ScrollDown();
        void ScrollCaret();
        Rectangle GetCaretRec();
        /// <summary>
        /// The returned key is what StopProcedure takes back to end this procedure.
        /// </summary>
        Guid StartProcedure();
        void StopProcedure(Guid key);
        void KillBugs();
        void TryKillBugs();
        /// <summary>
        /// Runs method and hands back the value of type T it produces.
        /// </summary>
        T ExecuteMethod<T>(Func<T> method);
    }
}
