namespace ApplicationInterfaceLib.Core
{
    /// <summary>
    /// Converts macro text between RTF and plain text (the host implements it).
    /// </summary>
    public interface ITextConversion
    {
        string ConvertRtfToPlainText(string rtf);
        string ConvertPlainTextToRtf(string plainText);
    }

    /// <summary>
    /// Clipboard contents by format (the host implements it).
    /// </summary>
    public interface IClipboardData
    {
        bool IsDataPresent(ClipboardDataFormat format);
        string GetData(ClipboardDataFormat format);
    }
}
