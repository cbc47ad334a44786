/*
 * Holds clipboard text, RTF and HTML, each as a gzip-compressed Base64 string, compressing on set
 * and decompressing on get through CompresssionUtils. A null property means the format is absent,
 * and null or empty input is stored as null, so an empty string comes back as null.
 */
using System.IO.Compression;
using System.Security.Cryptography.X509Certificates;

namespace ApplicationInterfaceLib.Core
{
    public class CompressedClipboardData
    {
        public string CompressedPlainText { get; set; }
        public string CompressedRtf { get; set; }
        public string CompressedHtml { get; set; }

        public CompressedClipboardData()
        {
            
        }

        public CompressedClipboardData(string uncompressedText, string uncompressedRtf, string uncompressedHtml)
        {
            SetPlainText(uncompressedText);
            SetRtf(uncompressedRtf);
            SetHtml(uncompressedHtml);
        }

        /// <summary>
        /// Reads only the formats the clipboard reports as present; the others stay null.
        /// </summary>
        public CompressedClipboardData(IClipboardData clipboard) {
            if (clipboard.IsDataPresent(ClipboardDataFormat.Text)) {
                SetPlainText(clipboard.GetData(ClipboardDataFormat.Text));
            }
            if (clipboard.IsDataPresent(ClipboardDataFormat.Rtf)) {
                SetRtf(clipboard.GetData(ClipboardDataFormat.Rtf));
            }
            if (clipboard.IsDataPresent(ClipboardDataFormat.Html)) {
                SetHtml(clipboard.GetData(ClipboardDataFormat.Html));
            }
        }

        /// <summary>
        /// True when no format holds data, which includes the case where every input was null or
        /// empty.
        /// </summary>
        public bool IsEmpty()
        {
            return CompressedRtf == null && CompressedHtml == null && CompressedPlainText == null;
        }

        public string GetPlainText()
        {
            // Absent text yields null instead of reaching DeCompress, which needs a Base64 string.
            if (CompressedPlainText == null) return null;
            return CompresssionUtils.DeCompress(CompressedPlainText);
        }

        public string GetRtf()
        {
            if (CompressedRtf == null) return null;
            return CompresssionUtils.DeCompress(CompressedRtf);
        }

        public string GetHtml()
        {
            if (CompressedHtml == null) return null;
            return CompresssionUtils.DeCompress(CompressedHtml);
        }

        public void SetPlainText(string uncompressed) {
            CompressedPlainText = Compress(uncompressed);
        }

        public void SetRtf(string uncompressed) {
            CompressedRtf = Compress(uncompressed);
        }

        public void SetHtml(string uncompressed) {
            CompressedHtml = Compress(uncompressed);
        }

        /// <summary>
        /// Shared by all three setters; null and "" both map to null, so IsEmpty and the getters
        /// treat them as absent.
        /// </summary>
        private string Compress(string uncompressed) {
            if (!string.IsNullOrEmpty(uncompressed)) {
                return CompresssionUtils.Compress(uncompressed);
            }
            return null;
        }
    }
}
