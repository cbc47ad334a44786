/*
 * Styles the tray-open button with a gray gradient clipped to a rounded shape. The shape and size
 * depend on the button's Grid row and on whether the page reports NearLeft or NearRight. Work
 * starts only when a "Render" property change arrives: MakeGradient sets the element's margin and
 * width, picks one of six path builders for the current frame and converts the path with ToCGPath
 * for the gradient's mask.
 */
using System.ComponentModel;
using AppKit;
using CoreAnimation;
using CoreGraphics;
using Xamarin.Forms.Platform.MacOS;
using XCB = Xamarin.Forms.Button;
using Xamarin.Forms;
using SelsaLia.Core.UI;
using Foundation;

[assembly: Xamarin.Forms.ExportRenderer(typeof(SelsaLia.Core.UI.Element.TrayOpenButton), typeof(SelsaLia.macOS.UI.Renderers.TrayOpenButtonRenderer))]
namespace SelsaLia.macOS.UI.Renderers
{
	public class TrayOpenButtonRenderer : ButtonRenderer
	{
		protected override void OnElementChanged(ElementChangedEventArgs<XCB> e)
		{
			base.OnElementChanged(e);
		}
		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged(sender, e);

			// A new root layer replaces the control's layer, so gradients from earlier "Render"
			// passes are dropped. ZPosition -1 places it behind sibling layers.
			if (e.PropertyName == "Render") {
				var gradient = MakeGradient();
				Control.Cell.BackgroundColor = NSColor.Clear;
				Control.WantsLayer = true;
				Control.Layer = new CALayer();
				Control.Layer.AddSublayer(gradient);
				Control.Layer.ZPosition = -1;
			}
		}

		CAGradientLayer MakeGradient()
		{
			var colors = new CGColor[] {
				NSColor.FromRgb(95, 95, 95).CGColor,
				NSColor.FromRgb(61, 61, 61).CGColor,
			};

			// Assumes the button sits exactly two levels below a SelsaLia_Core_UIPage; any
			// other nesting makes this cast fail.
			var basePage = (SelsaLia_Core_UIPage)Element.Parent.Parent;
			CGPath path;
			// Row 0 uses the FlatBottom paths and any other row uses the FlatTop paths. Each
			// branch keeps the same horizontal span: 195 wide with a 15 margin on one side, or 180
			// with 15 on both, is 210 either way.
			if (Grid.GetRow(Element) == 0) {
				if (basePage.NearLeft) {
					Element.Margin = new Thickness(0, 0, 15, 0);
					Element.WidthRequest = 195;
					path = ToCGPath(GetFlatBottomLeftPath(Control.Frame));
				} else if (basePage.NearRight) {
					Element.Margin = new Thickness(15, 0, 0, 0);
					Element.WidthRequest = 195;
					path = ToCGPath(GetFlatBottomRightPath(Control.Frame));
				} else {
					Element.Margin = new Thickness(15, 0, 15, 0);
					Element.WidthRequest = 180;
					path = ToCGPath(GetFlatBottomPath(Control.Frame));
				}
			} else if (basePage.NearLeft) {
				Element.Margin = new Thickness(0, 0, 15, 0);
				Element.WidthRequest = 195;
				path = ToCGPath(GetFlatTopLeftPath(Control.Frame));
			} else if (basePage.NearRight) {
				Element.Margin = new Thickness(15, 0, 0, 0);
				Element.WidthRequest = 195;
				path = ToCGPath(GetFlatTopRightPath(Control.Frame));
			} else {
				Element.Margin = new Thickness(15, 0, 15, 0);
				Element.WidthRequest = 180;
				path = ToCGPath(GetFlatTopPath(Control.Frame));
			}

			// The mask uses the frame read at this point, before the new margin and width have
			// been laid out.
			var maskLayer = new CAShapeLayer()
			{
				NeedsDisplayOnBoundsChange = true,
				Path = path,
				BackgroundColor = NSColor.Clear.CGColor,
				Frame = Control.Frame
			};
			// Locations 0 and 0.591 make the color change from the lighter to the darker gray over
			// the first 59.1% of the layer; the rest stays the darker gray.
			CAGradientLayer gradient = new CAGradientLayer()
			{
				Mask = maskLayer,
				NeedsDisplayOnBoundsChange = true,
				Colors = colors,
				Locations = new NSNumber[] { 0.000, 0.591 },
				Frame = Control.Frame
			};

			return gradient;
		}

		NSBezierPath GetFlatTopPath(CGRect rectangleRect)
		{
			var rectanglePath = new NSBezierPath();
			rectanglePath.MoveTo(new CGPoint(rectangleRect.GetMinX(), rectangleRect.GetMinY()));
			rectanglePath.LineTo(new CGPoint(rectangleRect.GetMaxX(), rectangleRect.GetMinY()));
			// Arcs run counterclockwise from 360 to 90 degrees and from 90 to 180 degrees with a
			// radius of 10, which rounds the corners on the MaxY side.
			rectanglePath.AppendPathWithArc(new CGPoint(rectangleRect.GetMaxX() - 10, //  X
				rectangleRect.GetMaxY() - 10),                                        //  Y
			                                10,                                       //  radius
			                                360, // startAngle
			                                90, //  endAngle
			                                false
			               );  //  clockwise

			rectanglePath.AppendPathWithArc(new CGPoint(rectangleRect.GetMinX() + 10, //  X
			                                            rectangleRect.GetMaxY() - 10), //  Y
			                                10,                                       //  radius
			                                90, // startAngle
			                                180, //  endAngle
			                                false
			               );  //  clockwise

			rectanglePath.ClosePath();
			rectanglePath.LineCapStyle = NSLineCapStyle.Square;
			return rectanglePath;
		}

