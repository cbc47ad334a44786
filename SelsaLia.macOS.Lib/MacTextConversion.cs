/*
 * Converts between HTML, plain text and RTF. HTML and RTF input are parsed by NSAttributedString
 * from UTF-8 data, while plain text is escaped by hand and placed into a fixed RTF template.
 */
using System.Text;
using ApplicationInterfaceLib.Core;
using Foundation;

namespace SelsaLia.macOS.Lib
{
	public class MacTextConversion : ITextConversion
	{
		public string ConvertHtmlToRtf(string html)
		{
			NSAttributedString attributedString = new NSAttributedString(NSData.FromString(html), (NSAttributedStringDocumentAttributes)null, out _);
			var rtfData = attributedString.GetRtf(new NSRange(0, attributedString.Length), (NSAttributedStringDocumentAttributes)null);

			return ((string)new NSString(rtfData, NSStringEncoding.UTF8));
		}

		public string ConvertPlainTextToRtf(string plainText)
		{
			// Backslashes are doubled first, so the backslashes added for braces and \par are not
			// doubled again. Only "\r\n" becomes a paragraph break, and a lone "\n" stays. A null
			// input leaves escape null, so Replace removes HERE and the body comes out empty.
			var escape = plainText?
				.Replace("\\", "\\\\")
				.Replace("{", "\\{")
				.Replace("}", "\\}")
				.Replace("\r\n", "\\par\r\n");
			escape = EscapeNonAscii(escape);

			// We will be putting our text within the HERE marks.
			return ("{\\"
			    + "rtf1\\ansi\\ansicpg1252\\uc1\\htmautsp\\deff2{\\fonttbl{\\f0\\fcharset0 Times New Roman;}{\\f2\\fcharset0 Segoe UI;}}{\\colortbl\\red0\\green0\\blue0;\\red255\\green255\\blue255;}\\loch\\hich\\dbch\\pard\\plain\\ltrpar\\itap0{\\lang1033\\fs18\\f2\\cf0 \\cf0\\ql{\\f2 {\\ltrch "
			    + "HERE"
			    + "}\\li0\\ri0\\sa0\\sb0\\fi0\\ql\\par}}}")
			    .Replace("HERE", escape);
		}

		private static string EscapeNonAscii(string text)
		{
			if (text == null)
				return null;
			var builder = new StringBuilder(text.Length);
			foreach (char c in text)
			{
				if (c > 127)
					builder.Append("\\u").Append((int)(short)c).Append('?');
				else
					builder.Append(c);
			}
			return builder.ToString();
		}

		public string ConvertRtfToPlainText(string rtf)
		{
			NSAttributedString attributedString = new NSAttributedString(NSData.FromString(rtf), (NSAttributedStringDocumentAttributes)null, out _);
			return attributedString.Value;
		}
	}
}
