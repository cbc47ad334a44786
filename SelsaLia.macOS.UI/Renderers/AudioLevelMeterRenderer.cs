/*
 * Renders the shared AudioLevelMeter element as the native macOS meter control. The control is
 * created once with a 0–1 range, a black track and the element's fill color, and each changed
 * property named in the switch is then copied onto it.
 */
using System.ComponentModel;
using AppKit;
using SelsaLia.Core.UI.Element;
using Xamarin.Forms.Platform.MacOS;

[assembly: Xamarin.Forms.ExportRenderer(typeof(SelsaLia.Core.UI.Element.AudioLevelMeter), typeof(SelsaLia.macOS.UI.Renderers.AudioLevelMeterRenderer))]
namespace SelsaLia.macOS.UI.Renderers
{
	public class AudioLevelMeterRenderer : ViewRenderer<AudioLevelMeter, Controls.AudioLevelMeter>
	{
		protected override void OnElementChanged(Xamarin.Forms.Platform.MacOS.ElementChangedEventArgs<AudioLevelMeter> e)
		{
			base.OnElementChanged(e);

			if (Control == null)
			{
				SetNativeControl(new Controls.AudioLevelMeter
				{
					FillColor = Element.FillColor.ToNSColor(),
					TrackColor = NSColor.Black,
					MinValue = 0.0f,
					MaxValue = 1.0f
				});
			}
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);

			// Only these property names are mirrored. ControlWidth resizes the frame while keeping
			// its current height, and any other change is left to the base renderer.
			switch (e.PropertyName)
			{
				case "Rate":
					Control.Rate = Element.Rate;
					break;
				case "ControlWidth":
					Control.SetFrameSize(new CoreGraphics.CGSize((System.nfloat)Element.ControlWidth, Control.Frame.Height));
					break;
				case "NearLeft":
					Control.NearLeft = Element.NearLeft;
					break;
				case "NearRight":
					Control.NearRight = Element.NearRight;
					break;
				case "NearBottom":
					Control.NearBottom = Element.NearBottom;
					break;
				case "FillColor":
					Control.FillColor = Element.FillColor.ToNSColor();
					break;
			}
		}
	}
}
