/*
 * Shows an RtfLabel through the editor renderer as a read-only, borderless, transparent text
 * field. UpdateText parses RawRtf as RTF when it contains "\rtf" and sets one font size on the
 * whole result; otherwise the raw string is shown as plain text in a fixed font and paragraph
 * style. Ranges added to the element's Highlights collection are painted as background color onto
 * the current attributed string, and a text rebuild drops them.
 */
using SelsaLia.Core.UI.Element;
using SelsaLia.macOS.Lib;
using WelreVan.Common;
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using AppKit;
using CoreGraphics;
using Foundation;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;
using MacFont = SelsaLia.macOS.Lib.MacFont;
using ObjectModel = System.Collections.ObjectModel;

namespace SelsaLia.macOS.UI.Renderers
{
    public class RtfLabelRenderer : MacEditorRenderer
    {
        private RtfLabel AElement => Element as RtfLabel;

        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                Control.Editable = false;
                Control.Bezeled = false;
                Control.BackgroundColor = NSColor.Clear;
                Control.Selectable = false;
                Control.DrawsBackground = false;
                Control.SetNeedsDisplay();
                UpdateText();
            }

            // Unsubscribing before subscribing keeps a repeated element change from attaching the
            // handler twice; the cast expects Highlights to be an ObservableCollection of Range.
            if (AElement != null)
            {
                (AElement.Highlights as ObjectModel.ObservableCollection<RtfLabel.Range>).CollectionChanged -= UpdateHighlights;
                (AElement.Highlights as ObjectModel.ObservableCollection<RtfLabel.Range>).CollectionChanged += UpdateHighlights;
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Only a change of the text or its font rebuilds the text, which drops any highlights
            // painted earlier; layout changes keep them.
            if (e.PropertyName == RtfLabel.RawRtfProperty.PropertyName || e.PropertyName == Editor.FontSizeProperty.PropertyName ||
                e.PropertyName == Editor.FontFamilyProperty.PropertyName || e.PropertyName == Editor.FontAttributesProperty.PropertyName)
                UpdateText();
        }

        /// <summary>
        /// Only added ranges are painted, and when NewItems is null the text is reassigned
        /// unchanged.
        /// </summary>
        private void UpdateHighlights(object sender, NotifyCollectionChangedEventArgs e)
        {
            var text2 = new NSMutableAttributedString(Control.AttributedStringValue);
            foreach (RtfLabel.Range range in e.NewItems ?? Array.Empty<object>())
            {
                // Each range is in character indices, so StartIndex 4 and Length 3 color
                // characters 4 to 6.
                text2.AddAttribute(NSStringAttributeKey.BackgroundColor, NSColor.FromRgb(170, 216, 255), new NSRange(range.StartIndex, range.Length));
            }

            Control.AttributedStringValue = text2;
        }

        private void UpdateText()
        {
            // it has rich text
            if (AElement.RawRtf?.Contains(@"\rtf") ?? false)
            {
                Control.Font = ToNSFont();

                var text = new NSMutableAttributedString(NSAttributedString.CreateWithRTF(NSData.FromString(AElement.RawRtf), out var _));
                text.BeginEditing();
                // The font found for the whole range keeps its name but takes the element's size
                // across all text. For example, RTF with 12pt and 18pt runs becomes a single face
                // at Element.FontSize.
                var font = (NSFont)text.GetFontAttributes(new NSRange(0, text.Length))[NSAttributedString.FontAttributeName];
                font = NSFont.FromFontName(font.FontName, (nfloat)Element.FontSize);
                text.AddAttribute(NSAttributedString.FontAttributeName, font, new NSRange(0, text.Length));
                text.EndEditing();

                Control.AttributedStringValue = text;

                return;
            }

            // A null RawRtf leaves whatever text is already shown.
            if (AElement.RawRtf is null)
            {
                return;
            }

            // The plain path ignores the element's font properties and uses a fixed 14pt font with
            // a matching maximum line height.
            var pStyle = new NSMutableParagraphStyle();
            pStyle.MaximumLineHeight = 14;
            pStyle.LineSpacing = 1;

            var properties = new NSMutableDictionary();
            properties.Add(NSStringAttributeKey.ParagraphStyle, pStyle);
            properties.Add(NSStringAttributeKey.Font, NSFont.FromFontName("OpenSans", 14));

            var text1 = new NSAttributedString(AElement.RawRtf, properties);
            Control.AttributedStringValue = text1;
        }

        private NSFont ToNSFont()
        {
            return MacFont.ToNSFont(Element.FontFamily, (float)Element.FontSize, Element.FontAttributes);
        }

        protected override void Dispose(bool disposing)
        {
            // Detaching the handler means the element's collection no longer calls into this
            // renderer after disposal.
            if (disposing && AElement != null)
            {
                (AElement.Highlights as ObjectModel.ObservableCollection<RtfLabel.Range>).CollectionChanged -= UpdateHighlights;
            }

            base.Dispose(disposing);
        }
    }
}
