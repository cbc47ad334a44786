/*
 * OnElementChanged creates the hover responder and strips the native button's chrome. Each later
 * property change adds a mouse tracking area once the button has a real size, then rebuilds the
 * layer mask. One of six path builders produces the mask, chosen by the root page's TrayIsAbove,
 * NearRight and NearLeft values. When the tray is not above, the rounded corners are on the maxY
 * side; when it is above, they are on the y 0 side. With NearRight or NearLeft set, only one of
 * those two corners is rounded. All corners use radius 10.
 */
using System;
using System.ComponentModel;
using Foundation;
using SelsaLia.Core.UI;
using SelsaLia.macOS.Lib.UI;
using SelsaLia.macOS.UI.Renderers;
using AppKit;
using CoreAnimation;
using CoreGraphics;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;

[assembly: ExportRenderer(typeof(SelsaLia.Core.UI.Element.TrayCloseButton), typeof(TrayCloseButtonRenderer))]
namespace SelsaLia.macOS.UI.Renderers
{
	/// <summary>
	/// Renderer for the tray's close button (TrayCloseButton): gives it a flat, borderless look, a grey hover highlight
	/// and a layer mask whose shape follows where the tray sits relative to the screen edges.
	/// </summary>
	public class TrayCloseButtonRenderer : ButtonRenderer
	{
		/// <summary>
		/// Owns the tracking area, so AppKit sends it the mouse enter and exit events; it tints the
		/// button cell's background on enter and clears it on exit.
		/// </summary>
		private class TrayButtonResponder : NSResponder
		{

			NSButton _nsButton;

			public TrayButtonResponder (NSButton button)
			{
				_nsButton = button;

			}

			public override void MouseEntered (NSEvent theEvent)
			{
				base.MouseEntered (theEvent);
				_nsButton.Cell.BackgroundColor = NSColor.FromRgb (130, 130, 130);
			}

			public override void MouseExited (NSEvent theEvent)
			{
				base.MouseExited (theEvent);
				_nsButton.Cell.BackgroundColor = NSColor.Clear;
			}
		}

		private TrayButtonResponder _responder;

		protected override void OnElementChanged (Xamarin.Forms.Platform.MacOS.ElementChangedEventArgs<Xamarin.Forms.Button> e)
		{
			base.OnElementChanged (e);
			_responder = new TrayButtonResponder (Control);

			// The base renderer already sends Clicked when the native button is activated.
			// Clearing the background and dropping bezel and border leaves only the hover tint and
			// the mask shape visible.
			Control.Cell.BackgroundColor = NSColor.Clear;
			Control.Cell.Bezeled = false;
			Control.Cell.Bordered = false;
			Control.WantsLayer = true;
		}

		protected override void OnElementPropertyChanged (object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged (sender, e);

			NSBezierPath bezierPath;

			// This runs on every property change, so the checks add at most one tracking area, and
			// only once layout has given the element a size above 1 in both dimensions.
			if (Element.Width > 1 && Element.Height > 1 && Control.TrackingAreas ().Length == 0) {
				var trackingArea = new NSTrackingArea (
					new CGRect ((nfloat)Control.Frame.X, (nfloat)Control.Frame.Y, (nfloat)Element.Width, (nfloat)Element.Height),
					NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveAlways,
					_responder,
					null);
				Control.AddTrackingArea (trackingArea);
			}

			// Precondition: the button sits exactly three parents below a SelsaLia_Core_UIPage;
			// any other tree makes this cast throw.
			var rootView = (SelsaLia_Core_UIPage)Element.Parent.Parent.Parent;

			CGRect buttonFrame = new CGRect ((nfloat)Control.Frame.X, (nfloat)Control.Frame.Y, (nfloat)Element.Width, (nfloat)Element.Height);

			if (!rootView.TrayIsAbove) {
				// NearRight is tested before NearLeft, so it wins when both are set.
				if (rootView.NearRight) {
					bezierPath = GetFlatRightPath (buttonFrame);
				} else if (rootView.NearLeft) {
					bezierPath = GetFlatLeftPath (buttonFrame);
				} else {
					bezierPath = GetRoundedBottomPath (buttonFrame);	
				}
			} else {
				if (rootView.NearRight) {
					bezierPath = GetFlatRightAbovePath (buttonFrame);
				} else if (rootView.NearLeft) {
					bezierPath = GetFlatLeftAbovePath (buttonFrame);
				} else {
					bezierPath = GetRoundedTopPath (buttonFrame);
				}
			}


			Control.WantsLayer = true;
			// A new mask replaces the old one on each property change, so changes to size or to
			// the page's position flags show up on the next notification.
			Control.Layer.Mask = new CAShapeLayer {
				Path = bezierPath.ToCGPath ()
			};

		}

