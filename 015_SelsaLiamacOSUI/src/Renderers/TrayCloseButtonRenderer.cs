/*
 * Styles a Xamarin.Forms button as a flat, transparent close button for the tray, with a gray
 * hover highlight and a layer mask whose rounded corners follow where the tray sits. On element
 * change it strips the bezel and border and forwards native activation to the element's click
 * handling. Each property change then adds one hover tracking area once the button has a size. It
 * also reads TrayIsAbove, NearRight and NearLeft from the page three parents up and replaces the
 * mask with one of six paths. All paths round corners with a 10-point radius and keep the rest of
 * the outline square.
 */
using System;
using CoreAnimation;
using CoreGraphics;
using AppKit;
using Foundation;
using SelsaLia.Core.UI;
using SelsaLia.macOS.Lib.UI;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;
using static CoreGraphics.CGPath;

namespace SelsaLia.macOS.UI.Renderers
{
    public class TrayCloseButtonRenderer : MacButtonRenderer
    {
        /// <summary>
        /// Receives the tracking-area events in place of the button and switches the cell
        /// background between mid gray and clear.
        /// </summary>
        class TrayButtonResponder : NSResponder
        {
            NSButton _nsButton;

            public TrayButtonResponder(NSButton button)
            {
                _nsButton = button;
            }

            public override void MouseEntered(NSEvent theEvent)
            {
                base.MouseEntered(theEvent);
                _nsButton.Cell.BackgroundColor = NSColor.FromRgb(130, 130, 130);
            }

            public override void MouseExited(NSEvent theEvent)
            {
                base.MouseExited(theEvent);
                _nsButton.Cell.BackgroundColor = NSColor.Clear;
            }
        }

        /// <summary>
        /// Kept in a field so the responder stays referenced for as long as the renderer; it
        /// receives the tracking area's hover events.
        /// </summary>
        TrayButtonResponder _responder;

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);
            // Without a new element and a native button, nothing below can be configured.
            if (e.NewElement is null || Control is null)
                return;

            _responder = new TrayButtonResponder(Control);
            Control.Activated += OnButtonActivated;
            Control.Cell.BackgroundColor = NSColor.Clear;
            Control.Cell.Bezeled = false;
            Control.Cell.Bordered = false;
            Control.WantsLayer = true;
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (Element is null || Control is null)
                return;
            
            // Added once, after layout gives the element a size above 1x1; the area covers the
            // laid-out Width and Height.
            if (Element.Width > 1 && Element.Height > 1 && Control.TrackingAreas().Length == 0)
            {
                var trackingArea = new NSTrackingArea(
                    new CGRect(
                        Control.Frame.X,
                        Control.Frame.Y,
                        Element.Width,
                        Element.Height),
                    NSTrackingAreaOptions.MouseEnteredAndExited |
                    NSTrackingAreaOptions.ActiveAlways,
                    _responder,
                    null);
                Control.AddTrackingArea(trackingArea);
            }
            // The button must sit exactly three levels below a SelsaLia_Core_UIPage; in any other
            // tree this cast, or a null Parent, throws.
            var page = (SelsaLia_Core_UIPage)Element.Parent.Parent.Parent;
            var rect = new CGRect(
                Control.Frame.X,
                Control.Frame.Y,
                Element.Width,
                Element.Height);

            //Magic numbers used in these paths align with the Tray's border radius
            NSBezierPath path;
            // TrayIsAbove false rounds corners on the maxY edge and true on the y = 0 edge.
            // NearRight is tested before NearLeft, so if both are set, the flat-right shape wins
            // and only the left corner is rounded.
            if (!page.TrayIsAbove)
            {
                if (page.NearRight)
                {
                    path = GetFlatRightPath(rect);
                }
                else if (page.NearLeft)
                {
                    path = GetFlatLeftPath(rect);
                }
                else
                {
                    path = GetRoundedBottomPath(rect);
                }
            }
            else
            {
                if (page.NearRight)
                {
                    path = GetFlatRightAbovePath(rect);
                }
                else if (page.NearLeft)
                {
                    path = GetFlatLeftAbovePath(rect);
                }
                else
                {
                    path = GetRoundedTopPath(rect);
                }
            }

