/*
 * Draws a filled circle in the TintedImage's tint color behind the image, rebuilt when the element
 * changes or its TintColor changes. SetTint keeps one shape layer in place and swaps it on each
 * update; ToCGPath converts the AppKit oval path into the CoreGraphics path that the layer needs.
 */
using System.ComponentModel;
using AppKit;
using CoreAnimation;
using Foundation;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;
using SelsaLia.Core.UI.Element;

[assembly: Xamarin.Forms.ExportRenderer(typeof(SelsaLia.Core.UI.Element.TintedImage), typeof(SelsaLia.macOS.UI.Renderers.TintedImageRenderer))]
namespace SelsaLia.macOS.UI.Renderers
{
	public class TintedImageRenderer : ImageRenderer
	{
		CALayer _currentLayer;

		protected override void OnElementChanged(ElementChangedEventArgs<Image> e)
		{
			base.OnElementChanged(e);
			SetTint();
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);
			if (e.PropertyName == TintedImage.TintColorProperty.PropertyName) {
				SetTint();
			}
		}

		void SetTint()
		{
			if (Control == null || Element == null) {
				return;
			}
			var image = Element as TintedImage;

			var roundMask = new CAShapeLayer();
			// The oval is inset by Offset on every side: WidthRequest 40, HeightRequest 40, Offset
			// 4 gives a 32x32 circle at (4,4). A transparent tint leaves the layer without a path,
			// so the circle disappears.
			if (image.TintColor != Color.Transparent) {
				var offset = image.Offset;
				var maskablePath = NSBezierPath.FromOvalInRect(new CoreGraphics.CGRect(offset, offset, image.WidthRequest - 2 * offset, image.HeightRequest - 2 * offset));
				roundMask.Path = ToCGPath(maskablePath);
				roundMask.FillColor = image.TintColor.ToCGColor();
			}

			NativeView.WantsLayer = true;
			// The first layer goes in at index 0, behind the image; later ones replace it.
			if (_currentLayer == null) {
				NativeView.Layer.InsertSublayer(roundMask, 0);
			} else {
				NativeView.Layer.ReplaceSublayer(_currentLayer, roundMask);
			}
			_currentLayer = roundMask;
		}

		/// <summary>
		/// Copies move, line, cubic curve (two control points and an end point) and close elements
		/// in order.
		/// </summary>
		static CoreGraphics.CGPath ToCGPath(NSBezierPath nsPath)
		{
			var path = new CoreGraphics.CGPath();
			CoreGraphics.CGPoint[] points = null;

			for (int i = 0; i < nsPath.ElementCount; i++) {
				switch (nsPath.ElementAt(i, out points)) {

					case NSBezierPathElement.MoveTo:
						path.MoveToPoint(points[0]);
						break;

					case NSBezierPathElement.LineTo:
						path.AddLineToPoint(points[0]);
						break;

					case NSBezierPathElement.CurveTo:
						path.AddCurveToPoint(points[0], points[1], points[2]);
						break;

					case NSBezierPathElement.ClosePath:
						path.CloseSubpath();
						break;
				}
			}

			return path;
		}
	}
}
