using ApplicationInterfaceLib.Core;

namespace SelsaLia.macOS.Lib
{
    /// <summary>
    /// Clipboard data for Mac related to NSPAsteboard related APIs
    /// </summary>
    public class MacClipboardData : IClipboardData
    {

        public string CompressedHtml { get; set; }
        public string CompressedPlainText { get; set; }
        public string CompressedRtf { get; set; }

        /// <summary>
        /// Returns the clipboard data based on the ClipboardDataFormat type
        /// </summary>
        /// <param name="format">The clipboard format</param>
        /// <returns>String value of requested clipboard type</returns>
        public string GetData(ClipboardDataFormat format)
        {
            // Formats other than these three return an empty string, not null.
            switch (format)
            {
                case (ClipboardDataFormat.Text):
                    return GetPlainText();
                case (ClipboardDataFormat.Html):
                    return GetHtml();
                case (ClipboardDataFormat.Rtf):
                    return GetRtf();
            }

            // Unknown formats come here, whereas the typed getters return null when nothing is
            // set.
            return string.Empty;
        }

        public string GetHtml()
        {
            // Null means the part was never set. An empty or whitespace string is still stored
            // compressed, so IsEmpty treats it as present while IsDataPresent does not.
            return CompressedHtml == null
                ? null
                : CompresssionUtils.DeCompress(CompressedHtml);
        }

        public string GetPlainText()
        {
            return CompressedPlainText == null
                ? null
                : CompresssionUtils.DeCompress(CompressedPlainText);
        }

        public string GetRtf()
        {
            return CompressedRtf == null
                ? null
                : CompresssionUtils.DeCompress(CompressedRtf);
        }

        /// <summary>
        /// Determines whether the data stored in this instance is in the specified format
        /// </summary>
        /// <param name="format">The format to check for</param>
        /// <returns>True if the data is in the specified format, false otherwise</returns>
        public bool IsDataPresent(ClipboardDataFormat format)
        {
            switch (format)
            {
                case ClipboardDataFormat.Text:
                    return !string.IsNullOrWhiteSpace(GetPlainText());
                case ClipboardDataFormat.Html:
                    return !string.IsNullOrWhiteSpace(GetHtml());
                case ClipboardDataFormat.Rtf:
                    return !string.IsNullOrWhiteSpace(GetRtf());
                default:
                    return false;
            }
        }

        /// <summary>
        /// Determines whether clipboard data is empty
        /// </summary>
        /// <returns>True when clipboard is empty, false otherwise</returns>
        public bool IsEmpty()
        {
            return CompressedRtf == null &&
                   CompressedHtml == null &&
                   CompressedPlainText == null;
        }

        /// <summary>
        /// Sets clipboard data based on the ClipboardDataFormat type format specified
        /// </summary>
        /// <param name="format">The ClipboardDataFormat format type</param>
        /// <param name="data">The string data to store</param>
        public void SetData(ClipboardDataFormat format, string data)
        {
            switch (format)
            {
                case (ClipboardDataFormat.Text):
                    SetPlainText(data);
                    break;
                case (ClipboardDataFormat.Html):
                    SetHtml(data);
                    break;
                case (ClipboardDataFormat.Rtf):
                    SetRtf(data);
                    break;
            }
        }

        /// <summary>
        /// Null clears the part. Any other value, including an empty string, is stored compressed.
        /// </summary>
        public void SetHtml(string uncompressed)
        {
            CompressedHtml = uncompressed == null
                ? null
                : CompresssionUtils.Compress(uncompressed);
        }

        public void SetPlainText(string uncompressed)
        {
            CompressedPlainText = uncompressed == null
                ? null
                : CompresssionUtils.Compress(uncompressed);
        }

        public void SetRtf(string uncompressed)
        {
            CompressedRtf = uncompressed == null
                ? null
                : CompresssionUtils.Compress(uncompressed);
        }
    }
}
