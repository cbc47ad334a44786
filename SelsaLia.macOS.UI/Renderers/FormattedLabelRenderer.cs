/*
 * Renders a FormattedLabel on macOS as a non-editable NSTextField whose attributed text marks link
 * runs with a "Command" attribute. Hovering and clicking those runs changes the cursor, applies
 * hover styling and executes the command. OnElementChanged sets up the control, a tracking-area
 * owner and a click recognizer, and each size change replaces the tracking area so mouse events
 * cover the current bounds. Mouse moves and clicks both map the pointer to a character index
 * through a temporary text layout and read that character's attributes. Every redraw rebuilds the
 * whole string through GetNSAttributedString, passing the hovered command so matching links are
 * highlighted.
 */
using AppKit;
using CoreGraphics;
using SelsaLia.Core.UI;
using SelsaLia.Core.UI.Element;
using SelsaLia.macOS.UI.Effects;
using Foundation;
using WelreVan.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;

[assembly: Xamarin.Forms.ExportRenderer(typeof(SelsaLia.Core.UI.Element.FormattedLabel), typeof(SelsaLia.macOS.UI.Renderers.FormattedLabelRenderer))]
namespace SelsaLia.macOS.UI.Renderers
{
    public class FormattedLabelRenderer : LabelRenderer
    {
        /// <summary>
        /// Recognizer for clicks on links; it is replaced whenever the attributed text is rebuilt
        /// from RawText.
        /// </summary>
        NSClickGestureRecognizer clickGestureRecognizer;
        /// <summary>
        /// Receives the tracking area's mouse events and forwards them to the handlers below; it is
        /// created once per new element.
        /// </summary>
        NSTrackingAreaOwner _nsTrackingAreaOwner;
        /// <summary>
        /// Current tracking area, kept so the previous one can be removed before a resized one is
        /// added.
        /// </summary>
        NSTrackingArea _nsTrackingArea;
        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                _nsTrackingAreaOwner = new NSTrackingAreaOwner();
                _nsTrackingAreaOwner.RaiseMouseEntered += _nsTrackingAreaOwner_RaiseMouseEntered;
                _nsTrackingAreaOwner.RaiseMouseExited += _nsTrackingAreaOwner_RaiseMouseExited;
                _nsTrackingAreaOwner.RaiseMouseMoved += _nsTrackingAreaOwner_RaiseMouseMoved;
                // The tracking area needs the element's size, so it is created on size changes
                // rather than here.
                Element.SizeChanged += NewElement_SizeChanged;

                Control.Editable = false;
                Control.Bezeled = false;
                Control.BackgroundColor = NSColor.Clear;
                Control.Selectable = false;
                Control.DrawsBackground = false;
                Control.SetNeedsDisplay();

                // GetNSAttributedString returns null when the element has no text, so an empty
                // string is used instead.
                Control.AttributedStringValue = GetNSAttributedString(AElement.RawText) ?? new NSAttributedString();

