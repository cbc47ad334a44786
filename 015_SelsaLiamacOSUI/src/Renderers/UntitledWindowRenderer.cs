/*
 * Rounds all four corners of the page's native view with a 5-point radius each time the element
 * changes.
 */
using CoreAnimation;
using AppKit;
using Xamarin.Forms.Platform.MacOS;

namespace SelsaLia.macOS.UI.Renderers
{
    public class UntitledWindowRenderer : PageRenderer
    {
        public UntitledWindowRenderer()
        {
            // Hooked in the constructor so the rounding runs on every element change, the first
            // one included.
            ElementChanged += HandleElementChanged;
        }

        private void HandleElementChanged(object o, VisualElementChangedEventArgs args)
        {
            if (NativeView != null)
            {
                NativeView.Layer.CornerRadius = 5;
                NativeView.Layer.MaskedCorners = CACornerMask.MaxXMaxYCorner | CACornerMask.MaxXMinYCorner | CACornerMask.MinXMaxYCorner | CACornerMask.MinXMinYCorner;
            }
        }
    }
}
