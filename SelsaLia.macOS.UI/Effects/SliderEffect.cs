/*
 * Gives the native slider a white track fill when attached; the cast requires the control to be an
 * NSSlider, and detaching leaves the color as set.
 */
using SelsaLia.Contracts;
using SelsaLia.macOS.UI.Effects;
using log4net;
using AppKit;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;

[assembly: ExportEffect(typeof(SliderEffect), nameof(SliderEffect))]
namespace SelsaLia.macOS.UI.Effects
{
    public class SliderEffect : PlatformEffect
    {
        public SliderEffect()
        {
        }

        protected override void OnAttached()
        {
            NSSlider control = ((NSSlider)Control);
            control.TrackFillColor = NSColor.White;
        }

        protected override void OnDetached()
        {
        }
    }

}
