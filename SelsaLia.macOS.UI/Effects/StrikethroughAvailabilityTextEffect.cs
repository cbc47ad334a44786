/*
 * Strikes through a label's text in black when the macro that GetMacro returns for the label has
 * entries in its ApplicationsBlacklist. The check runs once on attach, by replaying a Text change,
 * and again each time the label's Text changes.
 */
using AppKit;
using Foundation;
using SelsaLia.Core.UI.Behaviors;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;
using static SelsaLia.Core.UI.Behaviors.AvailabilityBehavior;

[assembly: Xamarin.Forms.ExportEffect(typeof(SelsaLia.macOS.UI.Effects.StrikethroughAvailabilityTextEffect), "StrikethroughAvailabilityTextEffect")]
namespace SelsaLia.macOS.UI.Effects
{
    public class StrikethroughAvailabilityTextEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            // A synthetic Text change styles the current text immediately instead of waiting for
            // the first text change.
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
                if (Control is NSTextField textFieldControl && Element is Label element)
                {
                    if (!string.IsNullOrEmpty(element.Text))
                    {
                        var macro = GetMacro(element);
                        // A null macro or a null blacklist makes the comparison false, so it
                        // counts as having no entries.
                        if (macro?.ApplicationsBlacklist?.Count > 0)
                        {
                            // The attributed string is built from the plain text, replacing any
                            // attributes the field had. The strikethrough then covers every
                            // character.
                            var attrString = new NSMutableAttributedString(element.Text);
                            attrString.AddAttribute(NSStringAttributeKey.StrikethroughStyle, new NSNumber((int)NSUnderlineStyle.Single),
                                                   new NSRange(0, attrString.Length));
                            attrString.AddAttribute(NSStringAttributeKey.StrikethroughColor, NSColor.Black,
                                                    new NSRange(0, attrString.Length));
                            textFieldControl.AttributedStringValue = attrString;
                        }
                    }
                }
            }
        }
    }
}
