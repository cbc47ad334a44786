/*
 * Draws a horizontal level bar: the left part, Rate/MaxValue of the width, is painted in FillColor
 * and the rest in TrackColor, inside a clip shape chosen by the Near flags. Every property setter
 * stores its value and sets NeedsDisplay, so AppKit calls DrawRect again on the next display pass.
 * DrawRect installs the clip path first and only then clears the area and paints the fill and
 * track, so the clip must be in place before any fill. NearBottom takes priority over NearLeft,
 * which takes priority over NearRight; if no flag is set, the centre shape is used.
 */
using System;
using AppKit;
using CoreGraphics;

namespace SelsaLia.macOS.UI.Controls
{
    public class AudioLevelMeter : NSView
    {
        private float _rate;
        /// <summary>
        /// FillColor and TrackColor start out null and are passed to Set on every draw, so both
        /// must be assigned before the view is first drawn.
        /// </summary>
        private NSColor _fillColor;
        private NSColor _trackColor;
        private bool _nearLeft;
        private bool _nearRight;
        private bool _nearBottom;

        public float MinValue { get; set; }

        public float MaxValue { get; set; } = 1.0f;

        public float Rate
        {
            get => _rate;
            set
            {
                _rate = value;
                NeedsDisplay = true;
            }
        }

        public NSColor FillColor
        {
            get => _fillColor;
            set
            {
                _fillColor = value;
                NeedsDisplay = true;
            }
        }

        public NSColor TrackColor
        {
            get => _trackColor;
            set
            {
                _trackColor = value;
                NeedsDisplay = true;
            }
        }

        public bool NearLeft
        {
            get => _nearLeft;
            set
            {
                _nearLeft = value;
                NeedsDisplay = true;
            }
        }

        public bool NearRight
        {
            get => _nearRight;
            set
            {
                _nearRight = value;
                NeedsDisplay = true;
            }
        }

        public bool NearBottom
        {
            get => _nearBottom;
            set
            {
                _nearBottom = value;
                NeedsDisplay = true;
            }
        }

        public override void DrawRect(CGRect dirtyRect)
        {
            base.DrawRect(dirtyRect);

            WantsLayer = true;

            // Only one clip is applied per draw. For example, with both NearLeft and NearRight
            // true, only the left shape is used, and that shape is rounded at its right end.
            if (NearBottom)
            {
                ClipForBottom(dirtyRect);
            }
            else if (NearLeft)
            {
                ClipForLeft(dirtyRect);
            }
            else if (NearRight)
            {
                ClipForRight(dirtyRect);
            }
            else
            {
                ClipForCenter(dirtyRect);
            }

            // NSRectFill copies the colour instead of blending it, so filling with clear wipes
            // whatever was drawn before inside the clip.
            NSColor.Clear.Set();
            NSGraphics.RectFill(dirtyRect);

            var fillRect = dirtyRect;
            FillColor.Set();
            // The width is floored to whole points: with a 200-point rect, Rate 0.3 and MaxValue
            // 1, the fill is 60 points wide. MaxValue is the divisor, so it has to be nonzero.
            fillRect.Size = new CGSize(
                Math.Floor(fillRect.Size.Width * (Rate / MaxValue)),
                fillRect.Size.Height);
            NSGraphics.RectFill(fillRect);

            var trackRect = dirtyRect;
            // The track takes the remaining width and starts where the fill ends; continuing the
            // example, it covers X 60 to 200, which is 140 points.
            trackRect.Size = new CGSize(trackRect.Size.Width - fillRect.Size.Width, dirtyRect.Height);
            trackRect.X = fillRect.Size.Width;
            TrackColor.Set();
            NSGraphics.RectFill(trackRect);
        }

        /// <summary>
        /// Builds a closed path along y 0 with quarter arcs of radius 10 at both lower corners.
        /// Tangent arcs of radius 10 then bring the path back along y 4, so the clip is a thin band
        /// whose two ends curve up to y 10.
        /// </summary>
        private void ClipForCenter(CGRect dirtyRect)
        {
            var path = new NSBezierPath();
            path.AppendPathWithArc(
                new CGPoint(Bounds.GetMaxX() - 10, 10),
                10,
                360,
                270,
                true);

            path.AppendPathWithArc(
                new CGPoint(10, 10),
                10,
                270,
                180,
                true);

            path.AppendPathWithArc(
                new CGPoint(3, 4),
                new CGPoint(10, 4),
                10);

            path.LineTo(new CGPoint(Bounds.GetMaxX() - 10, 4));

            path.AppendPathWithArc(
                new CGPoint(Bounds.GetMaxX() - 3, 4),
                new CGPoint(Bounds.GetMaxX(), 10),
                10);

            path.ClosePath();
            path.LineCapStyle = NSLineCapStyle.Round;
            // SetClip replaces the current clip with the path, and RectClip then intersects that
            // with dirtyRect. This order keeps drawing inside both shapes; in the reverse order,
            // SetClip would discard the dirty-rect limit.
            path.SetClip();
            NSGraphics.RectClip(dirtyRect);
        }

        /// <summary>
        /// Same band as the centre shape, but only the end at the right bound is curved; the path
        /// runs straight to x 0, so the left end is square.
        /// </summary>
        private void ClipForLeft(CGRect dirtyRect)
        {
            var path = new NSBezierPath();

            path.MoveTo(new CGPoint(Bounds.GetMaxX() - 10, 4));

            path.AppendPathWithArc(
                new CGPoint(Bounds.GetMaxX() - 3, 4),
                new CGPoint(Bounds.GetMaxX(), 10),
                10);

            path.AppendPathWithArc(
                new CGPoint(Bounds.GetMaxX() - 10, 10),
                10,
                360,
                270,
                true);

            path.LineTo(new CGPoint(0, 0));
            path.LineTo(new CGPoint(0, 4));

            path.ClosePath();
            path.LineCapStyle = NSLineCapStyle.Round;
            path.SetClip();
            NSGraphics.RectClip(dirtyRect);
        }

        /// <summary>
        /// Mirror of the left shape: the end at x 0 is curved and the path runs straight to the
        /// right bound.
        /// </summary>
        private void ClipForRight(CGRect dirtyRect)
        {
            var path = new NSBezierPath();

            path.AppendPathWithArc(
                new CGPoint(10, 10),
                10,
                270,
                180,
                true);

            path.AppendPathWithArc(
                new CGPoint(3, 4),
                new CGPoint(10, 4),
                10);

            path.LineTo(new CGPoint(Bounds.GetMaxX(), 4));
            path.LineTo(new CGPoint(Bounds.GetMaxX(), 0));

            path.ClosePath();
            path.LineCapStyle = NSLineCapStyle.Round;
            path.SetClip();
            NSGraphics.RectClip(dirtyRect);
        }

        /// <summary>
        /// A plain rectangle from y 0 to y 4 across the full width, so only that 4-point strip of
        /// the bar is drawn.
        /// </summary>
        private void ClipForBottom(CGRect dirtyRect)
        {
            var path = new NSBezierPath();
            path.MoveTo(new CGPoint(0, 4));
            path.LineTo(new CGPoint(0, 0));
            path.LineTo(new CGPoint(Bounds.GetMaxX(), 0));
            path.LineTo(new CGPoint(Bounds.GetMaxX(), 4));
            path.ClosePath();
            path.LineCapStyle = NSLineCapStyle.Round;
            path.SetClip();
            NSGraphics.RectClip(dirtyRect);
        }
    }
}
