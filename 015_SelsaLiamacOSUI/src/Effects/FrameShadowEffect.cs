/*
 * Gives a frame a soft drop shadow and a one-point border. The border color comes from the
 * matching shared FrameShadowEffect attached to the element, and the styling is applied once, when
 * the effect is attached.
 */
using System.Linq;
using AppKit;
using Foundation;
using Xamarin.Forms.Platform.MacOS;
using Effect = Xamarin.Forms.Effect;
using SelsaLia.Core.UI.Element;
using ObjCRuntime;

namespace SelsaLia.macOS.UI.Effects
{
    public class FrameShadowEffect : PlatformEffect
    {
        #region Properties
        /// <summary>
        /// Falls back to the container for elements that have no native control.
        /// </summary>
        NSView AControl => Control ?? Container;
        #endregion

        protected override void OnAttached()
        {
            var shadowEffect = (SelsaLia.Core.UI.FrameShadowEffect)Element.Effects.FirstOrDefault(x => x is SelsaLia.Core.UI.FrameShadowEffect);

            if (shadowEffect != null)
            {
                AControl.WantsLayer = true;

                //Set the shadow  
                AControl.Shadow = new NSShadow()
                {
                    ShadowColor = NSColor.ControlDarkShadow,
                    ShadowOffset = new CoreGraphics.CGSize(0, 0),
                    ShadowBlurRadius = 5
                };
                AControl.Layer.BorderColor = shadowEffect.BorderColor.ToCGColor();
                AControl.Layer.BorderWidth = 1f;

                // Rasterizing at the main screen's backing scale keeps the cached shadow bitmap
                // sharp on high-density displays. With a scale of 1 it would be drawn at half
                // resolution on such a screen.
                AControl.Layer.RasterizationScale = NSScreen.MainScreen.BackingScaleFactor;
                AControl.Layer.ShouldRasterize = true;
            }
        }

        protected override void OnDetached()
        {
        }
    }
}