            Control.WantsLayer = true;
            // The mask is rebuilt on every property change, so it follows size and placement
            // updates.
            Control.Layer.Mask = new CAShapeLayer
            {
                Path = path.ToCGPath(),
            };
        }

        /// <summary>
        /// Native activation is forwarded to IButtonController.SendClicked, which raises the
        /// element's click handling.
        /// </summary>
        private void OnButtonActivated(object sender, EventArgs eventArgs)
        {
            ((IButtonController)(this.Element))?.SendClicked();
        }


        /// <summary>
        /// Square along y = 0 and rounded at both maxY corners; for a 40 by 30 rect at the origin,
        /// the arcs are centered at (30, 20) and (10, 20).
        /// </summary>
        NSBezierPath GetRoundedBottomPath(CGRect rect)
        {
            var path = new NSBezierPath();
            path.MoveTo(new CGPoint(0, 0));
            path.LineTo(new CGPoint(rect.GetMaxX(), 0));
            path.AppendPathWithArc(new CGPoint(rect.GetMaxX() - 10, rect.GetMaxY() - 10), 10, 360, 90);
            path.AppendPathWithArc(new CGPoint(10, rect.GetMaxY() - 10), 10, 90, 180);
            path.ClosePath();
            path.LineCapStyle = NSLineCapStyle.Round;
            return path;
        }

        /// <summary>
        /// The clockwise arc from 180 to 90 degrees rounds only the corner at (0, maxY); the right
        /// side stays square.
        /// </summary>
        NSBezierPath GetFlatRightPath(CGRect rect)
        {
            var path = new NSBezierPath();
            path.AppendPathWithArc(new CGPoint(10, rect.GetMaxY() - 10), 10, 180, 90, true);
            path.LineTo(new CGPoint(rect.GetMaxX(), rect.GetMaxY()));
            path.LineTo(new CGPoint(rect.GetMaxX(), 0));
            path.LineTo(new CGPoint(0, 0));
            path.ClosePath();
            path.LineCapStyle = NSLineCapStyle.Round;
            return path;
        }

        /// <summary>
        /// The counterclockwise arc from 0 to 90 degrees rounds only the corner at (maxX, maxY).
        /// </summary>
        NSBezierPath GetFlatLeftPath(CGRect rect)
        {
            var path = new NSBezierPath();
            path.AppendPathWithArc(new CGPoint(rect.GetMaxX() - 10, rect.GetMaxY() - 10), 10, 360, 90);
            path.LineTo(new CGPoint(0, rect.GetMaxY()));
            path.LineTo(new CGPoint(0, 0));
            path.LineTo(new CGPoint(rect.GetMaxX(), 0));
            path.ClosePath();
            path.LineCapStyle = NSLineCapStyle.Round;
            return path;
        }

        /// <summary>
        /// Rounds both corners on the y = 0 edge and keeps the maxY edge square.
        /// </summary>
        NSBezierPath GetRoundedTopPath(CGRect rect)
        {
            var path = new NSBezierPath();
            path.AppendPathWithArc(new CGPoint(10, 10), 10, 180, 270);
            path.AppendPathWithArc(new CGPoint(rect.GetMaxX() - 10, 10), 10, 270, 360);
            path.LineTo(new CGPoint(rect.GetMaxX(), rect.GetMaxY()));
            path.LineTo(new CGPoint(0, rect.GetMaxY()));
            path.ClosePath();
            path.LineCapStyle = NSLineCapStyle.Round;
            return path;
        }

        /// <summary>
        /// Rounds only the corner at (0, 0).
        /// </summary>
        NSBezierPath GetFlatRightAbovePath(CGRect rect)
        {
            var path = new NSBezierPath();
            path.AppendPathWithArc(new CGPoint(10, 10), 10, 180, 270);
            path.LineTo(new CGPoint(rect.GetMaxX(), 0));
            path.LineTo(new CGPoint(rect.GetMaxX(), rect.GetMaxY()));
            path.LineTo(new CGPoint(0, rect.GetMaxY()));
            path.ClosePath();
            path.LineCapStyle = NSLineCapStyle.Round;
            return path;
        }

        /// <summary>
        /// The clockwise arc from 360 to 270 degrees rounds only the corner at (maxX, 0).
        /// </summary>
        NSBezierPath GetFlatLeftAbovePath(CGRect rect)
        {
            var path = new NSBezierPath();
            path.AppendPathWithArc(new CGPoint(rect.GetMaxX() - 10, 10), 10, 360, 270, true);
            path.LineTo(new CGPoint(0, 0));
            path.LineTo(new CGPoint(0, rect.GetMaxY()));
            path.LineTo(new CGPoint(rect.GetMaxX(), rect.GetMaxY()));
            path.ClosePath();
            path.LineCapStyle = NSLineCapStyle.Round;
            return path;
        }
    }
}
