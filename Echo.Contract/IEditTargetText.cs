using System;

namespace Echo.Contract
{
    /// <summary>
    /// Edits the text of the window given by its handle. Each call returns whether the edit was
    /// made.
    /// </summary>
    public interface IEditTargetText
    {
        bool InsertTextAtDocumentBegin(string textToInsert, IntPtr windowHandle);
        bool InsertTextAtDocumentEnd(string textToInsert, IntPtr windowHandle);
        bool InsertTextAtCursorLocation(string textToInsert, IntPtr windowHandle);
        bool InsertTextBeforeWords(string existingText, string textToInsert, IntPtr windowHandle);
        bool InsertTextAfterWords(string existingText, string textToInsert, IntPtr windowHandle);
        bool ReplaceText(string existingText, string replacementText, bool replaceAll, bool ignoreCase, IntPtr windowHandle);
    }
}
