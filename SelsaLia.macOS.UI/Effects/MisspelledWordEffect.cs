/*
 * Draws red wavy underlines under misspelled ranges of a text view. On attach, it takes the
 * misspelled ranges from the shared MisspelledWordEffect on the element. It finds the text view
 * (the control itself, or the text view inside a scroll view) and measures each range's start and
 * end positions through the view's layout manager. It then adds one shape layer per range, named
 * "spell-check", and OnDetached removes each sublayer with that name. The ranges are read only
 * once, at attach time.
 */
using System;
using System.Linq;
using AppKit;
using CoreAnimation;
using CoreGraphics;
using Foundation;
using SelsaLia.Core.UI.Effects;
using SelsaLia.macOS.Lib.UI;
using Xamarin.Forms.Platform.MacOS;

[assembly: Xamarin.Forms.ExportEffect(typeof(SelsaLia.macOS.UI.Effects.MisspelledWordEffect), "MisspelledWordEffect")]
namespace SelsaLia.macOS.UI.Effects
{
    public class MisspelledWordEffect : PlatformEffect
    {
        /// <summary>
        /// Shared effect whose Misspelleds list supplies the ranges; it is found in OnAttached.
        /// </summary>
        private Core.UI.Effects.MisspelledWordEffect _effect;

        protected override void OnAttached()
        {
            _effect = (Core.UI.Effects.MisspelledWordEffect)Element.Effects.FirstOrDefault(x => x is Core.UI.Effects.MisspelledWordEffect);

            if(_effect != null)
            {
                var textArea = GetTextViewOfControl();

                // Without a text view there is nothing to measure, so no underline is drawn.
                if (textArea == null)
                    return;

                textArea.WantsLayer = true;
                    
                foreach (var misspelled in _effect.Misspelleds)
                {
                    var start = GetRectFromCharacterIndex(misspelled.StartIndex);
                    var end = GetRectFromCharacterIndex(misspelled.EndIndex);

                    // startPoint only sets how many waves are drawn; the arcs themselves start at
                    // start.X.
                    var startPoint = Math.Max((double)start.X, 0);
                    var endPoint = end.X;
                    var bottom = end.Bottom;
                    // One wave per 2 points of width, rounded up. For example, start 10 and end 25
                    // give 7.5, so repeat is 8 and the loop draws 9 arcs.
                    var repeat = Math.Ceiling((endPoint - startPoint) / 2);
                        
                    NSBezierPath path = new NSBezierPath();

                    double accumulated = 0;
                        
                    bool clockWise = false;

                    // Each step draws a half circle of radius 1 centered on the line bottom, then
                    // advances 2 points. The direction alternates, so neighboring halves bulge
                    // opposite ways and form the wave.
                    for(int i = 1; i <= repeat + 1; ++i)
                    {
                        path.AppendPathWithArc(new CGPoint(start.X + accumulated, bottom), 1, 0, 180, clockWise);
                        accumulated += 2;
                        clockWise = !clockWise;
                        path.MoveTo(new CGPoint(start.X + accumulated + 1, bottom));
                    }
                        
                    var pathlayer = new CAShapeLayer();
                    pathlayer.Path = path.ToCGPath();
                    pathlayer.StrokeColor = Xamarin.Forms.Color.Red.ToCGColor();
                    pathlayer.BackgroundColor = NSColor.Clear.CGColor;
                    pathlayer.NeedsDisplayOnBoundsChange = true;
                    // The layer spans the control's frame, and the path coordinates are
                    // interpreted in that space.
                    pathlayer.Frame = Control.Frame;
                    // OnDetached finds the layers to remove by this name.
                    pathlayer.Name = "spell-check";

                    textArea?.Layer?.AddSublayer(pathlayer);                       
                }
            }
        }

        protected override void OnDetached()
        {
            // Any exception raised while removing the layers is swallowed, so detaching never
            // throws.
            try
            {
                var textArea = GetTextViewOfControl();

                if (textArea != null && textArea.Layer != null)
                {
                    var layers = textArea.Layer?.Sublayers;

                    for (var i = 0; i < layers.Length; i++)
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
            var result = CGRect.Empty;

            var textArea = GetTextViewOfControl();

            if(textArea != null)
            {
                var manager = textArea.LayoutManager;
                var origin = textArea.TextContainerOrigin;
                NSRange aRange;
                // A zero-length character range at the index is mapped to glyphs and then to a
                // bounding rectangle in text-container coordinates. The X and Bottom of that
                // rectangle place the underline. With no text view, CGRect.Empty is returned.
                manager.GlyphRangeForCharacterRange(new NSRange(index, 0), out aRange);
                result = manager.BoundingRectForGlyphRange(aRange, textArea.TextContainer);
            }

            return result;    
        }

        private NSTextView GetTextViewOfControl()
        {
            NSTextView textArea = null;

            if(Control is NSTextView)
                textArea = Control as NSTextView;
            else if(Control is NSScrollView)
                textArea = (NSTextView)((NSScrollView)Control).AccessibilityChildren.FirstOrDefault(x=> x is NSTextView);

            return textArea;  
        }
    } 
}