		/// <summary>
		/// Only the MaxX/MaxY corner is rounded: from (MaxX,MinY) a line rises to (MaxX,MaxY-10),
		/// an arc turns to (MaxX-10,MaxY), then straight edges run to (MinX,MaxY), (MinX,MinY) and
		/// back.
		/// </summary>
		NSBezierPath GetFlatTopLeftPath(CGRect rect)
		{
			var rectanglePath = new NSBezierPath();

			rectanglePath.MoveTo(new CGPoint(rect.GetMaxX(), rect.GetMinY()));
			rectanglePath.AppendPathWithArc(new CGPoint(rect.GetMaxX() - 10, //  X
				rect.GetMaxY() - 10),                                             //  Y
			                                10,                               //  radius
			                                360, // startAngle
			                                90, //  endAngle
			                                false
			               );

			rectanglePath.LineTo(new CGPoint(rect.GetMinX(), rect.GetMaxY()));
			rectanglePath.LineTo(new CGPoint(rect.GetMinX(), rect.GetMinY()));
			rectanglePath.ClosePath();
			rectanglePath.LineCapStyle = NSLineCapStyle.Square;
			return rectanglePath;
		}

		/// <summary>
		/// Only the MinX/MaxY corner is rounded: the arc starts the path at (MinX+10,MaxY) and ends
		/// at (MinX,MaxY-10), then lines run to (MinX,MinY), (MaxX,MinY) and (MaxX,MaxY) before
		/// closing.
		/// </summary>
		NSBezierPath GetFlatTopRightPath(CGRect rect)
		{
			var rectanglePath = new NSBezierPath();

			rectanglePath.AppendPathWithArc(new CGPoint(rect.GetMinX() + 10, //  X
				rect.GetMaxY() - 10),                                         //  Y
			                                10,  //  radius
			                                90,  // startAngle
			                                180, //  endAngle
			                                false
			               );

			rectanglePath.LineTo(new CGPoint(rect.GetMinX(), rect.GetMinY()));
			rectanglePath.LineTo(new CGPoint(rect.GetMaxX(), rect.GetMinY()));
			rectanglePath.LineTo(new CGPoint(rect.GetMaxX(), rect.GetMaxY()));
			rectanglePath.ClosePath();
			rectanglePath.LineCapStyle = NSLineCapStyle.Square;
			return rectanglePath;
		}

		/// <summary>
		/// Both arcs are centered on the MaxY edge: the first runs from (MinX,MaxY) to
		/// (MinX+10,MaxY-10), a line joins it to (MaxX-10,MaxY-10), the second ends at (MaxX,MaxY),
		/// and closing returns to (MinX,MaxY).
		/// </summary>
		NSBezierPath GetFlatBottomPath(CGRect rect)
		{
			var rectanglePath = new NSBezierPath();
			rectanglePath.AppendPathWithArc(new CGPoint(rect.GetMinX() + 10,     //  X
				rect.GetMaxY()),                                                  //  Y
			                                10,                               //  radius
			                                180,// startAngle
			                                270, //  endAngle
			                                false
			               );  //  clockwise

			rectanglePath.AppendPathWithArc(new CGPoint(rect.GetMaxX() - 10,//  X
				rect.GetMaxY()), //  Y
			                                10, //  radius
			                                270, // startAngle
			                                360, //  endAngle
			                                false
			               );  //  clockwise

			rectanglePath.ClosePath();
			rectanglePath.LineCapStyle = NSLineCapStyle.Square;
			return rectanglePath;
		}

		/// <summary>
		/// The arc centered at (MaxX-10,MaxY) starts the path at (MaxX-10,MaxY-10) and ends at
		/// (MaxX,MaxY); lines then run to (MinX,MaxY) and (MinX,MinY) before closing.
		/// </summary>
		NSBezierPath GetFlatBottomLeftPath(CGRect rect)
		{
			var rectanglePath = new NSBezierPath();

			rectanglePath.AppendPathWithArc(new CGPoint(rect.GetMaxX() - 10, //  X
				rect.GetMaxY()),                  //  Y
			                                10,                               //  radius
			                                270, // startAngle
			                                360, //  endAngle
			                                false
			               );

			rectanglePath.LineTo(new CGPoint(rect.GetMinX(), rect.GetMaxY()));
			rectanglePath.LineTo(new CGPoint(rect.GetMinX(), rect.GetMinY()));
			rectanglePath.ClosePath();
			rectanglePath.LineCapStyle = NSLineCapStyle.Square;
			return rectanglePath;
		}

		/// <summary>
		/// The arc centered at (MinX+10,MaxY) starts the path at (MinX,MaxY) and ends at
		/// (MinX+10,MaxY-10); lines then run to (MaxX,MinY) and (MaxX,MaxY) before closing.
		/// </summary>
		NSBezierPath GetFlatBottomRightPath(CGRect rect)
		{
			var rectanglePath = new NSBezierPath();

			rectanglePath.AppendPathWithArc(new CGPoint(rect.GetMinX() + 10, //  X
				rect.GetMaxY()),                  //  Y
			                                10,                               //  radius
			                                180, // startAngle
			                                270, //  endAngle
			                                false
			               );

			rectanglePath.LineTo(new CGPoint(rect.GetMaxX(), rect.GetMinY()));
			rectanglePath.LineTo(new CGPoint(rect.GetMaxX(), rect.GetMaxY()));
			rectanglePath.ClosePath();
			rectanglePath.LineCapStyle = NSLineCapStyle.Square;
			return rectanglePath;
		}

		/// <summary>
		/// Copies each path element in order into a CGPath; cubic curves pass their two control
		/// points and end point.
		/// </summary>
		static CGPath ToCGPath(NSBezierPath nsPath)
		{
			var path = new CGPath();
			CGPoint[] points = null;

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
