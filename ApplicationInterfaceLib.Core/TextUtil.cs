/*
 * Shows CR and LF as the two-character escapes \r and \n; null gives empty.
 */
namespace ApplicationInterfaceLib.Core
{
    public static class TextUtil
    {
        public static string EscapeCRLF(this string text)
        {
            return text?.Replace("\r", "\\r").Replace("\n", "\\n") ?? string.Empty;
        }
    }
}
