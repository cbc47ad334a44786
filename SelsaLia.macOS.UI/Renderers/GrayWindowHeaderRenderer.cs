using System;
using AppKit;
using CoreAnimation;
using CoreGraphics;
using Foundation;
using SelsaLia.Core.UI.Element;
using SelsaLia.macOS.UI.Controls;
using Xamarin.Forms.Platform.MacOS;

[assembly: Xamarin.Forms.ExportRenderer(typeof(SelsaLia.Core.UI.Element.GrayWindowHeader), typeof(SelsaLia.macOS.UI.Renderers.GrayWindowHeaderRenderer))]
namespace SelsaLia.macOS.UI.Renderers
{
	/// <summary>
	/// Paints the header with a gradient layer that is rebuilt on each size change.
	/// </summary>
	public class GrayWindowHeaderRenderer : ViewRenderer<GrayWindowHeader, WindowHeaderView>
	{
		CALayer currentLayer;

		protected override void OnElementChanged(Xamarin.Forms.Platform.MacOS.ElementChangedEventArgs<GrayWindowHeader> e)
		{
			base.OnElementChanged(e);

			if (e.NewElement != null)
			{
				if(Control == null)
				{	
					SetNativeControl(new WindowHeaderView());
				}

				e.NewElement.SizeChanged += OnSizeChanged;
			}
		}

		void OnSizeChanged(object sender, EventArgs e)
		{
			// A backing layer has to exist before a sublayer can be inserted.
			NativeView.WantsLayer = true;

			var bounds = NativeView.Bounds;

			var newLayer = new CAGradientLayer
			{
				NeedsDisplayOnBoundsChange = true,
				Colors = new[] { // you can make the numbers up to whatever you need, you're not
								 // restricted to 4
					NSColor.FromRgb(85, 85, 85).CGColor,
					NSColor.FromRgb(79, 79, 79).CGColor,
					NSColor.FromRgb(150,150,150).CGColor
				},
				Locations = new NSNumber[]
				{
					0.025, // Change this number to change the position of where the first
						   // color changes to second
					0.05, // Change this number to change the position of where the second
						  // color changes to third
					1d
				},
				Frame = new CGRect(0, bounds.Y, Element.Width, Element.Height)
			};

			// Index 0 keeps the gradient behind other content, and the replace call avoids
			// stacking layers on each resize.
			if (currentLayer == null)
			{
				NativeView.Layer.InsertSublayer(newLayer, 0);
			}
			else
			{
				NativeView.Layer.ReplaceSublayer(currentLayer, newLayer);
			}

			currentLayer = newLayer;
		}
	}
}
