/*
 * Draws a red wavy underline under each misspelled range listed by the shared
 * MisspelledWordEffect, on the text view inside the element's native control. On attach it finds
 * the text view and turns each range's start and end characters into rectangles through that
 * view's layout manager. It then builds a chain of small arcs between them and adds the chain as a
 * shape layer named "spell-check". Detaching removes the layers with that name. The list is read
 * once, at attach.
 */
using System;
using System.Linq;
using SelsaLia.Core.UI.Behaviors;
using SelsaLia.macOS.Lib.UI;
using AppKit;
using CoreAnimation;
using CoreGraphics;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;
using Effect = Xamarin.Forms.Effect;
using RectangleF = System.Drawing.RectangleF;

namespace SelsaLia.macOS.UI.Effects
{
    public class MisspelledWordEffect : PlatformEffect
    {
        SelsaLia.Core.UI.Effects.MisspelledWordEffect _effect;

        protected override void OnAttached()
        {
            _effect = (SelsaLia.Core.UI.Effects.MisspelledWordEffect)Element.Effects.FirstOrDefault(x => x is SelsaLia.Core.UI.Effects.MisspelledWordEffect);

            if (_effect != null)
            {
                NSTextView textView = GetTextViewOfControl();

                if (textView == null)
                {
                    return;
                }

                textView.WantsLayer = true;

                foreach (var mispelled in _effect.Misspelleds)
                {
                    var startRect = GetRectFromCharacterIndex(mispelled.StartIndex);
                    var endRect = GetRectFromCharacterIndex(mispelled.EndIndex);


                    // The start is clamped to 0. The underline runs from the start character's
                    // left edge to the end character's left edge, along the bottom of the end
                    // character's rectangle.
                    double xPos = Math.Max(startRect.X, 0);
                    double width = ((double)endRect.X - xPos);
                    double line = (endRect.Bottom);
                    // The loop draws one arc per 2 points of width plus one extra, alternating
                    // direction to form the wave. A width of 9 gives ceil(4.5) = 5, so 6 arcs are
                    // drawn.
                    var numberOfZig = Math.Ceiling(width / 2);
                    var path = new NSBezierPath();
                    double seg = 0;
                    var flip = false;
                    for (var zig = 1; zig <= numberOfZig + 1; zig++)
                    {
                        path.AppendPathWithArc(new CGPoint(startRect.X + seg, line), 1, 0, 180, flip);

                        seg = seg + 2;
                        flip = !flip;
                        path.MoveTo(new CGPoint(startRect.X + seg + 1, line));
                    }
                    var layer = new CAShapeLayer();
                    layer.Path = path.ToCGPath();

                    layer.StrokeColor = Color.Red.ToCGColor();
                    layer.BackgroundColor = NSColor.Clear.CGColor;
                    layer.NeedsDisplayOnBoundsChange = true;

                    layer.Frame = Control.Frame;
                    // This name is how OnDetached finds these layers again.
                    layer.Name = "spell-check";
                    textView?.Layer?.AddSublayer(layer);
                }
            }
        }

        protected override void OnDetached()
        {
            try
            {
                NSTextView textView = GetTextViewOfControl();

                if (textView != null && textView.Layer != null)
                {
                    var layers = textView.Layer?.Sublayers;
                    for (int i = 0; i < layers.Length; i++)
                        if (string.Equals(layers[i].Name, "spell-check"))
                            layers[i].RemoveFromSuperLayer();
                }
            }
            catch (Exception)
            {
            }
        }

        private CGRect GetRectFromCharacterIndex(int index)
        {
            var rect = CGRect.Empty;
            NSTextView textView = GetTextViewOfControl();
            if (textView != null)
            {
                var layoutManager = textView.LayoutManager;
                var textContainerOrigin = textView.TextContainerOrigin;

                // A zero-length character range maps to the glyph range at that index, and its
                // bounding rectangle in container coordinates is returned. CGRect.Empty is
                // returned when no text view is found.
                layoutManager.GetGlyphRange(new Foundation.NSRange(index, 0), out var actualRange);
                rect = layoutManager.BoundingRectForGlyphRange(actualRange, textView.TextContainer);
            }
            return rect;
        }

        private NSTextView GetTextViewOfControl()
        {
            NSTextView textView = null;

            if (Control is NSTextView)
            {
                textView = Control as NSTextView;
            }
            else if (Control is NSScrollView)
            {
                // For an editor wrapped in a scroll view, the text view is looked up among the
                // scroll view's accessibility children.
                textView = (NSTextView)((NSScrollView)Control).AccessibilityChildren.FirstOrDefault(x => x is NSTextView);
            }

            return textView;
        }
    }
}
