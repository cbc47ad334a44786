/*
 * Renders an entry on macOS as a text field that shows its text with styling. On attach it turns
 * on attributed-text editing. When the text, renderer or Bold/Italic/Underline flags change, it
 * rebuilds the field's attributed string from the entry's font, applying each enabled style across
 * the whole text.
 */
using AppKit;
using Foundation;
using SelsaLia.Core.UI.Element;
using SelsaLia.macOS.Lib;
using ObjCRuntime;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;

namespace SelsaLia.macOS.UI.Renderers
{
    public class FormattedEntryRenderer : EntryRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            // Control is created by the base call above, so it can be configured only after it;
            // the styled value later set on it is shown only because attribute editing is allowed.
            if (e.NewElement != null)
            {
                Control.AllowsEditingTextAttributes = true;
                Control.Selectable = true;
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Entries that are not a FormattedEntry, or a renderer without a native control, get
            // only the base handling.
            var element = Element as FormattedEntry;
            if (element == null || Control == null)
                return;
            // The styled value is rebuilt only for these property names, and not for text typed
            // while editing; other changes leave it as it is.
            if ((e.PropertyName == "Text" && Control.CurrentEditor == null) ||
                e.PropertyName == "Renderer" ||
                e.PropertyName == "Bold" ||
                e.PropertyName == "Italic" ||
                e.PropertyName == "Underline")
            {
                // Null text becomes an empty string, so every range built below has length 0
                // instead of failing.
                Control.AttributedStringValue = GetAttrString(Element.Text ?? string.Empty,
                    element.Bold, element.Italic, element.Underline);
            }
        }

        NSAttributedString GetAttrString(string value, bool bold, bool italic, bool underline)
        {
            // The plain string starts with the entry's own font, and each trait is then applied
            // over 0..value.Length; C# Length counts UTF-16 units, as NSString ranges do.
            var attrString = new NSMutableAttributedString(
                new NSAttributedString(value, ToNSFont(Element)));

            if (bold)
            {
                attrString.ApplyFontTraits(NSFontTraitMask.Bold,
                          new NSRange(0, value.Length));
            }
            if (italic)
            {
                attrString.ApplyFontTraits(NSFontTraitMask.Italic,
                          new NSRange(0, value.Length));
            }
            if (underline)
            {
                // Underline style 1 is the single-line underline.
                attrString.AddAttribute(NSStringAttributeKey.UnderlineStyle,
                    new NSNumber(1), new NSRange(0, value.Length));
            }

            return attrString;
        }

        NSFont ToNSFont(Entry label)
        {
            // Reads the raw bindable values; the font size, stored as a double, is narrowed to
            // float for the native font.
            return SelsaLia.macOS.Lib.MacFont.ToNSFont((string)label.GetValue(Entry.FontFamilyProperty),
                (float)(Double)label.GetValue(Entry.FontSizeProperty),
                (FontAttributes)label.GetValue(Entry.FontAttributesProperty));
        }
    }
}