		private NSBezierPath GetRoundedBottomPath (CGRect rect)
		{
			var trayPath = new NSBezierPath ();
			trayPath.MoveTo (new CGPoint (0, 0));
			trayPath.LineTo (new CGPoint (rect.GetMaxX (), 0));
			// Rounds only the two maxY corners. For a 40 by 30 frame the path runs (0,0) to
			// (40,0), arcs about (30,20) from (40,20) to (30,30), lines to (10,30), arcs about
			// (10,20) to (0,20), and closes to (0,0).
			trayPath.AppendPathWithArc (new CGPoint (rect.GetMaxX () - 10, rect.GetMaxY () - 10), 10, 360, 90, false);
			trayPath.AppendPathWithArc (new CGPoint (10, rect.GetMaxY () - 10), 10, 90, 180, false);
			trayPath.ClosePath ();
			trayPath.LineCapStyle = NSLineCapStyle.Square;

			return trayPath;
		}

		private NSBezierPath GetFlatRightPath (CGRect rect)
		{
			var trayPath = new NSBezierPath ();
			// Clockwise from 180 to 90 is a quarter turn around (10, maxY-10); counterclockwise
			// would sweep 270 degrees. Only the corner at x 0, maxY is rounded.
			trayPath.AppendPathWithArc (new CGPoint (10, rect.GetMaxY () - 10), 10, 180, 90, true);
			trayPath.LineTo (new CGPoint (rect.GetMaxX (), rect.GetMaxY ()));
			trayPath.LineTo (new CGPoint (rect.GetMaxX (), 0));
			trayPath.LineTo (new CGPoint (0, 0));
			trayPath.ClosePath ();
			trayPath.LineCapStyle = NSLineCapStyle.Square;

			return trayPath;
		}

		private NSBezierPath GetFlatLeftPath (CGRect rect)
		{
			var trayPath = new NSBezierPath ();
			// Only the corner at maxX, maxY is rounded; the other three are square.
			trayPath.AppendPathWithArc (new CGPoint (rect.GetMaxX () - 10, rect.GetMaxY () - 10), 10, 360, 90);
			trayPath.LineTo (new CGPoint (0, rect.GetMaxY ()));
			trayPath.LineTo (new CGPoint (0, 0));
			trayPath.LineTo (new CGPoint (rect.GetMaxX (), 0));
			trayPath.ClosePath ();
			trayPath.LineCapStyle = NSLineCapStyle.Square;

			return trayPath;
		}

		private NSBezierPath GetRoundedTopPath (CGRect rect)
		{
			var trayPath = new NSBezierPath ();
			// Rounds the two y 0 corners and leaves the maxY side square.
			trayPath.AppendPathWithArc (new CGPoint (10, 10), 10, 180, 270);
			trayPath.AppendPathWithArc (new CGPoint (rect.GetMaxX () - 10, 10), 10, 270, 360);
			trayPath.LineTo (new CGPoint (rect.GetMaxX (), rect.GetMaxY ()));
			trayPath.LineTo (new CGPoint (0, rect.GetMaxY ()));
			trayPath.ClosePath ();
			trayPath.LineCapStyle = NSLineCapStyle.Square;

			return trayPath;
		}

		private NSBezierPath GetFlatRightAbovePath (CGRect rect)
		{
			var trayPath = new NSBezierPath ();
			// Only the corner at the origin is rounded.
			trayPath.AppendPathWithArc (new CGPoint (10, 10), 10, 180, 270);
			trayPath.LineTo (new CGPoint (rect.GetMaxX (), 0));
			trayPath.LineTo (new CGPoint (rect.GetMaxX (), rect.GetMaxY ()));
			trayPath.LineTo (new CGPoint (0, rect.GetMaxY ()));
			trayPath.ClosePath ();
			trayPath.LineCapStyle = NSLineCapStyle.Square;

			return trayPath;
		}

		private NSBezierPath GetFlatLeftAbovePath (CGRect rect)
		{
			var trayPath = new NSBezierPath ();
			// Clockwise from 360 to 270 is a quarter turn, so only the corner at maxX, y 0 is
			// rounded.
			trayPath.AppendPathWithArc (new CGPoint (rect.GetMaxX () - 10, 10), 10, 360, 270, true);
			trayPath.LineTo (new CGPoint (0, 0));
			trayPath.LineTo (new CGPoint (0, rect.GetMaxY ()));
			trayPath.LineTo (new CGPoint (rect.GetMaxX (), rect.GetMaxY ()));
			trayPath.ClosePath ();
			trayPath.LineCapStyle = NSLineCapStyle.Square;

			return trayPath;
		}
	}
}
