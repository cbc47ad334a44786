/*
 * Converts a DropDownItem into an AppKit NSMenuItem whose attributed title joins the item's title
 * and optional subtitle, and each part can be scanned for <bold> markup. ToNSMenuItem builds the
 * text. ParseString splits it into tag and text pieces while tracking whether bold is open, and
 * GetFont turns that state into a bold or plain font.
 */
using static SelsaLia.Core.UI.Element.DropDown;
using System;
using System.Text.RegularExpressions;
using AppKit;
using Foundation;
using Xamarin.Forms.Platform.MacOS;

namespace SelsaLia.macOS.UI.Renderers
{
    public static class DropDownItemExtensions
    {
        private const string BOLD_OPEN_TAG = "<bold>";
        private const string BOLD_CLOSE_TAG = "</bold>";

        public enum MarkupNodeToken
        {
            None,
            Bold
        }

        public static NSMenuItem ToNSMenuItem(this DropDownItem dropDownItem)
        {
            var nsMenuItem = new NSMenuItem();
            // The visible text is set through AttributedTitle below, and the plain Title stays
            // empty.
            nsMenuItem.Title = "";

            var stringBuilder = new NSMutableAttributedString();

            if (!string.IsNullOrEmpty(dropDownItem.Title))
            {
                stringBuilder.Append(ParseString(dropDownItem.Title, dropDownItem.TitleFont.HasValue ? dropDownItem.TitleFont.Value.ToNSFont() : NSFont.SystemFontOfSize(11.5f), dropDownItem.TitleFontColor, dropDownItem.ParseTag));
            }

            if (!string.IsNullOrEmpty(dropDownItem.SubTitle))
            {
                // Multi-line items put the subtitle on its own line; otherwise a single space
                // separates it from the title. When there is no title, this separator still comes
                // first.
                stringBuilder.Append(new NSAttributedString(dropDownItem.MultiLine ? Environment.NewLine : " "));
                stringBuilder.Append(ParseString(dropDownItem.SubTitle, dropDownItem.TitleFont.HasValue ? dropDownItem.TitleFont.Value.ToNSFont() : NSFont.SystemFontOfSize(11f), dropDownItem.SubTitleFontColor, dropDownItem.ParseTag));
            }

            nsMenuItem.AttributedTitle = stringBuilder;
            if (dropDownItem.Image != null)
            {
                nsMenuItem.Image = new NSImage(dropDownItem.Image);
            }

            return nsMenuItem;
        }

        private static NSAttributedString ParseString(string text, NSFont font, Xamarin.Forms.Color color, bool parseTag)
        {
            if (!parseTag)
            {
                return new NSAttributedString(text, font, color.ToNSColor());
            }

            var attributedString = new NSMutableAttributedString();

            // The lookaround split keeps the delimiters, so "a <bold>b</bold>" becomes "a ",
            // "<bold>", "b", "</bold>" and each tag is its own piece. Text that starts with "<"
            // yields an empty first piece, which adds nothing.
            string[] substrings = Regex.Split(text, "(?=<)|(?<=>)");

            MarkupNodeToken markupNodeToken = MarkupNodeToken.None;
            foreach (string substring in substrings)
            {
                // Tags match case-insensitively. Any other tag falls to default and is shown as
                // literal text, and an unclosed <bold> keeps bold to the end.
                switch (substring.ToLower())
                {
                    case BOLD_OPEN_TAG:
                        markupNodeToken = MarkupNodeToken.Bold;
                        continue;
                    case BOLD_CLOSE_TAG:
                        markupNodeToken = MarkupNodeToken.None;
                        continue;
                    default:
                        attributedString.Append(new NSAttributedString(substring, GetFont(markupNodeToken, font), color.ToNSColor()));
                        break;
                }
            }

            return attributedString;
        }

        private static NSFont GetFont(MarkupNodeToken tokenType, NSFont font)
        {
            switch (tokenType)
            {
                case MarkupNodeToken.Bold:
                    // Asks the shared font manager for the bold variant of the given font.
                    return NSFontManager.SharedFontManager.ConvertFont(font, NSFontTraitMask.Bold);
                default:
                    return font;
            }
        }
    }
}
