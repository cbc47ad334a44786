namespace SelsaLia.Core.UI
{
    /// <summary>
    /// Turns an RTF string into plain text, dropping its formatting.
    /// </summary>
    public interface IRtfConverter
    {
        string ToPlainText(string rtfString);
    }
}
