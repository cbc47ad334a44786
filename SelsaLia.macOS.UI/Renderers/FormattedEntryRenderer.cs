/*
 * Shows a FormattedEntry on macOS as a text field whose whole text is one attributed string. When
 * an element is attached, the field is set to accept text attributes. Later changes to text, bold,
 * italic or underline rebuild the string. Its base font comes from the entry's family, size and
 * font attributes, and the element's own bold, italic and underline flags are then applied over
 * the full text.
 */
using SelsaLia.Core.UI;
using System;
using System.ComponentModel;
using System.Linq;
using AppKit;
using Foundation;
using SelsaLia.Core.UI.Element;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;

[assembly: Xamarin.Forms.ExportRenderer(typeof(SelsaLia.Core.UI.Element.FormattedEntry), typeof(SelsaLia.macOS.UI.Renderers.FormattedEntryRenderer))]
namespace SelsaLia.macOS.UI.Renderers
{
    public class FormattedEntryRenderer : EntryRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<global::Xamarin.Forms.Entry> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                // Attribute editing must be allowed, or the field would not show the bold, italic
                // and underline attributes set through AttributedStringValue.
                this.Control.AllowsEditingTextAttributes = true;
                this.Control.Selectable = true;
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Changes from an element that is not a FormattedEntry still get the base handling but
            // never an attributed string.
            var element = this.Element as FormattedEntry;

            if (element == null)
            {
                return;
            }

            // The attributed string is rebuilt only for these property names; text the user types
            // keeps its attributes in the field editor, so it is not rebuilt while editing.
            if (e.PropertyName == "PropertyName" ||
                (e.PropertyName == global::Xamarin.Forms.Entry.TextProperty.PropertyName && this.Control.CurrentEditor == null) ||
                e.PropertyName == "Renderer" ||
                e.PropertyName == "Bold" ||
                e.PropertyName == "Italic" ||
                e.PropertyName == "Underline")
            {
                // A null Text becomes an empty string, so the ranges built below have length zero
                // and nothing is styled.
                this.Control.AttributedStringValue = this.GetAttrString(
                    this.Element.Text ?? string.Empty,
                    element.Bold,
                    element.Italic,
                    element.Underline);
            }
        }

        private NSAttributedString GetAttrString(string value, bool bold, bool italic, bool underline)
        {
            // The base font already carries the entry's own FontAttributes; the flags below add
            // traits over the whole range, so bold set in both places is simply bold.
            var result =
                new NSMutableAttributedString(
                    new NSAttributedString(value, this.ToNSFont(this.Element)));

            if (bold)
            {
                result.ApplyFontTraits(NSFontTraitMask.Bold, new NSRange(0, value.Length));
            }

            if (italic)
            {
                result.ApplyFontTraits(NSFontTraitMask.Italic, new NSRange(0, value.Length));
            }

            if (underline)
            {
                result.AddAttribute(NSAttributedString.UnderlineStyleAttributeName, new NSNumber(((long)NSUnderlineStyle.Single)), new NSRange(0, value.Length));
            }

            return result;
        }

        private NSFont ToNSFont(global::Xamarin.Forms.Entry entry)
        {
            // GetValues returns family, size and attributes in this order, matching the indexes
            // read below.
            var values = entry.GetValues(global::Xamarin.Forms.Entry.FontFamilyProperty, global::Xamarin.Forms.Entry.FontSizeProperty, global::Xamarin.Forms.Entry.FontAttributesProperty);

            var familyName = (string)values[0] ?? "";
            var fontSize = (float)(double)values[1];
            var fontAttributes = (FontAttributes)values[2];
            var isBold = (fontAttributes & FontAttributes.Bold) != 0;
            var isItalic = (fontAttributes & FontAttributes.Italic) != 0;

            var nsFontDescriptor = new NSFontDescriptor().FontDescriptorWithFamily(familyName);
            // Without bold or italic, the system font at the requested size is returned and the
            // family name is not applied.
            var nsFont = NSFont.SystemFontOfSize(fontSize);

            if (isBold || isItalic)
            {
                // Example: FontAttributes Bold|Italic yields a descriptor with both symbolic
                // traits, and the font is built from it at fontSize.
                var descriptorTraits = (NSFontSymbolicTraits)0;

                if (isBold)
                {
                    descriptorTraits = descriptorTraits | NSFontSymbolicTraits.Bold;
                }
                if (isItalic)
                {
                    descriptorTraits = descriptorTraits | NSFontSymbolicTraits.Italic;
                }

                nsFontDescriptor = nsFontDescriptor.FontDescriptorWithSymbolicTraits(descriptorTraits);

                nsFont = NSFont.FromDescription(nsFontDescriptor, fontSize);
            }

            // If no font could be made from the descriptor, the system font at the default system
            // size is used.
            return nsFont ?? NSFont.SystemFontOfSize(NSFont.SystemFontSize);
        }
    }
}
