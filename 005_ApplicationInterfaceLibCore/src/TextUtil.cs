namespace ApplicationInterfaceLib.Core
{
    public class TextUtil
    {
        public static string EscapeCRLF(string text)
        {
            // Null gives an empty string; a CR LF pair becomes the four visible characters \r\n.
            return text?.Replace("\r", "\\r").Replace("\n", "\\n") ?? string.Empty;
        }
    }
}
