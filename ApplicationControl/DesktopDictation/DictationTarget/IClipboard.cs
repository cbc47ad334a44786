/*
 * Clipboard access as text in a chosen format or as compressed data, and a way to clear it.
 * TextDataFormat lists the text formats the clipboard can use.
 */
using ApplicationInterfaceLib.Core;

namespace DesktopDictation.DictationTarget
{

    public interface IClipboard
    {
        string GetText(TextDataFormat format);

        void SetText(string text, TextDataFormat format);

        CompressedClipboardData GetData();

        void SetData(CompressedClipboardData data);

        void Clear();
    }
}

namespace DesktopDictation
{
    public enum TextDataFormat
    {
        Text,
        UnicodeText,
        Rtf,
        Html,
        CommaSeparatedValue,
        OemText,
    }
}
