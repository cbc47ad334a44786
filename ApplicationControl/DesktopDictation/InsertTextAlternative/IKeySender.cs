/*
 * Tries to insert text into a control by a chosen method and returns a bool. TextInsertMethod
 * lists the methods, and InsertText is the default.
 */
namespace DesktopDictation.InsertTextAlternative
{
    public interface IKeySender
    {
        bool AttemptInsertTextUsingAltMethod(string text, ApplicationInterfaceLib.Core.ITextControl textControl, DesktopDictation.InsertTextAlternative.TextInsertMethod defautMethod = TextInsertMethod.InsertText);
    }

    public enum TextInsertMethod
    {
        InsertText,
        AutoIt,
        SendKeys,
        Clipboard
    }
}
