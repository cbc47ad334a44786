/*
 * Renders a FormattedLabel as a read-only macOS text field whose attributed text styles link
 * ranges and tags them with a "Command" attribute. When an element is attached, the renderer
 * creates a tracking-area owner for mouse events and a click gesture recognizer. It rebuilds the
 * tracking area each time the element's size changes. For both mouse moves and clicks, the current
 * attributed string is laid out in a temporary text container to find the character under the
 * pointer and read its "Command" attribute. A move switches the cursor and redraws the hovered
 * link, and a click passes the command to the element.
 */
using SelsaLia.Core.UI.Element;
using SelsaLia.macOS.Lib;
using SelsaLia.macOS.UI.Effects;
using WelreVan.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using AppKit;
using CoreGraphics;
using Foundation;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;
using FormattedLabel = SelsaLia.Core.UI.Element.FormattedLabel;

namespace SelsaLia.macOS.UI.Renderers
{
    /// <summary>
    /// Hit testing depends on the "Command" attribute that GetNSAttributedString adds to link runs,
    /// so the two must agree on the key.
    /// </summary>
    public class FormattedLabelRenderer : MacLabelRenderer
    {
        /// <summary>
        /// This recognizer is swapped for a new one whenever RawText changes, and the old one is
        /// removed first so only one stays attached.
        /// </summary>
        private NSClickGestureRecognizer clickGestureRecognizer;
        /// <summary>
        /// Receives the tracking area's mouse events and re-raises them as the enter, exit and move
        /// events handled below; a new owner is made for each attached element.
        /// </summary>
        private NSTrackingAreaOwner _nsTrackingAreaOwner;
        /// <summary>
        /// Kept so the previous area can be removed before a new one sized to the element is added.
        /// </summary>
        private NSTrackingArea _nsTrackingArea;

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                _nsTrackingAreaOwner = new NSTrackingAreaOwner();
                _nsTrackingAreaOwner.RaiseMouseEntered += _nsTrackingAreaOwner_RaiseMouseEntered;
                _nsTrackingAreaOwner.RaiseMouseExited += _nsTrackingAreaOwner_RaiseMouseExited;
                _nsTrackingAreaOwner.RaiseMouseMoved += _nsTrackingAreaOwner_RaiseMouseMoved;

                // The tracking area needs the element's size, which is not known here, so it is
                // built in the SizeChanged handler instead.
                e.NewElement.SizeChanged += NewElement_SizeChanged;

                // These settings make the native text field act as a plain label, with no editing,
                // border, selection or painted background.
                Control.Editable = false;
                Control.Bezeled = false;
                Control.BackgroundColor = NSColor.Clear;
                Control.Selectable = false;
                Control.DrawsBackground = false;
                Control.SetNeedsDisplay();

                // The text starts with no hover highlight, and null text from the element falls
                // back to an empty string.
                Control.AttributedStringValue = GetNSAttributedString(AElement.RawText, false) ?? new NSAttributedString();

