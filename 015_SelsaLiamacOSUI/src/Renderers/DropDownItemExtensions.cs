/*
 * Turns a DropDown item into an AppKit menu item whose visible text is one attributed string. The
 * string holds the title, then an optional subtitle after a newline or a space, each run in its
 * own font and colour, and the item can also carry an image. When the item's ParseTag is set,
 * ParseString cuts the text at angle-bracket tags. GetFont then gives the bold form of the font to
 * runs between a bold open and close tag, and the plain font to everything else.
 */
using System;
using System.Text.RegularExpressions;
using AppKit;
using Foundation;
using SelsaLia.Core.UI.Element;
using SelsaLia.macOS.Lib;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;
using static SelsaLia.Core.UI.Element.DropDown;

namespace SelsaLia.macOS.UI.Renderers
{
    public static class DropDownItemExtensions
    {
        /// <summary>
        /// Formatting state carried from token to token while ParseString walks the text: None
        /// keeps the base font and Bold uses its bold conversion.
        /// </summary>
        public enum MarkupNodeToken
        {
            None,
            Bold
        }

        /// <summary>
        /// Tokens are lowercased before they are compared, so "&lt;BOLD&gt;" matches too; these
        /// constants must stay lowercase.
        /// </summary>
        private const string BOLD_OPEN_TAG = "<bold>";
        private const string BOLD_CLOSE_TAG = "</bold>";
        public static NSMenuItem ToNSMenuItem(this DropDownItem dropDownItem)
        {

            // The plain Title stays empty because the shown text comes from AttributedTitle, set
            // further down.
            var item = new NSMenuItem
            {
                Title = ""
            };

            var newFontAttributedString = new NSMutableAttributedString();

            if (!string.IsNullOrEmpty(dropDownItem.Title))
            {
                string titleText = dropDownItem.Title;
                // The title falls back to an 11.5-point system font when TitleFont has no value.
                newFontAttributedString.Append(ParseString(titleText,
                     dropDownItem.TitleFont.HasValue ? dropDownItem.TitleFont.Value.ToNSFont() : NSFont.SystemFontOfSize(11.5f),
                    dropDownItem.TitleFontColor,
                    dropDownItem.ParseTag));
            }

            if (!string.IsNullOrEmpty(dropDownItem.SubTitle))
            {
                // The separator is only added when there is a subtitle, but it is added even when
                // the title is empty, so the subtitle then starts with a space or newline.
                newFontAttributedString.Append(new NSAttributedString(dropDownItem.MultiLine ? Environment.NewLine : " "));
                // The subtitle also takes TitleFont when it has a value; otherwise it falls back
                // to an 11-point system font, half a point smaller than the title.
                newFontAttributedString.Append(ParseString(dropDownItem.SubTitle,
                    dropDownItem.TitleFont.HasValue ? dropDownItem.TitleFont.Value.ToNSFont() : NSFont.SystemFontOfSize(11),
                    dropDownItem.SubTitleFontColor,
                   dropDownItem.ParseTag));
            }

           
            // With an empty title and subtitle this sets an empty attributed title.
            item.AttributedTitle = (NSAttributedString)newFontAttributedString;

            if (dropDownItem.Image != null)
                item.Image = new NSImage(dropDownItem.Image);

            return item;
        }

        /// <summary>
        /// With parseTag false the whole text becomes one run, and any tags stay literal.
        /// </summary>
        private static NSAttributedString ParseString(string text, NSFont font, Color color, bool parseTag)
        {
            if (!parseTag)
                return new NSAttributedString(text, font, color.ToNSColor());

            var mutableString = new NSMutableAttributedString();
            // Split on the "<" or ">" characters. So the input "Test  <bold>Bold</bold>" would be broken into
            // "Test  " + "<bold>" + "Bold" + "</bold>"
            var tokens = Regex.Split(text, @"(?=<)|(?<=>)");
            // The state lasts across tokens, so an unclosed "<bold>" bolds to the end and a lone
            // "</bold>" changes nothing; other tags such as "<i>" go to the default branch and
            // appear as text.
            var tokenType = MarkupNodeToken.None;
            foreach (var token in tokens)
            {
                switch (token.ToLower())
                {
                    case BOLD_OPEN_TAG:
                        tokenType = MarkupNodeToken.Bold;
                        // continue skips appending, so the tag text itself never shows.
                        continue;
                    case BOLD_CLOSE_TAG:
                        tokenType = MarkupNodeToken.None;
                        continue;
                    default:
                        // Empty tokens from the zero-width split, such as the one before a leading
                        // "<", append nothing.
                        mutableString.Append(new NSAttributedString(token, GetFont(tokenType, font), color.ToNSColor()));
                        break;
                }
            }
            return mutableString;
        }

        private static NSFont GetFont(MarkupNodeToken tokenType, NSFont font)
        {
            return tokenType == MarkupNodeToken.Bold ?
            // Convert to bold. If font is already bold, it will remain bold
            NSFontManager.SharedFontManager.ConvertFont(font, NSFontTraitMask.Bold)
                : font;
        }
    }
}
