/*
 * Paints the pill tray's background when its element raises "RenderPillTray". MakeGradient looks
 * up the page two parents above the tray and reads NearLeft, NearRight and MacroModeWidth from it.
 * It then sets the tray's margins and width request and builds a two-color gradient clipped by a
 * shape mask. The mask is a rectangle with corners rounded at radius 10 on one edge. Tray row 0
 * rounds the max-Y edge and other rows round the min-Y edge; the corner on the screen-edge side is
 * left square. NSBezierPath shapes are converted by ToCGPath, because the mask layer's Path is a
 * CGPath.
 */
using System;
using System.ComponentModel;
using AppKit;
using CoreAnimation;
using CoreGraphics;
using SelsaLia.Core.UI;
using SelsaLia.macOS.UI.Renderers;
using Foundation;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;

[assembly: ExportRenderer(typeof(SelsaLia.Core.UI.Layouts.PillTray), typeof(PillTrayRenderer))]

namespace SelsaLia.macOS.UI.Renderers
{
	public class PillTrayRenderer : ViewRenderer
	{
		protected override void OnElementChanged(ElementChangedEventArgs<View> e)
		{
			base.OnElementChanged(e);
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);

			if (e.PropertyName == "RenderPillTray")
			{
				// A new CALayer replaces the view's layer on every render, so a gradient from an
				// earlier render is dropped rather than stacked.
				var layer = MakeGradient();
				NativeView.WantsLayer = true;
				NativeView.Layer = new CALayer();
				NativeView.Layer.InsertSublayer(layer, 0);
			}
		}

		CAGradientLayer MakeGradient()
		{
			// The cast needs the tray's grandparent to be a SelsaLia_Core_UIPage; any other type
			// throws InvalidCastException.
			var page = (SelsaLia_Core_UIPage)Element.Parent.Parent;
			var colors = new CGColor[]
			{
				NSColor.FromRgb(61, 61, 61).CGColor,
				NSColor.FromRgb(95, 95, 95).CGColor
			};

			CGRect rect;
			if (page.NearLeft)
			{
				// Near left, the only horizontal margin is 15 on the right. A MacroModeWidth of
				// 300 gives a width request of 285 and a rect of (0, 0, 285, view height).
				Element.Margin = new Thickness(0, Element.Margin.Top, 15, Element.Margin.Bottom);
				Element.WidthRequest = page.MacroModeWidth - Element.Margin.Right;
				rect = new CGRect(0, 0, Element.WidthRequest, NativeView.Frame.Height);
			}
			else if (page.NearRight)
			{
				Element.Margin = new Thickness(15, Element.Margin.Top, 0, Element.Margin.Bottom);
				Element.WidthRequest = page.MacroModeWidth - Element.Margin.Left;
				rect = new CGRect(0, 0, Element.WidthRequest, NativeView.Frame.Height);
			}
			else
			{
				// Centered, this branch also zeroes the top and bottom margins and takes 15 off
				// each side, so 300 becomes 270.
				Element.Margin = new Thickness(15, 0, 15, 0);
				Element.WidthRequest = page.MacroModeWidth - Element.Margin.Left - Element.Margin.Right;
				rect = new CGRect(0, 0, Element.WidthRequest, NativeView.Frame.Height);
			}
			CGPath mask;
			// The grid row picks which horizontal edge of the rect gets the rounded corners.
			if (Grid.GetRow(Element) == 0)
			{
				if (page.NearLeft)
				{
					mask = ToCGPath(GetFlatBottomLeftPath(rect));
				}
				else if (page.NearRight)
				{
					mask = ToCGPath(GetFlatBottomRightPath(rect));
				}
				else
				{
					mask = ToCGPath(GetFlatBottomPath(rect, 10));
				}
			}
			else
			{
				if (page.NearLeft)
				{
					mask = ToCGPath(GetFlatTopLeftPath(rect));
				}
				else if (page.NearRight)
				{
					mask = ToCGPath(GetFlatTopRightPath(rect));
				}
				else
				{
					mask = ToCGPath(GetFlatTopPath(rect, 10));
				}
			}
			var maskShapeLayer = new CAShapeLayer()
			{
				NeedsDisplayOnBoundsChange = true,
				Path = mask,
				BackgroundColor = NSColor.Clear.CGColor,
				Frame = rect
			};

			var gradient = new CAGradientLayer
			{
				Mask=maskShapeLayer,
				Colors = colors,
				Locations = new NSNumber[] { 0d, 0.591 },
				Frame = rect
			};

			return gradient;
		}

		/// <summary>
		/// The path runs along the straight max-Y edge and then adds arcs about the inset corners.
		/// AppendPathWithArc draws a line to each arc's start. For a 270-wide rect, the centers are
		/// (260, 10) and (10, 10); ClosePath then draws the left side back to the start.
		/// </summary>
		NSBezierPath GetFlatTopPath(CGRect rectangleRect, float radius)
		{
			var rect = rectangleRect.Inset(radius, radius);

			var p = new NSBezierPath();

			p.MoveTo(new CGPoint(rectangleRect.GetMinX(), rectangleRect.GetMaxY()));
			p.LineTo(new CGPoint(rectangleRect.GetMaxX(), rectangleRect.GetMaxY()));

			p.AppendPathWithArc(new CGPoint(rect.GetMaxX(), rect.GetMinY()), radius, 360, 270, clockwise: true);
			p.AppendPathWithArc(new CGPoint(rect.GetMinX(), rect.GetMinY()), radius, 270, 180, clockwise: true);

			p.ClosePath();

			p.LineCapStyle=NSLineCapStyle.Square;

			return p;
		}

