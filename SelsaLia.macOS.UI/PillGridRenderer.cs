/*
 * Draws a gradient background, clipped to a pill shape, behind the native view of a PillGrid on
 * macOS. Property-change notifications drive the drawing: "RenderPill" sizes the pill to the
 * window's frame width and "RenderMacroPill" sizes it to the element's WidthRequest, and both use
 * HeightRequest for the height. MakeGradientLayer picks a path builder from the Near flags of the
 * page two levels up, converts the path through ToCGPath and uses it to mask a four-stop gradient
 * layer. The renderer keeps the layer it last added and swaps it on each redraw.
 */
using System;
using System.ComponentModel;

using CoreGraphics;
using CoreAnimation;
using AppKit;

using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;

using SelsaLia.macOS.UI;
using SelsaLia.Core.UI;
using Foundation;

[assembly: Xamarin.Forms.ExportRenderer(typeof(SelsaLia.Core.UI.Layouts.PillGrid), typeof(SelsaLia.macOS.UI.PillGridRenderer))]
namespace SelsaLia.macOS.UI
{
	public class PillGridRenderer : ViewRenderer
	{
		/// <summary>
		/// This is the last gradient layer inserted, so a redraw can replace that sublayer instead
		/// of stacking a new one above it.
		/// </summary>
		private CAGradientLayer _currentLayer;

		protected override void OnElementChanged(ElementChangedEventArgs<View> e)
		{
			base.OnElementChanged(e);
		}

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);

