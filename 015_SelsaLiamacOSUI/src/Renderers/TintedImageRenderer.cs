/*
 * Draws a filled circle behind an image whose fill colour comes from the element's tint colour,
 * and redraws it when that property changes. Each redraw builds a new shape layer and puts it in
 * place of the previous one, at the bottom of the native view's sublayers.
 */
using System.ComponentModel;
using AppKit;
using CoreAnimation;
using CoreGraphics;
using SelsaLia.Core.UI.Element;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;

namespace SelsaLia.macOS.UI.Renderers;

public class TintedImageRenderer : ImageRenderer
{
	private CALayer? _currentLayer;

	protected override void OnElementChanged(ElementChangedEventArgs<Image> e)
	{
		base.OnElementChanged(e);
		SetTint();
	}

	protected override void OnElementPropertyChanged(object? sender, PropertyChangedEventArgs e)
	{
		base.OnElementPropertyChanged(sender, e);
		if (e.PropertyName == TintedImage.TintColorProperty.PropertyName)
		{
			SetTint();
		}
	}

	void SetTint()
	{
		if (Control == null || Element == null)
		{
			return;
		}

		var image = Element as TintedImage;
		var layer = new CAShapeLayer();

		// A transparent tint leaves the new layer with no path, which still replaces the previous
		// circle and so removes it.
		if (image.TintColor != Color.Transparent)
		{
			var gap = image.Offset;
			// The circle is inset by Offset on every side; for example, Offset 4 with a 40×40
			// request gives an oval in (4, 4, 32, 32).
			var circlePath = NSBezierPath.FromOvalInRect(new CGRect(gap, gap, image.WidthRequest - 2 * gap, image.HeightRequest - 2 * gap));
			layer.Path = ToCGPath(circlePath);
			layer.FillColor = image.TintColor.ToCGColor();
		}

		NativeView.WantsLayer = true;

		// The first layer is inserted at index 0, beneath the image; later ones replace it in
		// place, so only one tint layer exists at a time.
		if (_currentLayer == null)
		{
			NativeView.Layer.InsertSublayer(layer, 0);
		}
		else
		{
			NativeView.Layer.ReplaceSublayer(_currentLayer, layer);
		}

		_currentLayer = layer;
	}

	/// <summary>
	/// Copies each Bezier element into a CGPath; element kinds other than these four are skipped.
	/// </summary>
	static CGPath ToCGPath(NSBezierPath nsPath)
	{
		var path = new CGPath();
		CGPoint[] points = null;

		for (int i = 0; i < nsPath.ElementCount; i++)
		{
			var mode = nsPath.ElementAt(i, out points);
			switch (mode)
			{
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
