// Stand-in for Xamarin.Forms.Platform.macOS (macOS host): the conversions between Xamarin.Forms and
// host values, written from their callers.
using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace Xamarin.Forms.Platform.MacOS
{
    public static class ColorExtensions
    {
        /// <summary>The colour as an NSColor; the default colour is clear.</summary>
        public static NSColor ToNSColor(this Color color) =>
            color == Color.Default ? NSColor.Clear : NSColor.FromRgba((nfloat)color.R, (nfloat)color.G, (nfloat)color.B, (nfloat)color.A);

        /// <summary>The colour as a CGColor; the default colour is clear.</summary>
        public static CGColor ToCGColor(this Color color) =>
            color == Color.Default ? new CGColor(0, 0, 0, 0) : new CGColor((nfloat)color.R, (nfloat)color.G, (nfloat)color.B, (nfloat)color.A);

        public static Color ToColor(this NSColor color)
        {
            if (color == null)
                return Color.Default;
            color.GetRgba(out var red, out var green, out var blue, out var alpha);
            return new Color(red, green, blue, alpha);
        }
    }

    public static class FontExtensions
    {
        /// <summary>
        /// The font as an NSFont: the named family (or the system font) at the font's size (the
        /// system size when it has none), with its bold and italic attributes.
        /// </summary>
        public static NSFont ToNSFont(this Font font)
        {
            var size = font.FontSize > 0 ? (nfloat)font.FontSize : NSFont.SystemFontSize;
            var bold = (font.FontAttributes & FontAttributes.Bold) != 0;
            var italic = (font.FontAttributes & FontAttributes.Italic) != 0;

            NSFont result;
            if (string.IsNullOrEmpty(font.FontFamily))
                result = bold ? NSFont.BoldSystemFontOfSize(size) : NSFont.SystemFontOfSize(size);
            else
            {
                result = NSFont.FromFontName(font.FontFamily, size) ?? NSFont.SystemFontOfSize(size);
                if (bold)
                    result = NSFontManager.SharedFontManager.ConvertFont(result, NSFontTraitMask.Bold);
            }
            if (italic)
                result = NSFontManager.SharedFontManager.ConvertFont(result, NSFontTraitMask.Italic);
            return result;
        }
    }

    public static class FormattedStringExtensions
    {
        /// <summary>
        /// The spans as one attributed string, each in its own font and colours, falling back to the
        /// given font and text colour where a span sets none.
        /// </summary>
        public static NSAttributedString ToAttributed(this FormattedString formattedString, Font defaultFont, Color defaultForegroundColor)
        {
            if (formattedString == null)
                return null;
            var result = new NSMutableAttributedString();
            foreach (var span in formattedString.Spans)
            {
                if (span.Text == null)
                    continue;
                var font = Font.OfSize(span.FontFamily ?? defaultFont.FontFamily, span.FontSize > 0 ? span.FontSize : defaultFont.FontSize)
                    .WithAttributes(span.FontAttributes == FontAttributes.None ? defaultFont.FontAttributes : span.FontAttributes);
                var foreground = span.TextColor == Color.Default ? defaultForegroundColor : span.TextColor;
                result.Append(new NSAttributedString(span.Text,
                    font.ToNSFont(),
                    foreground == Color.Default ? null : foreground.ToNSColor(),
                    span.BackgroundColor == Color.Default ? null : span.BackgroundColor.ToNSColor()));
            }
            return result;
        }
    }

    public static class GeometryExtensions
    {
        public static CGPoint ToPointF(this Point point) => new CGPoint(point.X, point.Y);

        public static CGRect ToRectangleF(this Rectangle rectangle) => new CGRect(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);

        public static Rectangle ToRectangle(this CGRect rect) => new Rectangle(rect.X, rect.Y, rect.Width, rect.Height);

        internal static NSTextAlignment ToNSTextAlignment(this TextAlignment alignment) =>
            alignment == TextAlignment.Center ? NSTextAlignment.Center :
            alignment == TextAlignment.End ? NSTextAlignment.Right : NSTextAlignment.Left;
    }

    public static class NSViewExtensions
    {
        /// <summary>
        /// The size the view asks for within the constraints: a control's fitting size, another
        /// view's frame size; at least the given minimums where they are set.
        /// </summary>
        public static SizeRequest GetSizeRequest(this NSView self, double widthConstraint, double heightConstraint,
            double minimumWidth = -1, double minimumHeight = -1)
        {
            var constraint = new CGSize(Limit(widthConstraint), Limit(heightConstraint));
            var fitting = self is NSControl control ? control.SizeThatFits(constraint) : self.Frame.Size;
            var request = new Size(Math.Min(fitting.Width, constraint.Width), Math.Min(fitting.Height, constraint.Height));
            var minimum = new Size(minimumWidth < 0 ? request.Width : minimumWidth, minimumHeight < 0 ? request.Height : minimumHeight);
            return new SizeRequest(request, minimum);
        }

        static double Limit(double constraint) => double.IsInfinity(constraint) || constraint > float.MaxValue ? float.MaxValue : constraint;
    }

    public static class PageExtensions
    {
        /// <summary>The page's view controller: its renderer (made now if it has none yet) hosts the page in the controller's view.</summary>
        public static NSViewController CreateViewController(this Page page)
        {
            var renderer = Platform.GetOrCreateRenderer(page);
            return renderer.ViewController ?? new NSViewController { View = renderer.NativeView };
        }
    }
}
