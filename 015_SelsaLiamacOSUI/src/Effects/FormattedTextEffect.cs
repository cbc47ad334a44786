/*
 * Makes command-carrying spans in a formatted label clickable on macOS. When FormattedText
 * changes, each span with a non-blank AutomationId has that id stored as a custom "Command"
 * attribute over its character range. A click recognizer added on attach lays out the field's
 * attributed text, finds the clicked character, and passes any Command value on that character to
 * the FormattedTextLabel. The two paths share only the field's attributed string.
 */
using System;
using AppKit;
using CoreAnimation;
using CoreGraphics;
using Foundation;
using SelsaLia.Core.UI.Element;
using ObjCRuntime;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.MacOS;
using Effect = Xamarin.Forms.Effect;

namespace SelsaLia.macOS.UI.Effects
{
    public class FormattedTextEffect : PlatformEffect
    {
        #region Variables
        /// <summary>
        /// Kept so that OnDetached removes the same recognizer that was added.
        /// </summary>
        NSClickGestureRecognizer clickGestureRecognizer;
        #endregion

        protected override void OnAttached()
        {
            if (Control != null && Control is NSTextField)
            {
                NSTextField control = Control as NSTextField;
                // Hit testing rebuilds a throwaway text system on every click, so the lookup
                // reflects the text at click time. It uses storage from the attributed string, a
                // container sized to the field's bounds, and a layout manager.
                clickGestureRecognizer = new NSClickGestureRecognizer(recognizer =>
                {
                    var position = recognizer.LocationInView(control);
                    var point = new Point(position.X, position.Y);
                    var rect = control.Bounds;
                    var size = rect.Size;
                    var textStorage = new NSTextStorage(control.AttributedStringValue);
                    var textContainer = new NSTextContainer(size);

                    // Changing this padding shifts the horizontal offset used when mapping the
                    // click point to a character.
                    textContainer.LineFragmentPadding = 2;

                    var layoutManager = new NSLayoutManager();
                    layoutManager.AddTextContainer(textContainer);
                    textStorage.AddLayoutManager(layoutManager);

                    nfloat threshold = 0;
                    // A point past the end of the text maps to the nearest character, so a click
                    // on empty space can still resolve to the last span.
                    var index = (nint)layoutManager.GetCharacterIndex(point.ToPointF(), textContainer, out threshold);

                    // An empty label has no character to read attributes from.
                    if (control.AttributedStringValue.Length == 0)
                        return;

                    var attrRange = new NSRange();
                    var attributedString = control.AttributedStringValue.GetAttributes(index, out attrRange);
                    if (attributedString["Command"] != null)
                    {
                        (this.Element as FormattedTextLabel).ExecuteCommandInLink(attributedString["Command"].ToString());
                    }

                });
                Control.AddGestureRecognizer(clickGestureRecognizer);
            }
        }

        protected override void OnDetached()
        {
            Control.RemoveGestureRecognizer(clickGestureRecognizer);
        }

        protected override void OnElementPropertyChanged(System.ComponentModel.PropertyChangedEventArgs args)
        {
            base.OnElementPropertyChanged(args);
            if (args.PropertyName == Label.FormattedTextProperty.PropertyName)
            {
                if (Control is NSTextField)
                {
                    NSTextField control = Control as NSTextField;
                    var attrString = new NSMutableAttributedString(control.AttributedStringValue);
                    // Spans are laid end to end, so each span starts at the sum of the earlier
                    // span lengths. Spans "Hi " and "go" get ranges (0,3) and (3,2). A null span
                    // text counts as length 0.
                    nint spanStart = 0;
                    (this.Element as Label).FormattedText.Spans.ForEach(obj =>
                    {
                        nint spanLength = obj.Text?.Length ?? 0;
                        if(!string.IsNullOrWhiteSpace(obj.AutomationId))
                        {
                            // Each span's command is applied only to the characters of that span.
                            attrString.AddAttribute(new NSString("Command"), new NSString(obj.AutomationId), new NSRange(spanStart, spanLength));
                        }
                        spanStart += spanLength;
                    });
                    control.AttributedStringValue = attrString;
                }
            }
        }
    }
}
