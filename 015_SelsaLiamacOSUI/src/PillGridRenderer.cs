/*
 * Paints a native macOS view with a gradient clipped to a rounded outline, and chooses which
 * corners to round from where the element's page sits. When watched Forms properties change,
 * ApplyGradient asks MakeGradientLayer for a new layer. MakeGradientLayer sizes a rectangle, picks
 * a path builder from the NearTop/NearBottom/NearLeft/NearRight flags of the grandparent
 * SelsaLia_Core_UIPage, and turns that path into a CAShapeLayer mask over a CAGradientLayer.
 * ApplyGradient puts the result at the bottom of the native layer stack and swaps out the layer it
 * added last time.
 */
using System;
using System.Collections.Generic;
using AppKit;
using CoreAnimation;
using CoreGraphics;
using SelsaLia.Core.UI;
using SelsaLia.macOS.UI;
using Foundation;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;

namespace SelsaLia.macOS.UI
{
    public class PillGridRenderer : ViewRenderer
    {
        /// <summary>
        /// Layer last installed by ApplyGradient; null until the first successful build, after
        /// which new builds replace it instead of stacking.
        /// </summary>
        CALayer _currentLayer;

        protected override void OnElementChanged(ElementChangedEventArgs<View> e)
        {
            base.OnElementChanged(e);
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // A size change or RenderPill change rebuilds the layer at the native bounds width.
            if (e.PropertyName == "RenderPill" || e.PropertyName == "Width" || e.PropertyName == "Height")
            {
                ApplyGradient();
            }
            else if (e.PropertyName == "RenderMacroPill")
            {
                // RenderMacroPill forces WidthRequest as the width; a request below 1 goes through
                // the same fallbacks in MakeGradientLayer as a zero bounds width.
                var width = Element.WidthRequest;
                ApplyGradient((float?)width);
            }
        }

        void ApplyGradient(float? width = null) {
            if (NativeView == null || Element == null) return;

            // A null result (no native view, no matching grandparent page or no usable size)
            // leaves any earlier layer in place.
            var mask = MakeGradientLayer(width);
            if (mask == null) return;

            // Layer backing must be on before the native Layer is used below.
            NativeView.WantsLayer = true;

            // Index 0 keeps the gradient behind every other sublayer of the view.
            if (_currentLayer == null) NativeView.Layer.InsertSublayer(mask, 0);
            else NativeView.Layer.ReplaceSublayer(_currentLayer, mask);

            _currentLayer = mask;
        }

