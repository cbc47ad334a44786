/*
 * Outlines the native control with a 2-point red layer border while attached, and on detach makes
 * the border transparent with zero width; layer backing is switched on first both times so Layer
 * is available.
 */
using AppKit;
using SelsaLia.macOS.UI.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;


[assembly: ExportEffect(typeof(BorderEffect), nameof(BorderEffect))]
namespace SelsaLia.macOS.UI.Effects
{
    public class BorderEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            Control.WantsLayer = true;
            Control.Layer.BorderColor = Color.Red.ToCGColor();
            Control.Layer.BorderWidth = 2;
        }

        protected override void OnDetached()
        {
            Control.WantsLayer = true;
            Control.Layer.BorderColor = Color.Transparent.ToCGColor();
            Control.Layer.BorderWidth = 0;
        }
    }

}
