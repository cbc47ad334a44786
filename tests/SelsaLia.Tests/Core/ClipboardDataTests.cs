using System.Collections.Generic;
using ApplicationInterfaceLib.Core;
using Xunit;

namespace SelsaLia.Tests.Core
{
    public class ClipboardDataTests
    {
        /// <summary>
        /// Serves only the formats put into Data. GetData on an absent format throws, so the
        /// compressed copy has to ask IsDataPresent before reading Html.
        /// </summary>
        class Clipboard : IClipboardData
        {
            public readonly Dictionary<ClipboardDataFormat, string> Data = new Dictionary<ClipboardDataFormat, string>();
            public bool IsDataPresent(ClipboardDataFormat format) => Data.ContainsKey(format);
            public string GetData(ClipboardDataFormat format) => Data[format];
        }

        [Fact]
        public void PresentFormatsRoundTripThroughCompression()
        {
            var clipboard = new Clipboard();
            // Five hundred repeated letters make the text compressible, so its compressed form
            // differs from it. The accented letter checks that non-ASCII text survives the round
            // trip.
            string text = new string('a', 500) + " héllo";
            clipboard.Data[ClipboardDataFormat.Text] = text;
            clipboard.Data[ClipboardDataFormat.Rtf] = @"{\rtf1 hello}";

            var data = new CompressedClipboardData(clipboard);

            Assert.False(data.IsEmpty());
            Assert.NotEqual(text, data.CompressedPlainText);
            Assert.Equal(text, data.GetPlainText());
            Assert.Equal(@"{\rtf1 hello}", data.GetRtf());
            Assert.Null(data.GetHtml());
            // A copy built without a clipboard holds no format.
            Assert.True(new CompressedClipboardData().IsEmpty());
        }
    }
}