        /// <summary>
        /// Converts an AppKit path to a Core Graphics path, element by element, so it can serve as
        /// a CAShapeLayer path.
        /// </summary>
        static CGPath ToCGPath(NSBezierPath nsPath)
        {
            CGPath path = new CGPath();
            // Three slots cover a CurveTo, which yields two control points and then its end point;
            // MoveTo and LineTo use only the first.
            var points = new CGPoint[3];

            for (nint i = 0; i < nsPath.ElementCount; i++)
            {
                switch (nsPath.ElementAt(i, out points))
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

        /// <summary>
        /// Rounds both minimum X corners with the given radius and leaves the maximum X corners
        /// square; the initial move to (minX, minY) is joined to the first arc by a straight line.
        /// </summary>
        NSBezierPath GetFlatRightPath(CGRect rectangleRect, nfloat radius)
        {
            // Insetting by the radius yields the arc centres: a 100 by 40 rectangle with radius 10
            // gives centres at x 10 or 90 and y 10 or 30.
            var x_rect = rectangleRect.Inset(radius, radius);
            var path = new NSBezierPath();
            path.MoveTo(new CGPoint(rectangleRect.GetMinX(), rectangleRect.GetMinY()));
            path.AppendPathWithArc(new CGPoint(x_rect.GetMinX(), x_rect.GetMinY()), radius, 180, 270);
            path.LineTo(new CGPoint(rectangleRect.GetMaxX(), rectangleRect.GetMinY()));
            path.LineTo(new CGPoint(rectangleRect.GetMaxX(), rectangleRect.GetMaxY()));
            path.AppendPathWithArc(new CGPoint(x_rect.GetMinX(), x_rect.GetMaxY()), radius, 90, 180);
            path.ClosePath();
            path.LineCapStyle = NSLineCapStyle.Round;

            return path;
        }

        /// <summary>
        /// Rounds both minimum Y corners with radius 10; clockwise arcs sweep from the larger angle
        /// down to the smaller one.
        /// </summary>
        NSBezierPath GetFlatTopPath(CGRect rect)
        {
            var x_rect = rect.Inset(10, 10);
            var path = new NSBezierPath();
            path.AppendPathWithArc(new CGPoint(x_rect.GetMaxX(), x_rect.GetMinY()), 10, 360, 270, true);
            path.AppendPathWithArc(new CGPoint(x_rect.GetMinX(), x_rect.GetMinY()), 10, 270, 180, true);
            path.LineTo(new CGPoint(rect.GetMinX(), rect.GetMaxY()));
            path.LineTo(new CGPoint(rect.GetMaxX(), rect.GetMaxY()));
            path.ClosePath();
            path.LineCapStyle = NSLineCapStyle.Round;

            return path;
        }

        /// <summary>
        /// Rounds only the (minX, minY) corner; the other three corners are joined by straight
        /// lines.
        /// </summary>
        NSBezierPath GetTopRightCornerPath(CGRect rect)
        {
            var path = new NSBezierPath();
            var x_rect = rect.Inset(10, 10);
            path.AppendPathWithArc(new CGPoint(x_rect.GetMinX(), x_rect.GetMinY()), 10, 270, 180, true);
            path.LineTo(new CGPoint(rect.GetMinX(), rect.GetMaxY()));
            path.LineTo(new CGPoint(rect.GetMaxX(), rect.GetMaxY()));
            path.LineTo(new CGPoint(rect.GetMaxX(), rect.GetMinY()));
            path.ClosePath();
            path.LineCapStyle = NSLineCapStyle.Round;

            return path;
        }

        /// <summary>
        /// Rounds only the (minX, maxY) corner.
        /// </summary>
        NSBezierPath GetBottomRightCornerPath(CGRect rect)
        {
            var path = new NSBezierPath();
            var x_rect = rect.Inset(10, 10);
            path.AppendPathWithArc(new CGPoint(x_rect.GetMinX(), x_rect.GetMaxY()), 10, 180, 90, true);
            path.LineTo(new CGPoint(rect.GetMaxX(), rect.GetMaxY()));
            path.LineTo(new CGPoint(rect.GetMaxX(), rect.GetMinY()));
            path.LineTo(new CGPoint(rect.GetMinX(), rect.GetMinY()));
            path.ClosePath();
            path.LineCapStyle = NSLineCapStyle.Round;
            return path;
        }

        /// <summary>
        /// Rounds both maximum Y corners and leaves the minimum Y corners square.
        /// </summary>
        NSBezierPath GetFlatBottomPath(CGRect rect)
        {

            var x_rect = rect.Inset(10, 10);
            var path = new NSBezierPath();
            path.AppendPathWithArc(new CGPoint(x_rect.GetMinX(), x_rect.GetMaxY()), 10, 180, 90, true);
            path.AppendPathWithArc(new CGPoint(x_rect.GetMaxX(), x_rect.GetMaxY()), 10, 90, 360, true);
            path.LineTo(new CGPoint(rect.GetMaxX(), rect.GetMinY()));
            path.LineTo(new CGPoint(rect.GetMinX(), rect.GetMinY()));
            path.ClosePath();
            path.LineCapStyle = NSLineCapStyle.Round;
            return path;
        }

        /// <summary>
        /// Rounds only the (maxX, maxY) corner.
        /// </summary>
        NSBezierPath GetBottomLeftCornerPath(CGRect rect)
        {
            var x_rect = rect.Inset(10, 10);
            var path = new NSBezierPath();
            path.AppendPathWithArc(new CGPoint(x_rect.GetMaxX(), x_rect.GetMaxY()), 10, 90, 360, true);
            path.LineTo(new CGPoint(rect.GetMaxX(), rect.GetMinY()));
            path.LineTo(new CGPoint(rect.GetMinX(), rect.GetMinY()));
            path.LineTo(new CGPoint(rect.GetMinX(), rect.GetMaxY()));
            path.ClosePath();
            path.LineCapStyle = NSLineCapStyle.Round;
            return path;
        }

        /// <summary>
        /// Rounds both maximum X corners and leaves the minimum X corners square.
        /// </summary>
        NSBezierPath GetFlatLeftPath(CGRect rect)
        {
            var x_rect = rect.Inset(10, 10);
            var path = new NSBezierPath();
            path.AppendPathWithArc(new CGPoint(x_rect.GetMaxX(), x_rect.GetMaxY()), 10, 90, 360, true);
            path.AppendPathWithArc(new CGPoint(x_rect.GetMaxX(), x_rect.GetMinY()), 10, 360, 270, true);
            path.LineTo(new CGPoint(rect.GetMinX(), rect.GetMinY()));
            path.LineTo(new CGPoint(rect.GetMinX(), rect.GetMaxY()));
            path.ClosePath();
            path.LineCapStyle = NSLineCapStyle.Round;
            return path;
        }

        /// <summary>
        /// Rounds only the (maxX, minY) corner.
        /// </summary>
        NSBezierPath GetTopLeftCornerPath(CGRect rect)
        {
            var x_rect = rect.Inset(10, 10);
            var path = new NSBezierPath();
            path.AppendPathWithArc(new CGPoint(x_rect.GetMaxX(), x_rect.GetMinY()), 10, 360, 270, true);
            path.LineTo(new CGPoint(rect.GetMinX(), rect.GetMinY()));
            path.LineTo(new CGPoint(rect.GetMinX(), rect.GetMaxY()));
            path.LineTo(new CGPoint(rect.GetMaxX(), rect.GetMaxY()));
            path.ClosePath();
            path.LineCapStyle = NSLineCapStyle.Round;
            return path;
        }
        /// <summary>
        /// Returns null unless the native view, the element and a grandparent SelsaLia_Core_UIPage
        /// exist, and unless both dimensions resolve to at least 1.
        /// </summary>
        CAGradientLayer MakeGradientLayer(float? width = null)
        {
            if (this.NativeView == null || Element == null || Element.Parent?.Parent == null)
                return null;

            var pg = Element.Parent.Parent as SelsaLia_Core_UIPage;

            if (pg == null)
                return null;

            // The width comes from the argument, or else the native bounds. If that is below 1, it
            // comes from WidthRequest while the view has no window, or otherwise from the whole
            // window frame width. For example, a bounds width of 0 inside a 1024-wide window gives
            // 1024.
            var w = width == null ? NativeView.Bounds.Width : width.GetValueOrDefault();
            var height = NativeView.Bounds.Height;
            if (w < 1)
            {
                if (NativeView.Window == null)
                {
                    w = (nfloat)Element.WidthRequest;
                }
                else
                {
                    w = NativeView.Window.Frame.Width;
                }
            }
            // Height has only one fallback, HeightRequest.
            if (height < 1)
            {
                height = (nfloat)Element.HeightRequest;
            }
            if (w < 1 || height < 1)
            {
                return null;
            }
            CGRect rectangleRect = new CGRect(0, 0, w, height);
            NSBezierPath path;
            // Corners are tested before single edges, so NearTop with NearRight takes the corner
            // path even if NearBottom is also set. No flag at all gives all four corners rounded
            // at radius 10.
            if (pg.NearTop && pg.NearRight) path = GetTopRightCornerPath(rectangleRect);
            else if (pg.NearBottom && pg.NearRight) path = GetBottomRightCornerPath(rectangleRect);
            else if (pg.NearBottom && pg.NearLeft) path = GetBottomLeftCornerPath(rectangleRect);
            else if (pg.NearTop && pg.NearLeft) path = GetTopLeftCornerPath(rectangleRect);
            else if (pg.NearRight) path = GetFlatRightPath(rectangleRect, 10);
            else if (pg.NearTop) path = GetFlatTopPath(rectangleRect);
            else if (pg.NearBottom) path = GetFlatBottomPath(rectangleRect);
            else if (pg.NearLeft) path = GetFlatLeftPath(rectangleRect);
            else path = NSBezierPath.FromRoundedRect(rectangleRect, 10, 10);

            // The shape layer acts as an alpha mask, so the gradient shows only inside the path;
            // its frame matches the gradient's so path coordinates line up.
            var maskLayer = new CAShapeLayer
            {
                NeedsDisplayOnBoundsChange = true,
                Path = ToCGPath(path),
                BackgroundColor = NSColor.Clear.CGColor,
                Frame = new CGRect(rectangleRect.X, rectangleRect.Y, rectangleRect.Width, rectangleRect.Height)
            };

            var gradient = new CAGradientLayer();
            gradient.NeedsDisplayOnBoundsChange = true;
            gradient.Mask = maskLayer;
            gradient.Colors = new CGColor[] {
                NSColor.FromRgb (0, 0, 0).CGColor,
                NSColor.FromRgb (219, 219, 219).CGColor,
                NSColor.FromRgb (185, 185, 185).CGColor,
                NSColor.FromRgb (255, 255, 255).CGColor
            };
            // One fraction along the gradient axis per colour: the first colour holds up to 0.06,
            // the middle stops fall at 0.1 and 0.17, and the last colour is blended in across the
            // rest up to 1.
            gradient.Locations = new NSNumber[] { 0.06, 0.1, 0.17, 1 };
            gradient.Frame = rectangleRect;

            return gradient;
        }

    }

}
