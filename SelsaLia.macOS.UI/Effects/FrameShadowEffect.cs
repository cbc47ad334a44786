/*
 * Gives the native view of an element carrying the shared FrameShadowEffect a dark shadow with
 * zero offset and a 5-point blur. It also adds a 1-point border in the effect's BorderColor. The
 * layer is rasterized at the main screen's backing scale so it stays sharp on high-density
 * screens. OnDetached leaves all these settings in place.
 */
using System.Linq;
using AppKit;
using CoreGraphics;
using Xamarin.Forms.Platform.MacOS;

[assembly: Xamarin.Forms.ExportEffect(typeof(SelsaLia.macOS.UI.Effects.FrameShadowEffect), "FrameShadowEffect")]
namespace SelsaLia.macOS.UI.Effects
{
    public class FrameShadowEffect : PlatformEffect
    {
        private NSView AControl => Control ?? Container;

        protected override void OnAttached()
        {
            var effect = (Core.UI.FrameShadowEffect)Element.Effects.FirstOrDefault(x => x is Core.UI.FrameShadowEffect);

            if (effect != null)
            {
                // Layer backing is switched on first, because Layer is used for the border and
                // rasterization just below.
                AControl.WantsLayer = true;
                AControl.Shadow = new NSShadow()
                {
                    ShadowColor = NSColor.ControlDarkShadow,
                    ShadowOffset = new CGSize(0, 0),
                    ShadowBlurRadius = 5
                };

                AControl.Layer.BorderColor = effect.BorderColor.ToCGColor();
                AControl.Layer.BorderWidth = 1;
                AControl.Layer.RasterizationScale = NSScreen.MainScreen.BackingScaleFactor;
                AControl.Layer.ShouldRasterize = true;


            }
        }

        protected override void OnDetached()
        {

        }
    }
}
