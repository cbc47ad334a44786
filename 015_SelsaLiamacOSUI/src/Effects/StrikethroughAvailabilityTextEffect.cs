/*
 * Strikes through a label's text in black when the macro linked to the label through
 * AvailabilityBehavior has a non-empty applications blacklist. OnAttached replays a Text change so
 * the styling also applies to the initial text, and later Text changes redo it.
 */
using System;
using AppKit;
using SelsaLia.Core.UI.Behaviors;
using Foundation;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;

namespace SelsaLia.macOS.UI.Effects
{
    public class StrikethroughAvailabilityTextEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            OnElementPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(Label.TextProperty.PropertyName));
        }

        protected override void OnDetached()
        {
        }

        protected override void OnElementPropertyChanged(System.ComponentModel.PropertyChangedEventArgs args)
        {
            base.OnElementPropertyChanged(args);

            if (args.PropertyName == Label.TextProperty.PropertyName)
            {
                var control = Control as NSTextField;
                if (control != null)
                {
                    var label = Element as Label;
                    if (label != null && !String.IsNullOrEmpty(label.Text))
                    {
                        var macroOfLabel = AvailabilityBehavior.GetMacro(label);
                        // if there is a macro and it is disabled
                        if (macroOfLabel?.ApplicationsBlacklist?.Count > 0)
                        {
                            var attrString = new NSMutableAttributedString(label.Text);

                            // Both attributes cover the whole string, from 0 to its length. A
                            // style value of 1 draws a single line.
                            attrString.AddAttribute(NSStringAttributeKey.StrikethroughStyle, new NSNumber(1), new NSRange(0, attrString.Length));
                            attrString.AddAttribute(NSStringAttributeKey.StrikethroughColor, NSColor.Black, new NSRange(0, attrString.Length));
                            control.AttributedStringValue = attrString;
                        }
                    }
                }
            }
        }
    }
}