                clickGestureRecognizer = CreateClickGestureRecognizer();
                Control.AddGestureRecognizer(clickGestureRecognizer);
            }
        }

        void NewElement_SizeChanged(object sender, EventArgs e)
        {
            // Zero sizes, as before the first layout, add no tracking area.
            if (Element.Width > 0 && Element.Height > 0)
            {
                if(_nsTrackingArea != null)
                {
                    // If the old area were not removed, each resize would add another one over the
                    // same control.
                    Control.RemoveTrackingArea(_nsTrackingArea);
                }

                // ActiveAlways delivers enter, exit and move events even when the window is not
                // key. The rect spans the element's full width and height from the control's
                // origin.
                _nsTrackingArea = new NSTrackingArea(new CGRect(0, 0, Element.Width, Element.Height), NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.ActiveAlways,
                                                    _nsTrackingAreaOwner, null);
                Control.AddTrackingArea(_nsTrackingArea);
            }
        }

        public FormattedLabel AElement => Element as FormattedLabel;

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == FormattedLabel.RawTextProperty.PropertyName)
            {
                // The recognizer is removed and recreated around the text update, so only one is
                // attached at a time.
                Control.RemoveGestureRecognizer(clickGestureRecognizer);
                Control.AttributedStringValue = GetNSAttributedString(AElement.RawText) ?? new NSAttributedString();
                clickGestureRecognizer = CreateClickGestureRecognizer();
                Control.AddGestureRecognizer(clickGestureRecognizer);
            }
        }

        void _nsTrackingAreaOwner_RaiseMouseExited(object sender, EventArgs e)
        {
            NSCursor.ArrowCursor.Set();
            // Rebuilding without hover data drops any link highlight left from the last move.
            Control.AttributedStringValue = GetNSAttributedString(AElement.RawText) ?? new NSAttributedString();
        }

        void _nsTrackingAreaOwner_RaiseMouseMoved(object sender, EventArgs<NSEvent> e)
        {
            var point = e.Value.LocationInWindow;
            // LocationInWindow is in window coordinates, and converting from a null view maps it
            // into the control's own coordinates before hit testing.
            point = Control.ConvertPointFromView(point, null);
            Point cg = new Point(point.X,point.Y);
            var textField = Control;

            var containerSize = textField.Bounds.Size;
            // A throwaway text stack sized to the control's bounds lays out the current string so
            // the point can be mapped to a character.
            var textStorage = new NSTextStorage(textField.AttributedStringValue);
            var textContainer = new NSTextContainer(containerSize);
            textContainer.LineFragmentPadding = 2;
            var layoutManager = new NSLayoutManager();
            layoutManager.AddTextContainer(textContainer);
            textStorage.AddLayoutManager(layoutManager);

            nfloat fraction = 0;
            // CharacterIndexForPoint returns the character nearest the point, and fraction
            // receives how far across that glyph the point falls.
            nint characterIndex = (nint)layoutManager.CharacterIndexForPoint(cg.ToPointF(), textContainer, ref fraction);

            // An empty string has no attributes to read, so the cursor resets and nothing is
            // restyled.
            if (textField.AttributedStringValue.Length == 0)
            {
                NSCursor.ArrowCursor.Set();
                return;
            }

            NSRange range;
            NSDictionary dict = textField.AttributedStringValue.GetAttributes(characterIndex, out range);
            string command = String.Empty;
            // Only link runs carry a Command attribute. Over one, its command is passed on so that
            // every link with the same command, compared ignoring case, is highlighted.
            if(dict["Command"] != null)
            {
                command = dict["Command"].ToString();
                NSCursor.PointingHandCursor.Set();
            }
            else
            {
                NSCursor.ArrowCursor.Set();
            }

            // The string is rebuilt on every move, even when the hovered command has not changed.
            Control.AttributedStringValue = GetNSAttributedString(AElement.RawText, true, command) ?? new NSAttributedString();
        }

        void _nsTrackingAreaOwner_RaiseMouseEntered(object sender, EventArgs<NSEvent> e)
        {
            // Entering is treated like a move, so a pointer that enters directly over a link gets
            // the hand cursor and highlight at once.
            _nsTrackingAreaOwner_RaiseMouseMoved(sender, e);
        }

        NSClickGestureRecognizer CreateClickGestureRecognizer()
        {
            return new NSClickGestureRecognizer((recognizer) => {

                var textField = Control;
                // Unlike the move handler, this location comes from the recognizer already in the
                // text field's coordinates.
                var location = recognizer.LocationInView(textField);
                Point cg = new Point(location.X, location.Y);
                var containerSize = textField.Bounds.Size;
                var textStorage = new NSTextStorage(textField.AttributedStringValue);
                var textContainer = new NSTextContainer(containerSize);
                textContainer.LineFragmentPadding = 2;
                var layoutManager = new NSLayoutManager();
                layoutManager.AddTextContainer(textContainer);
                textStorage.AddLayoutManager(layoutManager);

                nfloat fraction = 0;
                nint characterIndex = (nint)layoutManager.CharacterIndexForPoint(cg.ToPointF(), textContainer, ref fraction);

                NSRange range;
                if (textField.AttributedStringValue.Length == 0)
                {
                    return;
                }
                // Reads the attributes at the clicked character; clicks on non-link text do
                // nothing.
                NSDictionary dict = textField.AttributedStringValue.GetAttributes(characterIndex, out range);
                if (dict["Command"] != null)
                {
                    // The command string stored in the run is handed back to the element to run.
                    AElement.ExecuteCommandInLink(dict["Command"].ToString());
                }
            });
        }

        NSAttributedString GetNSAttributedString(string rawText, bool isMouseover = false, string command = "")
        {
            List<FormattedLabel.FormattedLabelText> formatList;
            // GetText returns the displayed text and, through formatList, the runs to style, each
            // with a start index, text and format flags.
            string text = AElement.GetText(out formatList);
            
            if (text != null)
            {
                // The base string carries the label's font, text color and background color over
                // its whole length; the runs below only add or override attributes.
                NSMutableAttributedString nsMutAttribString = new NSMutableAttributedString(new NSAttributedString(text, ToNSFont(Element), Element.TextColor.ToNSColor(), Element.BackgroundColor.ToNSColor()));

                if (Element.FontAttributes.HasFlag(FontAttributes.Italic))
                {
                    // Italic is applied across the whole text as a trait on top of the base font.
                    nsMutAttribString.ApplyFontTraits(NSFontTraitMask.Italic, new NSRange(0, text.Length));
                }

                foreach (FormattedLabel.FormattedLabelText formatText in formatList)
                {
                    if (formatText.Format.HasFlag(FormattedLabel.FormattedLabelText.FormatType.Link))
                    {
                        NSStringAttributes stringAttributes = new NSStringAttributes();
                        // Links use one fixed color when the label keeps the default text color
                        // and another when a custom color is set.
                        if ((Color)Label.TextColorProperty.DefaultValue == AElement.TextColor)
                        {
                            stringAttributes.ForegroundColor = Color.FromHex("#0962ac").ToNSColor();
                        }
                        else
                        {
                            stringAttributes.ForegroundColor = Color.FromHex("#3399ff").ToNSColor();
                        }

                        nsMutAttribString.AddAttributes(stringAttributes.Dictionary, new NSRange(formatText.Start, formatText.Text.Length));

                        // The Command and UUID attributes tag the run so the hover and click
                        // handlers can find the link under the pointer.
                        nsMutAttribString.AddAttribute(new NSString("Command"), new NSString(formatText.Command), new NSRange(formatText.Start, formatText.Text.Length));
                        nsMutAttribString.AddAttribute(new NSString("UUID"), new NSString(formatText.UUID.ToString()), new NSRange(formatText.Start, formatText.Text.Length));
                        // Hover styling is added after the link color, so it overrides that color
                        // on the hovered link's runs.
                        if (isMouseover && command.Equals(formatText.Command, StringComparison.CurrentCultureIgnoreCase))
                        {
                            nsMutAttribString.AddAttribute(NSStringAttributeKey.ForegroundColor, AElement.HoverColor.ToNSColor(), new NSRange(formatText.Start, formatText.Text.Length));
                            nsMutAttribString.AddAttribute(NSStringAttributeKey.UnderlineStyle, new NSNumber(1), new NSRange(formatText.Start, formatText.Text.Length));
                        }
                    }

                    if (formatText.Format.HasFlag(FormattedLabel.FormattedLabelText.FormatType.Italic))
                    {
                        nsMutAttribString.ApplyFontTraits(NSFontTraitMask.Italic, new NSRange(formatText.Start, formatText.Text.Length));
                    }

                    if (formatText.Format.HasFlag(FormattedLabel.FormattedLabelText.FormatType.Bold))
                    {
                        nsMutAttribString.ApplyFontTraits(NSFontTraitMask.Bold, new NSRange(formatText.Start, formatText.Text.Length));
                    }

                    if (formatText.Format.HasFlag(FormattedLabel.FormattedLabelText.FormatType.Underline))
                    {
                        nsMutAttribString.AddAttribute(NSStringAttributeKey.UnderlineStyle, new NSNumber(1), new NSRange(formatText.Start, formatText.Text.Length));
                    }
                }

                if(AElement.Underlined)
                {
                    // Underlined marks the entire string, on top of any per-run underline.
                    nsMutAttribString.AddAttribute(NSStringAttributeKey.UnderlineStyle, new NSNumber(1), new NSRange(0, nsMutAttribString.Length));
                }

                return nsMutAttribString;
            }

            // Null tells callers to fall back to an empty attributed string.
            return null;
        }

        private NSFont ToNSFont(Label label)
        {
            // Reads family, size and attributes in one call; the casts below expect a string, a
            // double and a FontAttributes in that order.
            object[] labelValues = label.GetValues(Label.FontFamilyProperty, Label.FontSizeProperty, Label.FontAttributesProperty);

            string fontFamily = (string)labelValues[0] ?? "";
            float fontSize = (float)((double)labelValues[1]);
            FontAttributes fontAttributes = (FontAttributes)labelValues[2];

            bool isBold = ((fontAttributes & FontAttributes.Bold) != 0);
            bool isItalic = ((fontAttributes & FontAttributes.Italic) != 0);

            var fontDescriptor = new NSFontDescriptor().FontDescriptorWithFamily(fontFamily);
            // Without bold or italic, the system font of the requested size is used and the family
            // is not applied.
            var fontToReturn = NSFont.SystemFontOfSize(fontSize);

            if (isBold || isItalic)
            {
                NSFontSymbolicTraits symbolicTraits = 0;
                if (isBold)
                {
                    symbolicTraits |= NSFontSymbolicTraits.BoldTrait;
                }

                if (isItalic)
                {
                    symbolicTraits |= NSFontSymbolicTraits.ItalicTrait;
                }

                // If no descriptor exists with those traits, the untraited family descriptor is
                // kept. For example, size 14 with Bold asks for a bold face of the family at 14
                // points.
                fontDescriptor = fontDescriptor.FontDescriptorWithSymbolicTraits(symbolicTraits) ?? fontDescriptor;

                fontToReturn = NSFont.FromDescription(fontDescriptor, fontSize);
            }

            // If FromDescription returns null, the system font at the default system size is used.
            return fontToReturn ?? NSFont.SystemFontOfSize(NSFont.SystemFontSize);
        }
    }
}
