using Xamarin.Forms.Platform.MacOS;
using SelsaLia.macOS.Lib;
using AppKit;
using CoreGraphics;

namespace SelsaLia.macOS.UI.Renderers
{
    /// <summary>
    /// Shared macOS Label renderer that applies the MacFont settings while the
    /// native control is created and whenever a font or text related property
    /// changes.
    /// </summary>
    public class MacLabelRenderer : LabelRenderer
    {
        /// <summary>
        /// The native control is created inside the MacFont scope so it is built with the shared
        /// font rather than restyled afterwards.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Label> e)
        {
            if (e.NewElement != null)
            {
                using (MacFont.ApplyForNative(e.NewElement))
                {
                    base.OnElementChanged(e);
                }
            }
            else
            {
                base.OnElementChanged(e);
            }
            // Runs after base so an explicit TextColor wins over whatever base applied; a removed
            // element leaves Control or Element null and this returns early.
            ApplyExplicitTextColor();
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Changes raised while MacFont is applying its own settings are ignored, so applying
            // the font cannot trigger another apply.
            if (MacFont.IsApplying)
                return;

            // Any font, color or text change makes base rebuild the native text, which would drop
            // the shared font and the explicit color, so both are reapplied here.
            if (Element != null
                && (e.PropertyName == Xamarin.Forms.Label.FontFamilyProperty.PropertyName ||
                    e.PropertyName == Xamarin.Forms.Label.FontAttributesProperty.PropertyName ||
                    e.PropertyName == Xamarin.Forms.Label.FontProperty.PropertyName ||
                    e.PropertyName == Xamarin.Forms.Label.TextColorProperty.PropertyName ||
                    e.PropertyName == Xamarin.Forms.Label.TextProperty.PropertyName ||
                    e.PropertyName == Xamarin.Forms.Label.FormattedTextProperty.PropertyName))
            {
                using (MacFont.ApplyForNative(Element))
                {
                    base.OnElementPropertyChanged(sender, e);
                }
                ApplyExplicitTextColor();
                return;
            }

            base.OnElementPropertyChanged(sender, e);
        }

        /// <summary>
        /// When a non-default TextColor is set, push it to the native control.
        /// Default-color labels keep the native default color.
        /// </summary>
        private void ApplyExplicitTextColor()
        {
            if (Control == null || Element == null)
                return;
            // Default is left alone so the native control keeps its own default color.
            if (Element.TextColor == Xamarin.Forms.Color.Default)
                return;
            Control.TextColor = Element.TextColor.ToNSColor();
        }
    }
}
