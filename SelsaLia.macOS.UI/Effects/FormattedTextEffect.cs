/*
 * Makes command links inside a formatted label clickable. When the label's FormattedText changes,
 * each span with a non-blank AutomationId gets a "Command" attribute over its own characters in
 * the native field's attributed string. A click recognizer, installed in OnAttached, lays out that
 * attributed string and finds the character under the click. If that character carries the
 * attribute, the FormattedTextLabel element is asked to run the named command.
 */
using System;
using System.ComponentModel;
using AppKit;
using CoreGraphics;
using Foundation;
using SelsaLia.Core.UI.Element;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.MacOS;
using Point = Xamarin.Forms.Point;

[assembly: Xamarin.Forms.ExportEffect(typeof(SelsaLia.macOS.UI.Effects.FormattedTextEffect), "FormattedTextEffect")]
namespace SelsaLia.macOS.UI.Effects
{
    public class FormattedTextEffect : PlatformEffect
    {
        /// <summary>
        /// Kept so that OnDetached removes the same recognizer that OnAttached added.
        /// </summary>
        private NSClickGestureRecognizer clickGestureRecognizer;

        protected override void OnAttached()
        {
            if (Control != null && Control is NSTextField)
            {
                var aView = (Control as NSTextField);

                clickGestureRecognizer = new NSClickGestureRecognizer((recognizer) =>
                {
                    var clickedPoint = recognizer.LocationInView(aView);

                    var pt = new Point(clickedPoint.X, clickedPoint.Y);
                    var size = aView.Bounds.Size;

                    // A fresh text storage, a container sized to the field's bounds, and a layout
                    // manager are built on each click. The hit test therefore uses the field's
                    // current text and size.
                    var storage = new NSTextStorage(aView.AttributedStringValue);

                    var textContainer = new NSTextContainer(size);
                    textContainer.LineFragmentPadding = 2;

                    var layoutManager = new NSLayoutManager();
                    layoutManager.AddTextContainer(textContainer);

                    storage.AddLayoutManager(layoutManager);

                    nfloat fraction = 0f;
                    // fraction receives how far the point lies across the found glyph. Only the
                    // character index is used.
                    var characterIndex = (nint)layoutManager.CharacterIndexForPoint(pt.ToPointF(), textContainer,
                                                                              ref fraction);

                    // An empty label has no character to read attributes from.
                    if (aView.AttributedStringValue.Length == 0)
                        return;

                    NSRange range;
                    var attributes = aView.AttributedStringValue.GetAttributes(characterIndex, out range);

                    // Spans without a command carry no attribute, so clicks on plain text do
                    // nothing.
                    if (attributes["Command"] != null)
                    {
                        (Element as FormattedTextLabel).ExecuteCommandInLink(attributes["Command"].ToString());
                    }
                });

                Control.AddGestureRecognizer(clickGestureRecognizer);
            }
        }

        protected override void OnDetached()
        {
            Control.RemoveGestureRecognizer(clickGestureRecognizer);
        }

        protected override void OnElementPropertyChanged(PropertyChangedEventArgs args)
        {
            base.OnElementPropertyChanged(args);

            if (args.PropertyName == Label.FormattedTextProperty.PropertyName)
            {
                if (Control != null && Control is NSTextField)
                {
                    var aView = (Control as NSTextField);
                    var attrString = new NSMutableAttributedString(aView.AttributedStringValue);
                    // Running offset of the current span within the combined text. For example,
                    // spans "Hi " and "run" with an AutomationId only on the second give a Command
                    // attribute over range (3, 3).
                    nint spanStart = 0;

                    (Element as Label).FormattedText.Spans.ForEach(obj =>
                    {
                        // A span with null text counts as length 0, so it does not shift the
                        // offsets of later spans.
                        nint spanLength = obj.Text?.Length ?? 0;
                        if (!string.IsNullOrWhiteSpace(obj.AutomationId))
                        {
                            // Each span's AutomationId is used as the command name. It is applied
                            // only to the characters of that span.
                            attrString.AddAttribute(new NSString("Command"), new NSString(obj.AutomationId), new NSRange(spanStart, spanLength));
                        }
                        spanStart += spanLength;
                    });

                    // Attributes are added on top of the attributed string already shown, so
                    // existing styling is kept.
                    aView.AttributedStringValue = attrString;
                }
            }
        }
    }
}
