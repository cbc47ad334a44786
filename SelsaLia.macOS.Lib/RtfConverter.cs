using Foundation;
using AppKit;
using CoreText;
using SelsaLia.Core.UI;
using System;

namespace SelsaLia.macOS.Lib
{
	public class RtfConverter : IRtfConverter
	{
		/// <summary>
		/// Input that does not start with the RTF header is returned unchanged, so plain text
		/// passes through; a null input throws on StartsWith.
		/// </summary>
		public string ToPlainText(string rtfString)
		{
			// We don't want to try to convert rtf that's not rtf.
			if (rtfString.StartsWith(@"{\rtf", StringComparison.Ordinal))
			{
				NSMutableAttributedString attributedText = new NSMutableAttributedString(
					NSAttributedString.CreateWithRTF(NSData.FromString(rtfString), out var doc));
				// Replacing all attributes over the full range, 0 to Length, leaves only the
				// characters, so Value yields plain text.
				attributedText.SetAttributes(new CTStringAttributes(), new NSRange(0, attributedText.Length));
				return attributedText.Value;
			}

			return rtfString;
		}
	}
}