		/// <summary>
		/// Only the max-X corner on the min-Y edge is rounded; the path then runs square along the
		/// left side and the max-Y edge.
		/// </summary>
		NSBezierPath GetFlatTopLeftPath(CGRect rect)
		{
			var radius = 10;
			var smallerRect = rect.Inset(radius, radius);
			var p = new NSBezierPath();

			p.AppendPathWithArc(new CGPoint(smallerRect.GetMaxX(), smallerRect.GetMinY()), radius, 360, 270, clockwise: true);
			p.LineTo(new CGPoint(rect.GetMinX(), rect.GetMinY()));
			p.LineTo(new CGPoint(rect.GetMinX(), rect.GetMaxY()));
			p.LineTo(new CGPoint(rect.GetMaxX(), rect.GetMaxY()));
			p.ClosePath();

			p.LineCapStyle=NSLineCapStyle.Square;

			return p;
		}

		/// <summary>
		/// This mirrors GetFlatTopLeftPath: the min-X corner on the min-Y edge is rounded and the
		/// other three corners are square.
		/// </summary>
		NSBezierPath GetFlatTopRightPath(CGRect rect)
		{
			var radius = 10;
			var smallerRect = rect.Inset(radius, radius);
			var p = new NSBezierPath();

			p.AppendPathWithArc(new CGPoint(smallerRect.GetMinX(), smallerRect.GetMinY()), radius, 270, 180, clockwise: true);
			p.LineTo(new CGPoint(rect.GetMinX(), rect.GetMaxY()));
			p.LineTo(new CGPoint(rect.GetMaxX(), rect.GetMaxY()));
			p.LineTo(new CGPoint(rect.GetMaxX(), rect.GetMinY()));
			p.ClosePath();

			p.LineCapStyle=NSLineCapStyle.Square;

			return p;
		}

		/// <summary>
		/// This mirrors GetFlatTopPath: the min-Y edge is straight and both max-Y corners are
		/// rounded about (minX + r, maxY − r) and (maxX − r, maxY − r).
		/// </summary>
		NSBezierPath GetFlatBottomPath(CGRect rect, float radius)
		{
			var smallerRect = rect.Inset(radius, radius);
			var p = new NSBezierPath();

			p.MoveTo(new CGPoint(rect.GetMaxX(), rect.GetMinY()));
			p.LineTo(new CGPoint(rect.GetMinX(), rect.GetMinY()));

			p.AppendPathWithArc(new CGPoint(smallerRect.GetMinX(), smallerRect.GetMaxY()), radius, 180, 90, clockwise: true);
			p.AppendPathWithArc(new CGPoint(smallerRect.GetMaxX(), smallerRect.GetMaxY()), radius, 90, 360, clockwise: true);

			p.ClosePath();

			p.LineCapStyle=NSLineCapStyle.Square;

			return p;
		}

		/// <summary>
		/// Only the max-X corner on the max-Y edge is rounded, leaving the corner on the left side
		/// square.
		/// </summary>
		NSBezierPath GetFlatBottomLeftPath(CGRect rect)
		{
			var radius = 10;
			var smallerRect = rect.Inset(radius, radius);
			var p = new NSBezierPath();

			p.MoveTo(new CGPoint(rect.GetMinX(), rect.GetMaxY()));
			p.AppendPathWithArc(new CGPoint(smallerRect.GetMaxX(), smallerRect.GetMaxY()), radius, 90, 360, clockwise: true);
			p.LineTo(new CGPoint(rect.GetMaxX(), rect.GetMinY()));
			p.LineTo(new CGPoint(rect.GetMinX(), rect.GetMinY()));
			p.ClosePath();

			p.LineCapStyle=NSLineCapStyle.Square;

			return p;
		}

		/// <summary>
		/// Only the min-X corner on the max-Y edge is rounded.
		/// </summary>
		NSBezierPath GetFlatBottomRightPath(CGRect rect)
		{
			var radius = 10;
			var smallerRect = rect.Inset(radius, radius);
			var p = new NSBezierPath();

			p.AppendPathWithArc(new CGPoint(smallerRect.GetMinX(), smallerRect.GetMaxY()), radius, 180, 90, clockwise: true);
			p.LineTo(new CGPoint(rect.GetMaxX(), rect.GetMaxY()));
			p.LineTo(new CGPoint(rect.GetMaxX(), rect.GetMinY()));
			p.LineTo(new CGPoint(rect.GetMinX(), rect.GetMinY()));
			p.ClosePath();

			p.LineCapStyle=NSLineCapStyle.Square;

			return p;
		}

		/// <summary>
		/// Each NSBezierPath element is copied into a new CGPath in order. Arcs are stored by
		/// NSBezierPath as cubic curves, so they arrive here as CurveTo elements with three points.
		/// </summary>
		static CGPath ToCGPath(NSBezierPath nsPath)
		{
			var cgPath = new CGPath();

			CGPoint[] points = null;

			for (nint i = 0; i < nsPath.ElementCount; i++)
			{
				var pathElement = nsPath.ElementAt(i, out points);
				// Only MoveTo, LineTo, CurveTo and ClosePath are mapped; any other element kind
				// adds nothing to the CGPath.
				switch (pathElement)
				{
					case NSBezierPathElement.MoveTo:
						cgPath.MoveToPoint(points[0]);
						break;

					case NSBezierPathElement.LineTo:
						cgPath.AddLineToPoint(points[0]);
						break;

					case NSBezierPathElement.CurveTo:
						cgPath.AddCurveToPoint(points[0], points[1], points[2]);
						break;

					case NSBezierPathElement.ClosePath: // Ignore all other types
						cgPath.CloseSubpath();
						break;
				}
			}

			return cgPath;
		}
	}
}
