using System;
using System.Collections.Generic;

namespace ApplicationInterfaceLib.Core
{
    /// <summary>
    /// A text field of a target application that dictation reads, edits and inserts into.
    /// </summary>
    public interface IApplicationTextField
    {
        IntPtr Id { get; }
        string ControlId { get; }
        AppWindowData AppWindowData { get; }
        bool IsCorrectionBox { get; }
        bool IsSpeechBox { get; }
        bool CanBoldItalicUnderline { get; }
        bool IsSupportedApp { get; }
        /// <summary>
        /// A Usage rather than a bool, so it has three values: None, No and Yes, which is also
        /// named Always.
        /// </summary>
        Usage IsFdUndoUsed { get; }
        bool IsTargetWindowSupported { get; }
        bool IgnoreUnchangedFocus { get; }
        bool IsRemoteApp { get; set; }
        bool IsAutoSpacingEnabled { get; set; }
        string VirtualLeftContext { get; set; }
        string VirtualRightContext { get; set; }
        bool AutoCapExistingTextAfterPeriod { get; set; }
        bool AutoLowercaseTextPreviouslyAtBeginOfSentence { get; set; }
        int NumNewLinesAfterParagraph { get; set; }
        int NumSpacesAfterSentence { get; set; }
        int NumSpacesAfterListItem { get; set; }
        bool IsAutoCapitalizationEnabled { get; set; }
        bool ExplicitAutoCapitalizationEnabled { get; set; }

        bool DoesTextExist(string text, bool ignoreCase = true);
        /// <summary>
        /// Takes each context twice, as given and adjusted, plus word counts for the left and right
        /// sides.
        /// </summary>
        InsertTextResult InsertText2(string leftContext, string adjustedLeftContext, string text, string adjustedText, string rightContext, string adjustedRightContext, int leftWordCount, int rightWordCount);
        void InsertClipboard(CompressedClipboardData data);
        void TransferText(string text);
        string GetAllText();
        Context GetContext(int leftWordCount, int rightWordCount);
        void SaveCurrentSelection();
        void SetSavedSelection();
        string SelectText(string text);
        /// <summary>
        /// Unlike SelectText, this overload takes the case choice, and DoesTextExist ignores case
        /// unless told otherwise.
        /// </summary>
        string SelectTextIgnoreCaseOverload(string text, bool ignoreCase);
        void SelectRange(Range selection);
        string SelectNext();
        string SelectPrevious();
        string SelectNextWord(int wordCount);
        string SelectPreviousWord(int wordCount);
        string SelectCurrentSentence();
        string SelectNextSentence();
        string SelectPreviousSentence();
        string SelectCurrentParagraph();
        string SelectNextParagraph();
        string SelectPreviousParagraph();
        void SelectAll();
        void UnselectText();
        string GetSelectedText();
        Range GetSelectedRange();
        CompressedClipboardData GetSelectionClipboard();
        void InsertBefore(string text);
        void InsertAfter(string text);
        void MoveToNextField();
        void MoveToPreviousField();
        void MoveToFirstField();
        void MoveToLastField();
        void MoveToNextEmptyField();
        void MoveToPreviousEmptyField();
        void MoveToFirstEmptyField();
        void MoveToLastEmptyField();
        void RemoveAllFields();
        void MoveToBeginningOfSentence();
        void MoveToEndOfSentence();
        void MoveToBeginningOfParagraph();
        void MoveToEndOfParagraph();
        void MoveToBeginningOfDocument();
        void MoveToEndOfDocument();
        void UppercaseSelection();
        void LowercaseSelection();
        void PropercaseSelection();
        void ToggleBoldOnSelection();
        void ToggleItalicOnSelection();
        void ToggleUnderlineOnSelection();
        void CutSelection();
        void CopySelection();
        void PasteSelection();
        void DeleteSelection();
        void DeleteSelectionAdjustingText();
        void DeleteNextWord(int wordCount);
        void DeletePreviousWord(int wordCount);
        void DeleteCurrentSentence();
        void DeleteNextSentence();
        void DeletePreviousSentence();
        void DeleteCurrentParagraph();
        void DeleteNextParagraph();
        void DeletePreviousParagraph();
        void ScrollUp();
        void ScrollDown();
        void ScrollCaret();
        /// <summary>
        /// delay defaults to -1 when omitted.
        /// </summary>
        void SendFdKeys(List<FdKey> keys, int delay = -1);
        void Undo();
        void BoldNextWord(int wordCount);
        void BoldPreviousWord(int wordCount);
        void ItalicizeNextWord(int wordCount);
        void ItalicizePreviousWord(int wordCount);
        void UnderlineNextWord(int wordCount);
        void UnderlinePreviousWord(int wordCount);
        void LowercaseNextWord(int wordCount);
        void LowercasePreviousWord(int wordCount);
        void UppercaseNextWord(int wordCount);
        void UppercasePreviousWord(int wordCount);
        void PropercaseNextWord(int wordCount);
        void PropercasePreviousWord(int wordCount);
        void ToggleCase();
        bool SelectLastDictationIfNoTextSelected(string lastDictatedText);
    }
}