			if (e.PropertyName == "RenderPill") {
				var layer = this.MakeGradientLayer();
				// An NSView has no backing layer until WantsLayer is set, so this must come before
				// NativeView.Layer is used.
				this.NativeView.WantsLayer = true;
				 
				// The first render inserts at index 0, below any existing sublayers; later renders
				// replace the previous gradient in place and keep its position.
				if (_currentLayer != null)
					this.NativeView.Layer.ReplaceSublayer(_currentLayer, layer);
				else
					this.NativeView.Layer.InsertSublayer (layer,0);
				
				_currentLayer = layer;
			}
			else if(e.PropertyName == "RenderMacroPill") 
			{
				var macroGridElement = this.Element;
				var width = macroGridElement.WidthRequest;
				// Unlike RenderPill, the width comes from the element's WidthRequest, a double
				// narrowed to float here.
				var layer = this.MakeGradientLayer(( float )width);
				this.NativeView.WantsLayer = true;
				 
				if (_currentLayer != null)
					this.NativeView.Layer.ReplaceSublayer(_currentLayer, layer);
				else
					this.NativeView.Layer.InsertSublayer (layer,0);
				
				_currentLayer = layer;
			}
		}


		/// <summary>
		/// CAShapeLayer needs a CGPath, so each NSBezierPath element is replayed onto a new one.
		/// CurveTo reads two control points and an end point. Arcs added with AppendPathWithArc
		/// come back as CurveTo elements, so these four cases cover every builder below.
		/// </summary>
		static CGPath ToCGPath(NSBezierPath nsPath)
		{
			var cgPath = new CGPath();
			CGPoint[] cgPoints = null;


			for (var i = 0; i < nsPath.ElementCount; i++)
			{
				var element = nsPath.ElementAt(i, out cgPoints);
				switch (element)
				{
					case NSBezierPathElement.MoveTo:
						cgPath.MoveToPoint(cgPoints [0]);
						break;
					case NSBezierPathElement.LineTo:
						cgPath.AddLineToPoint(cgPoints [0]);
						break;
					case NSBezierPathElement.CurveTo:
						cgPath.AddCurveToPoint(cgPoints [0], cgPoints [1], cgPoints [2]);
						break;
					case NSBezierPathElement.ClosePath:
						cgPath.CloseSubpath();
						break;
				}
			}

			return cgPath;
		}

		/// <summary>
		/// Rounds the two corners at minimum x and leaves both corners at maximum x square. The
		/// arcs are centred on the rectangle inset by radius, so each arc touches two edges.
		/// Example: rectangle 0,0,200,40 with radius 10 gives an inset of 10,10,180,20, so the arc
		/// centres are (10,10) and (10,30).
		/// </summary>
		NSBezierPath GetFlatRightPath(CGRect rectangleRect, nfloat radius)
		{
			var innerRect = rectangleRect.Inset (radius, radius);

			var path = new NSBezierPath ();
			path.MoveTo (new CGPoint (rectangleRect.GetMinX(), rectangleRect.GetMinY()));
			path.AppendPathWithArc (new CGPoint(innerRect.GetMinX(),innerRect.GetMinY()), radius, 180, 270);
			path.LineTo (new CGPoint (rectangleRect.GetMaxX (), rectangleRect.GetMinY ()));
			path.LineTo (new CGPoint (rectangleRect.GetMaxX (), rectangleRect.GetMaxY ()));
			path.AppendPathWithArc (new CGPoint(innerRect.GetMinX(),innerRect.GetMaxY()), radius, 90, 180);
			path.ClosePath ();
			path.LineCapStyle = NSLineCapStyle.Square;

			return path;
		}

		/// <summary>
		/// Rounds the two corners at minimum y, going clockwise from 360 to 270 and then from 270
		/// to 180, and closes with straight lines along the maximum-y edge.
		/// </summary>
		NSBezierPath GetFlatTopPath(CGRect rect) 
		{
			var innerRect = rect.Inset (10, 10);

			NSBezierPath path = new NSBezierPath ();
			path.AppendPathWithArc (new CGPoint(innerRect.GetMaxX(), innerRect.GetMinY()), 10, 360, 270, true);
			path.AppendPathWithArc (new CGPoint(innerRect.GetMinX(), innerRect.GetMinY()), 10, 270, 180, true);
			path.LineTo (new CGPoint (rect.GetMinX (), rect.GetMaxY ()));
			path.LineTo (new CGPoint (rect.GetMaxX (), rect.GetMaxY ()));
			path.ClosePath ();
			path.LineCapStyle = NSLineCapStyle.Square;

			return path;
		}

		/// <summary>
		/// Rounds only the corner at minimum x and minimum y and draws the other three as straight
		/// lines. The other single-corner builders follow the same pattern, each with a different
		/// rounded corner.
		/// </summary>
		NSBezierPath GetTopRightCornerPath(CGRect rect) 
		{
			NSBezierPath path = new NSBezierPath();
			CGRect innerRect = rect.Inset(10f, 10f);
			path.AppendPathWithArc(new CGPoint(innerRect.GetMinX(),innerRect.GetMinY()), 10f, 270f, 180f, true);
			path.LineTo(new CGPoint(rect.GetMinX(),rect.GetMaxY()));
			path.LineTo(new CGPoint(rect.GetMaxX(),rect.GetMaxY()));
			path.LineTo(new CGPoint(rect.GetMaxX(),rect.GetMinY()));
			path.ClosePath();
			path.LineCapStyle = NSLineCapStyle.Square;

			return path;
		}

		NSBezierPath GetBottomRightCornerPath(CGRect rect) 
		{
			NSBezierPath path = new NSBezierPath();
			CGRect innerRect = rect.Inset(10f, 10f);
			path.AppendPathWithArc(new CGPoint(innerRect.GetMinX(),innerRect.GetMaxY()), 10f, 180f, 90f, true);
			path.LineTo(new CGPoint(rect.GetMaxX(),rect.GetMaxY()));
			path.LineTo(new CGPoint(rect.GetMaxX(),rect.GetMinY()));
			path.LineTo(new CGPoint(rect.GetMinX(),rect.GetMinY()));
			path.ClosePath();
			path.LineCapStyle = NSLineCapStyle.Square;

			return path;
		}

		NSBezierPath GetFlatBottomPath(CGRect rect ) 
		{
			CGRect innerRect = rect.Inset(10f, 10f);
			NSBezierPath path = new NSBezierPath();
			path.AppendPathWithArc(new CGPoint(innerRect.GetMinX(),innerRect.GetMaxY()), 10f, 180f, 90f, true);
			path.AppendPathWithArc(new CGPoint(innerRect.GetMaxX(), innerRect.GetMaxY()), 10f, 90f, 360f, true);
			path.LineTo(new CGPoint(rect.GetMaxX(),rect.GetMinY()));
			path.LineTo(new CGPoint(rect.GetMinX(), rect.GetMinY ()));
			path.ClosePath();
			path.LineCapStyle = NSLineCapStyle.Square;

			return path;
		}

		NSBezierPath GetBottomLeftCornerPath(CGRect rect) 
		{
			CGRect innerRect = rect.Inset(10f, 10f);
			NSBezierPath path = new NSBezierPath();
			path.AppendPathWithArc(new CGPoint(innerRect.GetMaxX(),innerRect.GetMaxY()), 10f, 90f, 360f, true);
			path.LineTo(new CGPoint(rect.GetMaxX(),rect.GetMinY()));
			path.LineTo(new CGPoint(rect.GetMinX(),rect.GetMinY()));
			path.LineTo(new CGPoint(rect.GetMinX(),rect.GetMaxY()));
			path.ClosePath();
			path.LineCapStyle = NSLineCapStyle.Square;

			return path;
		}

		NSBezierPath GetFlatLeftPath(CGRect rect) 
		{
			CGRect innerRect = rect.Inset(10f, 10f);
			NSBezierPath path = new NSBezierPath();
			path.AppendPathWithArc(new CGPoint(innerRect.GetMaxX(), innerRect.GetMaxY()), 10f, 90f, 360f, true);
			path.AppendPathWithArc(new CGPoint(innerRect.GetMaxX(), innerRect.GetMinY()), 10f, 360f, 270f, true);
			path.LineTo(new CGPoint(rect.GetMinX(),rect.GetMinY()));
			path.LineTo(new CGPoint(rect.GetMinX(),rect.GetMaxY()));
			path.ClosePath();
			path.LineCapStyle = NSLineCapStyle.Square;

			return path;
		}

		NSBezierPath GetTopLeftCornerPath(CGRect rect) 
		{
			CGRect innerRect = rect.Inset(10f, 10f);
			NSBezierPath path = new NSBezierPath();
			path.AppendPathWithArc(new CGPoint(innerRect.GetMaxX(),innerRect.GetMinY()), 10f, 360f, 270f, true);
			path.LineTo(new CGPoint(rect.GetMinX(),rect.GetMinY()));
			path.LineTo(new CGPoint(rect.GetMinX(),rect.GetMaxY()));
			path.LineTo(new CGPoint(rect.GetMaxX(),rect.GetMaxY()));
			path.ClosePath();
			path.LineCapStyle = NSLineCapStyle.Square;
			return path;
		}

		/// <summary>
		/// Height comes from HeightRequest, while x and y are always 0.
		/// </summary>
		CAGradientLayer MakeGradientLayer(float? width = null)
		{
			// Assumes the element sits exactly two levels below a SelsaLia_Core_UIPage; any
			// other nesting makes this cast throw.
			var page = (SelsaLia_Core_UIPage) Element.Parent.Parent;
			nfloat x = 0;
			double y = 0;
			var h = this.Element.HeightRequest;
			// RenderPill passes no width, so the pill spans the full window frame width; the
			// native view must already be in a window.
			var w = width ?? this.NativeView.Window.Frame.Width;
			var rectangle = new CGRect(x,y, w, h);
			NSBezierPath path;

			// Corner cases are tested before single edges, so a page near the top and the right
			// gets the single-corner path even if other flags are also set. With no flag set, all
			// four corners are rounded with radius 10.
			if (page.NearTop && page.NearRight) {
				path = GetTopRightCornerPath (rectangle);
			} else if (page.NearBottom && page.NearRight) {
				path = GetBottomRightCornerPath (rectangle);
			} else if (page.NearBottom && page.NearLeft) {
				path = GetBottomLeftCornerPath (rectangle);
			} else if (page.NearTop && page.NearLeft) {
				path = GetTopLeftCornerPath (rectangle);
			} else if (page.NearRight) {
				path = GetFlatRightPath (rectangle, 10);
			} else if (page.NearTop) {
				path = GetFlatTopPath (rectangle);
			} else if (page.NearBottom) {
				path = GetFlatBottomPath (rectangle);
			} else if (page.NearLeft) {
				path = GetFlatLeftPath (rectangle);
			} else {
				path = NSBezierPath.FromRoundedRect (rectangle, 10, 10);
			}

			var maskLayer = new CAShapeLayer {
				NeedsDisplayOnBoundsChange = true,
				Path = ToCGPath(path),
				BackgroundColor = NSColor.Clear.CGColor,
				Frame = new CGRect(rectangle.X,rectangle.Y, rectangle.Width, rectangle.Height)
			};

			// Each location pairs with the colour at the same index: solid black up to 0.06, light
			// grey by 0.1, darker grey by 0.17 and white at 1.0.
			var gradientLayer = new CAGradientLayer {
				NeedsDisplayOnBoundsChange = true,
				Mask = maskLayer,
				Colors = new CGColor[] {
					NSColor.FromRgb (0, 0, 0).CGColor,
					NSColor.FromRgb (219,219,219).CGColor,
					NSColor.FromRgb (185,185,185).CGColor,
					NSColor.FromRgb (255,255,255).CGColor
				},
				Locations = new NSNumber[] {
					(NSNumber)0.06,
					(NSNumber)0.1,
					(NSNumber)0.17,
					(NSNumber)1.0
				}
			};
			gradientLayer.Frame = rectangle;

			return gradientLayer;
		}

	}
}