                this.clickGestureRecognizer = CreateClickGestureRecognizer();
                Control.AddGestureRecognizer(clickGestureRecognizer);
            }
        }

        private void NewElement_SizeChanged(object sender, EventArgs e)
        {
            // Sizes that are not positive, such as before the first layout pass, are skipped.
            if (Element.Width > 0 && Element.Height > 0)
            {
                // Removing the old area first keeps a single area on the control, so one mouse
                // move does not raise the handlers twice.
                if (_nsTrackingArea != null)
                {
                    Control.RemoveTrackingArea(_nsTrackingArea);
                }

                // The area covers the whole element in control coordinates, and ActiveAlways keeps
                // it reporting even when the window is not key.
                _nsTrackingArea = new NSTrackingArea(
                    new CGRect(0, 0, Element.Width, Element.Height),
                    NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveAlways,
                    _nsTrackingAreaOwner,
                    null);
                Control.AddTrackingArea(_nsTrackingArea);
            }
        }

        /// <summary>
        /// This is null when the attached element is not a FormattedLabel.
        /// </summary>
        public FormattedLabel AElement => Element as FormattedLabel;

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Only a RawText change rebuilds the text here, and the click recognizer is replaced
            // at the same time.
            if (e.PropertyName == FormattedLabel.RawTextProperty.PropertyName)
            {
                Control.RemoveGestureRecognizer(clickGestureRecognizer);
                Control.AttributedStringValue = GetNSAttributedString(AElement.RawText, false) ?? new NSAttributedString();
                this.clickGestureRecognizer = CreateClickGestureRecognizer();
                Control.AddGestureRecognizer(clickGestureRecognizer);
            }
        }

        private void _nsTrackingAreaOwner_RaiseMouseExited(object sender, EventArgs e)
        {
            // Leaving the label resets the cursor and redraws without hover styling, so no link
            // stays underlined.
            NSCursor.ArrowCursor.Set();

            Control.AttributedStringValue = GetNSAttributedString(AElement.RawText, false) ?? new NSAttributedString();
        }

        private void _nsTrackingAreaOwner_RaiseMouseMoved(object sender, EventArgs<NSEvent> e)
        {
            var locationInWindow = e.Value.LocationInWindow;
            // A null view converts from window coordinates into the control's own coordinates.
            locationInWindow = Control.ConvertPointFromView(locationInWindow, null);
            var point = new Point(locationInWindow.X, locationInWindow.Y);

            // A throwaway TextKit stack over the current string and bounds lets the layout manager
            // map a point to a character index; the click handler builds the same stack with the
            // same padding, so hover and click hit the same character.
            var textStorage = new NSTextStorage(Control.AttributedStringValue);

            var size = Control.Bounds.Size;

            var textContainer = new NSTextContainer(size);
            textContainer.LineFragmentPadding = 2;

            var layoutManager = new NSLayoutManager();
            layoutManager.AddTextContainer(textContainer);
            textStorage.AddLayoutManager(layoutManager);

            nfloat fraction = 0;
            var characterIndex = (nint)layoutManager.GetCharacterIndex(point.ToPointF(), textContainer, ref fraction);

            // Empty text has no character to read attributes from, so the arrow cursor is shown
            // and nothing is redrawn.
            if (Control.AttributedStringValue.Length == 0)
            {
                NSCursor.ArrowCursor.Set();
                return;
            }
            NSDictionary attribs = Control.AttributedStringValue.GetAttributes(characterIndex, out var r);


            // The command stays empty off a link, so the rebuild below marks no link as hovered.
            var command = string.Empty;
            if (attribs["Command"] is not null)
            {
                command = attribs["Command"].ToString();
                NSCursor.PointingHandCursor.Set();
            }
            else
            {
                NSCursor.ArrowCursor.Set();
            }

            // The string is rebuilt on every move, and the next hit test reads from this new
            // string.
            Control.AttributedStringValue = GetNSAttributedString(AElement.RawText, true, command) ?? new NSAttributedString();
        }

        private void _nsTrackingAreaOwner_RaiseMouseEntered(object sender, EventArgs<NSEvent> e)
        {
            // Entering is handled as a move so the cursor and highlight are correct before the
            // first MouseMoved event.
            _nsTrackingAreaOwner_RaiseMouseMoved(sender, e);
        }

        /// <summary>
        /// Each call returns a new recognizer whose handler hit-tests the same way as the
        /// mouse-move handler.
        /// </summary>
        private NSClickGestureRecognizer CreateClickGestureRecognizer()
        {
            return new NSClickGestureRecognizer((recognizer) =>
            {
                var tv = Control;
                //touch location in uiview
                var locationOfTouch = recognizer.LocationInView(tv);
                var point = new Point(locationOfTouch.X, locationOfTouch.Y);

                var textStorage = new NSTextStorage(Control.AttributedStringValue);

                var size = tv.Bounds.Size;

                var textContainer = new NSTextContainer(size)
                {
                    LineFragmentPadding = 2
                };

                var layoutManager = new NSLayoutManager();
                layoutManager.AddTextContainer(textContainer);
                textStorage.AddLayoutManager(layoutManager);

                nfloat fraction = 0;
                var characterIndex = (nint)layoutManager.GetCharacterIndex(point.ToPointF(), textContainer, ref fraction);

                // A click on empty text does nothing.
                if (tv.AttributedStringValue.Length == 0)
                {
                    return;
                }
                NSDictionary attribs = tv.AttributedStringValue.GetAttributes(characterIndex, out var r);

                if (attribs["Command"] is not null)
                {
                    // The link's command string goes to the element, which decides what to run.
                    AElement.ExecuteCommandInLink(attribs["Command"].ToString());
                }
            });
        }

        /// <summary>
        /// The text and its format runs come from AElement.GetText. This returns null when that
        /// text is null, and every caller substitutes an empty string.
        /// </summary>
        private NSAttributedString GetNSAttributedString(string rawText, bool isMouseover, string command = "")
        {
            var text = AElement.GetText(out var formats);

            if (!(text is null))
            {
                // The base attributes of font, text color and background color cover the whole
                // string before the runs are layered on.
                var attributedText = new NSMutableAttributedString(new NSAttributedString(text, ToNSFont(Element), Element.TextColor.ToNSColor(), Element.BackgroundColor.ToNSColor()));

                if (Element.FontAttributes.HasFlag(FontAttributes.Italic))
                {
                    attributedText.ApplyFontTraits(NSFontTraitMask.Italic, new NSRange(0, text.Length));
                }
                foreach (var f in formats)
                {
                    // Link runs get a color plus "Command" and "UUID" attributes, which the hit
                    // tests read back.
                    if (f.Format.HasFlag(FormattedLabel.FormattedLabelText.FormatType.Link))
                    {
                        // One of two fixed link colors is chosen, depending on whether the label
                        // still has Label's default text color.
                        var value = new NSStringAttributes()
                        {
                            ForegroundColor = (Color)Label.TextColorProperty.DefaultValue == AElement.TextColor ? Color.FromHex("#0962ac").ToNSColor() : Color.FromHex("#3399ff").ToNSColor(),
                        };
                        attributedText.AddAttributes(value.Dictionary, new NSRange(f.Start, f.Text.Length));
                        attributedText.AddAttribute(new NSString("Command"), new NSString(f.Command), new NSRange(f.Start, f.Text.Length));
                        attributedText.AddAttribute(new NSString("UUID"), new NSString(f.UUID.ToString()), new NSRange(f.Start, f.Text.Length));
                        if (isMouseover)
                        {
                            // Matching is case-insensitive under the current culture, so two links
                            // with commands "Open" and "open" both highlight when either is
                            // hovered.
                            if (command.Equals(f.Command, StringComparison.CurrentCultureIgnoreCase))
                            {
                                attributedText.AddAttribute(NSStringAttributeKey.ForegroundColor, AElement.HoverColor.ToNSColor(), new NSRange(f.Start, f.Text.Length));
                                attributedText.AddAttribute(NSStringAttributeKey.UnderlineStyle, (NSNumber)1, new NSRange(f.Start, f.Text.Length));
                            }
                        }
                    }
                    // Italic and EM runs both get the italic font trait.
                    if (f.Format.HasFlag(FormattedLabel.FormattedLabelText.FormatType.Italic) || f.Format.HasFlag(FormattedLabel.FormattedLabelText.FormatType.EM))
                    {
                        attributedText.ApplyFontTraits(NSFontTraitMask.Italic, new NSRange(f.Start, f.Text.Length));
                    }
                    if (f.Format.HasFlag(FormattedLabel.FormattedLabelText.FormatType.Underline))
                    {
                        attributedText.AddAttribute(NSStringAttributeKey.UnderlineStyle, (NSNumber)1, new NSRange(f.Start, f.Text.Length));
                    }
                }

                // Underlined applies to the whole string, links included.
                if (AElement.Underlined)
                {
                    attributedText.AddAttribute(NSStringAttributeKey.UnderlineStyle, (NSNumber)1, new NSRange(0, attributedText.Length));
                }
                return attributedText;
            }
            return null;
        }

        private NSFont ToNSFont(Label label)
        {
            return MacFont.ToNSFont(
                (string)label.GetValue(Label.FontFamilyProperty),
                (float)(double)label.GetValue(Label.FontSizeProperty),
                (FontAttributes)label.GetValue(Label.FontAttributesProperty));
        }
    }
}
