/*
 * Registers this renderer for every ContentPage. On each element change, it rounds all four
 * corners of the page's native layer with a radius of 5.
 */
using Foundation;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;
using AppKit;
using CoreAnimation;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.ContentPage), typeof(SelsaLia.macOS.UI.Renderers.UntitledWindowRenderer))]
namespace SelsaLia.macOS.UI.Renderers
{
    public class UntitledWindowRenderer : PageRenderer
    {
        public UntitledWindowRenderer() : base()
        {
            // The renderer subscribes to its own ElementChanged, so the corners are set again
            // whenever a page is attached.
            ElementChanged += HandleElementChanged;
        }

        void HandleElementChanged(object o, VisualElementChangedEventArgs args)
        {
            // NativeView can be null before a page is attached, so the layer is only touched once
            // it exists.
            if (NativeView != null)
            {
                NativeView.Layer.CornerRadius = 5;
                NativeView.Layer.MaskedCorners =
                    CACornerMask.MaxXMinYCorner |
            CACornerMask.MaxXMaxYCorner |
            CACornerMask.MinXMaxYCorner |
            CACornerMask.MinXMinYCorner;
            }
        }
    }
}
