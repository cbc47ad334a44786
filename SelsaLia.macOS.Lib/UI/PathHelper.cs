/*
 * Converts an AppKit Bezier path into a CoreGraphics path by replaying each element, in order, as
 * the matching CGPath call.
 */
using System;
using AppKit;
using CoreGraphics;

namespace SelsaLia.macOS.Lib.UI
{
	public static class PathHelper
	{
		public static CGPath ToCGPath(this NSBezierPath nsPath)
		{
			var cgPath = new CGPath();
			CGPoint[] pts = null;
			for (nint i = 0; i < nsPath.ElementCount; i++)
			{
				// ElementAt fills pts with one point for move and line elements, and three for a
				// curve: two control points, then the end point.
				var element = nsPath.ElementAt(i, out pts);

				switch (element)
				{
					case NSBezierPathElement.MoveTo:
						cgPath.MoveToPoint(pts[0]);
						break;
					case NSBezierPathElement.LineTo:
						cgPath.AddLineToPoint(pts[0]);
						break;
					case NSBezierPathElement.CurveTo:
						cgPath.AddCurveToPoint(pts[0], pts[1], pts[2]);
						break;
					case NSBezierPathElement.ClosePath:
						cgPath.CloseSubpath();
						break;
				}
			}
			return cgPath;
		}
	}
}
