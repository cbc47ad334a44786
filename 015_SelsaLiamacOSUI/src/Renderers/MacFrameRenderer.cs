using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;
using System.ComponentModel;
using AppKit;

namespace SelsaLia.macOS.UI.Renderers
{
    /// <summary>
    /// Custom FrameRenderer for macOS that disables shadows by default and applies the BackgroundColor
    /// to the native layer. Frames without a BackgroundColor get a white background; any explicit
    /// color, including transparent, is used as is.
    /// </summary>
    public class MacFrameRenderer : FrameRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Frame> e)
        {
            // An explicit HasShadow, true or false, is respected; only an unset value is forced
            // off.
            if (e.NewElement != null && !e.NewElement.IsSet(Frame.HasShadowProperty))
            {
                // Apply this BEFORE base.OnElementChanged so the native view is
                // set up without a shadow.
                e.NewElement.HasShadow = false;
            }

            base.OnElementChanged(e);
            // Runs after base so the layer values here override what base set up.
            ApplyLayer();
        }

        /// <summary>
        /// Handle property changes for HasShadow and BackgroundColor
        /// </summary>
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Base runs first so its own layer updates cannot overwrite the values ApplyLayer
            // sets.
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == Frame.HasShadowProperty.PropertyName ||
                e.PropertyName == VisualElement.BackgroundColorProperty.PropertyName)
            {
                ApplyLayer();
            }
        }

        /// <summary>
        /// Apply layer properties: disable shadow and set proper background
        /// </summary>
        protected void ApplyLayer()
        {
            if (NativeView == null || Element == null)
                return;

            // The layer only exists once WantsLayer is set; if it is still null there is nothing
            // to style.
            NativeView.WantsLayer = true;

            if (NativeView.Layer == null)
                return;

            // Always disable shadow if HasShadow is false
            if (!Element.HasShadow)
            {
                // A true HasShadow leaves the layer shadow as base configured it.
                NativeView.Layer.ShadowOpacity = 0f;
            }

            // Handle background color - default to white, but respect explicit colors
            if (Element.BackgroundColor == Xamarin.Forms.Color.Default)
            {
                NativeView.Layer.BackgroundColor = NSColor.White.CGColor;
            }
            else
            {
                // Use the explicit background color from the BackgroundColor property
                // so transparent frames remain transparent
                NativeView.Layer.BackgroundColor = Element.BackgroundColor.ToCGColor();
            }
        }
    }
}
