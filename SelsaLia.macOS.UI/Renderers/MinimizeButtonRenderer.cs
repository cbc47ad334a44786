/*
 * Uses the standard Forms button renderer for MinimizeButton, but makes the native button
 * borderless with a clear cell background once a control exists; property changes go straight to
 * the base renderer.
 */
using System.ComponentModel;
using AppKit;
using SelsaLia.Core.UI.Element;
using SelsaLia.macOS.UI.Controls;
using Xamarin.Forms.Platform.MacOS;

[assembly: Xamarin.Forms.ExportRenderer(typeof(SelsaLia.Core.UI.Element.MinimizeButton), typeof(SelsaLia.macOS.UI.Renderers.MinimizeButtonRenderer))]
namespace SelsaLia.macOS.UI.Renderers
{
	public class MinimizeButtonRenderer : ButtonRenderer
	{
		protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Button> e)
		{
			base.OnElementChanged(e);

			if (Control != null)
			{
				Control.Cell.BackgroundColor = NSColor.Clear;
				Control.Bordered = false;
			}
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);
		}
	}
}
