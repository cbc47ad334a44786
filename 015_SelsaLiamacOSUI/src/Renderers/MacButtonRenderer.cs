/*
 * Opens a MacFont.ApplyForNative scope around the base Button renderer's setup and its handling of
 * font, color and text changes, so the native button is built or updated while that scope is open.
 * Any property change raised while MacFont.IsApplying is set is dropped before it reaches the base
 * renderer.
 */
using SelsaLia.macOS.Lib;
using Xamarin.Forms.Platform.MacOS;

namespace SelsaLia.macOS.UI.Renderers
{
    /// <summary>
    /// Shared macOS Button renderer that applies the MacFont settings.
    /// Same approach as <see cref="MacLabelRenderer"/>.
    /// </summary>
    public class MacButtonRenderer : ButtonRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Button> e)
        {
            // A null NewElement means the renderer is detaching, so the base runs without a font
            // scope.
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
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // This returns before any base call, so changes raised during an apply, including any
            // the apply makes itself, are never forwarded.
            if (MacFont.IsApplying)
                return;

            if (Element != null
                && (e.PropertyName == Xamarin.Forms.Button.FontFamilyProperty.PropertyName ||
                    e.PropertyName == Xamarin.Forms.Button.FontAttributesProperty.PropertyName ||
                    e.PropertyName == Xamarin.Forms.Button.FontProperty.PropertyName ||
                    e.PropertyName == Xamarin.Forms.Button.TextColorProperty.PropertyName ||
                    e.PropertyName == Xamarin.Forms.Button.TextProperty.PropertyName))
            {
                using (MacFont.ApplyForNative(Element))
                {
                    base.OnElementPropertyChanged(sender, e);
                }
                // Returning here makes the base handler run exactly once for a font-related
                // change.
                return;
            }

            base.OnElementPropertyChanged(sender, e);
        }
    }
}
