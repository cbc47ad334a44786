// Stand-in for Xamarin.Mac (macOS host): AppKit colours, fonts, paragraph styles, shadows,
// Bezier paths, images and cursors. Values are kept; nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CoreGraphics;
using Foundation;

namespace AppKit
{
    /// <summary>A colour as red, green, blue and alpha from 0 to 1.</summary>
    public class NSColor : NSObject
    {
        NSColor(nfloat r, nfloat g, nfloat b, nfloat a, string name = null)
        {
            RedComponent = r; GreenComponent = g; BlueComponent = b; AlphaComponent = a; Name = name;
        }

        public nfloat RedComponent { get; }
        public nfloat GreenComponent { get; }
        public nfloat BlueComponent { get; }
        public nfloat AlphaComponent { get; }
        public string Name { get; }
        public CGColor CGColor => new CGColor(RedComponent, GreenComponent, BlueComponent, AlphaComponent);

        public static NSColor FromRgb(int red, int green, int blue) => new NSColor(red / 255.0, green / 255.0, blue / 255.0, 1);
        public static NSColor FromRgba(int red, int green, int blue, int alpha) => new NSColor(red / 255.0, green / 255.0, blue / 255.0, alpha / 255.0);
        public static NSColor FromRgb(nfloat red, nfloat green, nfloat blue) => new NSColor(red, green, blue, 1);
        public static NSColor FromRgba(nfloat red, nfloat green, nfloat blue, nfloat alpha) => new NSColor(red, green, blue, alpha);
        public static NSColor FromCalibratedRgb(nfloat red, nfloat green, nfloat blue) => new NSColor(red, green, blue, 1);
        public static NSColor FromCalibratedRgba(nfloat red, nfloat green, nfloat blue, nfloat alpha) => new NSColor(red, green, blue, alpha);
        public static NSColor FromDeviceRgba(nfloat red, nfloat green, nfloat blue, nfloat alpha) => new NSColor(red, green, blue, alpha);
        public static NSColor FromSrgb(nfloat red, nfloat green, nfloat blue, nfloat alpha) => new NSColor(red, green, blue, alpha);
        public static NSColor FromWhite(nfloat white, nfloat alpha) => new NSColor(white, white, white, alpha);
        public static NSColor FromCGColor(CGColor c) => c == null ? null : new NSColor(c.Components[0], c.Components[1], c.Components[2], c.Components[3]);

        /// <summary>A named colour (an asset catalogue colour on the real host): black with that name.</summary>
        public static NSColor FromName(string name) => new NSColor(0, 0, 0, 1, name);

        public NSColor ColorWithAlphaComponent(nfloat alpha) => new NSColor(RedComponent, GreenComponent, BlueComponent, alpha, Name);
        /// <summary>
        /// The colour comes back unchanged in this stub, unlike AppKit, which converts it and gives
        /// null when the conversion is not possible.
        /// </summary>
        public NSColor UsingColorSpace(string name) => this;
        public NSColor UsingColorSpace(NSObject space) => this;
        public void GetRgba(out nfloat red, out nfloat green, out nfloat blue, out nfloat alpha)
        {
            red = RedComponent; green = GreenComponent; blue = BlueComponent; alpha = AlphaComponent;
        }

        /// <summary>Sets the current drawing colour; nothing is drawn here.</summary>
        public void Set() { }
        public void SetFill() { }
        public void SetStroke() { }

        internal override bool IsEqualTo(NSObject other) => other is NSColor c && c.RedComponent == RedComponent && c.GreenComponent == GreenComponent && c.BlueComponent == BlueComponent && c.AlphaComponent == AlphaComponent;
        internal override int ValueHash() => HashCode.Combine(RedComponent, GreenComponent, BlueComponent, AlphaComponent);
        public override string Description => $"NSColor({RedComponent:0.###}, {GreenComponent:0.###}, {BlueComponent:0.###}, {AlphaComponent:0.###})";

        static NSColor Rgb(int r, int g, int b, string name) => new NSColor(r / 255.0, g / 255.0, b / 255.0, 1, name);

        public static NSColor Black => Rgb(0, 0, 0, "black");
        public static NSColor White => Rgb(255, 255, 255, "white");
        public static NSColor Clear => new NSColor(0, 0, 0, 0, "clear");
        public static NSColor Gray => Rgb(128, 128, 128, "gray");
        public static NSColor LightGray => Rgb(170, 170, 170, "lightGray");
        public static NSColor DarkGray => Rgb(85, 85, 85, "darkGray");
        public static NSColor Red => Rgb(255, 0, 0, "red");
        public static NSColor Green => Rgb(0, 255, 0, "green");
        public static NSColor Blue => Rgb(0, 0, 255, "blue");
        public static NSColor Yellow => Rgb(255, 255, 0, "yellow");
        public static NSColor Orange => Rgb(255, 128, 0, "orange");
        public static NSColor SystemRedColor => Rgb(255, 59, 48, "systemRed");
        public static NSColor SystemGreenColor => Rgb(40, 205, 65, "systemGreen");
        public static NSColor SystemOrangeColor => Rgb(255, 149, 0, "systemOrange");
        public static NSColor SystemGrayColor => Rgb(142, 142, 147, "systemGray");
        public static NSColor SystemBlueColor => Rgb(0, 122, 255, "systemBlue");
        public static NSColor ControlText => Rgb(0, 0, 0, "controlText");
        public static NSColor ControlBackground => Rgb(255, 255, 255, "controlBackground");
        public static NSColor ControlDarkShadow => Rgb(0, 0, 0, "controlDarkShadow");
        public static NSColor ControlColor => Rgb(255, 255, 255, "control");
        public static NSColor Text => Rgb(0, 0, 0, "text");
        public static NSColor TextBackground => Rgb(255, 255, 255, "textBackground");
        public static NSColor SelectedText => Rgb(0, 0, 0, "selectedText");
        public static NSColor SelectedTextBackground => Rgb(179, 215, 255, "selectedTextBackground");
        public static NSColor WindowBackground => Rgb(236, 236, 236, "windowBackground");
        /// <summary>
        /// These system colours are fixed light-mode values in this stub, unlike AppKit, where they
        /// change with the appearance, for example in dark mode.
        /// </summary>
        public static NSColor LabelColor => Rgb(0, 0, 0, "labelColor");
        public static NSColor SecondaryLabelColor => new NSColor(0, 0, 0, 0.5, "secondaryLabelColor");
        public static NSColor PlaceholderTextColor => new NSColor(0, 0, 0, 0.25, "placeholderTextColor");
        public static NSColor KeyboardFocusIndicator => Rgb(0, 103, 244, "keyboardFocusIndicator");
    }

    /// <summary>A font: a name, a size and bold/italic traits. Metrics are derived from the size.</summary>
    public class NSFont : NSObject
    {
        internal NSFont(string name, nfloat size, NSFontTraitMask traits)
        {
            FontName = name;
            PointSize = size;
            Traits = traits & (NSFontTraitMask.Bold | NSFontTraitMask.Italic);
        }

        public string FontName { get; }
        public string FamilyName => FontName.Split('-')[0];
        public string DisplayName => FontName;
        public nfloat PointSize { get; }
        internal NSFontTraitMask Traits { get; }
        /// <summary>
        /// These metrics come from fixed ratios of the point size in this stub (a 10pt font has
        /// ascender 8 and descender -2), not from the font file as in AppKit.
        /// </summary>
        public nfloat Ascender => PointSize * 0.8;
        public nfloat Descender => -PointSize * 0.2;
        public nfloat Leading => 0;
        public nfloat CapHeight => PointSize * 0.7;
        public nfloat XHeight => PointSize * 0.5;
        public nfloat LineHeight => Math.Ceiling(Ascender - Descender + Leading);
        public NSFontDescriptor FontDescriptor => new NSFontDescriptor(FamilyName, PointSize, Symbolic(Traits));
        internal nfloat AdvanceOf(char c) => char.IsWhiteSpace(c) ? PointSize * 0.28 : PointSize * (char.IsUpper(c) ? 0.62 : 0.52) * (Traits.HasFlag(NSFontTraitMask.Bold) ? 1.05 : 1.0);

        static NSFontSymbolicTraits Symbolic(NSFontTraitMask t) =>
            (t.HasFlag(NSFontTraitMask.Bold) ? NSFontSymbolicTraits.BoldTrait : 0) | (t.HasFlag(NSFontTraitMask.Italic) ? NSFontSymbolicTraits.ItalicTrait : 0);

        internal NSFont WithTraits(NSFontTraitMask t)
        {
            var traits = Traits;
            if (t.HasFlag(NSFontTraitMask.Bold)) traits |= NSFontTraitMask.Bold;
            if (t.HasFlag(NSFontTraitMask.Unbold)) traits &= ~NSFontTraitMask.Bold;
            if (t.HasFlag(NSFontTraitMask.Italic)) traits |= NSFontTraitMask.Italic;
            if (t.HasFlag(NSFontTraitMask.Unitalic)) traits &= ~NSFontTraitMask.Italic;
            return new NSFont(FamilyName + Suffix(traits), PointSize, traits);
        }

        internal static string Suffix(NSFontTraitMask t) =>
            t.HasFlag(NSFontTraitMask.Bold) && t.HasFlag(NSFontTraitMask.Italic) ? "-BoldItalic" :
            t.HasFlag(NSFontTraitMask.Bold) ? "-Bold" : t.HasFlag(NSFontTraitMask.Italic) ? "-Italic" : "";

        internal static NSFontTraitMask TraitsOfName(string name)
        {
            var n = name ?? "";
            NSFontTraitMask t = 0;
            if (n.IndexOf("Bold", StringComparison.OrdinalIgnoreCase) >= 0) t |= NSFontTraitMask.Bold;
            if (n.IndexOf("Italic", StringComparison.OrdinalIgnoreCase) >= 0 || n.IndexOf("Oblique", StringComparison.OrdinalIgnoreCase) >= 0) t |= NSFontTraitMask.Italic;
            return t;
        }

        public static nfloat SystemFontSize => 13;
        public static nfloat SmallSystemFontSize => 11;
        public static nfloat LabelFontSize => 10;

        public static NSFont SystemFontOfSize(nfloat fontSize) => new NSFont(".AppleSystemUIFont", fontSize, 0);
        /// <summary>
        /// A weight of 0.3 or more gives bold and any lower weight gives plain in this stub; AppKit
        /// gives the matching intermediate weight.
        /// </summary>
        public static NSFont SystemFontOfSize(nfloat fontSize, nfloat weight) => new NSFont(weight >= 0.3 ? ".AppleSystemUIFont-Bold" : ".AppleSystemUIFont", fontSize, weight >= 0.3 ? NSFontTraitMask.Bold : 0);
        public static NSFont BoldSystemFontOfSize(nfloat fontSize) => new NSFont(".AppleSystemUIFont-Bold", fontSize, NSFontTraitMask.Bold);
        public static NSFont LabelFontOfSize(nfloat fontSize) => SystemFontOfSize(fontSize);
        public static NSFont UserFontOfSize(nfloat fontSize) => new NSFont("Helvetica", fontSize, 0);
        /// <summary>
        /// The weight argument is ignored in this stub, so the font is always of regular weight.
        /// </summary>
        public static NSFont MonospacedSystemFont(nfloat fontSize, nfloat weight) => new NSFont("Menlo", fontSize, 0);

        /// <summary>Any font name is taken (there is no font list to refuse it); a size of 0 means the system size.</summary>
        public static NSFont FromFontName(string fontName, nfloat fontSize)
        {
            if (string.IsNullOrEmpty(fontName)) return null;
            return new NSFont(fontName, fontSize <= 0 ? SystemFontSize : fontSize, TraitsOfName(fontName));
        }

        public static NSFont FromDescription(NSFontDescriptor fontDescriptor, nfloat fontSize)
        {
            if (fontDescriptor == null) return null;
            var size = fontSize > 0 ? fontSize : (fontDescriptor.PointSize > 0 ? fontDescriptor.PointSize : SystemFontSize);
            NSFontTraitMask t = 0;
            if (fontDescriptor.SymbolicTraits.HasFlag(NSFontSymbolicTraits.BoldTrait)) t |= NSFontTraitMask.Bold;
            if (fontDescriptor.SymbolicTraits.HasFlag(NSFontSymbolicTraits.ItalicTrait)) t |= NSFontTraitMask.Italic;
            var family = fontDescriptor.Family ?? ".AppleSystemUIFont";
            return new NSFont(family + Suffix(t), size, t);
        }

        internal override bool IsEqualTo(NSObject other) => other is NSFont f && f.FontName == FontName && f.PointSize == PointSize;
        internal override int ValueHash() => HashCode.Combine(FontName, PointSize);
        public override string Description => $"\"{FontName} {PointSize}pt\"";
    }

    public class NSFontDescriptor : NSObject
    {
        public NSFontDescriptor() { }
        internal NSFontDescriptor(string family, nfloat size, NSFontSymbolicTraits traits) { Family = family; PointSize = size; SymbolicTraits = traits; }

        public string Family { get; }
        public nfloat PointSize { get; }
        public NSFontSymbolicTraits SymbolicTraits { get; }

        public NSFontDescriptor FontDescriptorWithFamily(string newFamily) => new NSFontDescriptor(newFamily, PointSize, SymbolicTraits);
        public NSFontDescriptor FontDescriptorWithSymbolicTraits(NSFontSymbolicTraits symbolicTraits) => new NSFontDescriptor(Family, PointSize, symbolicTraits);
        public NSFontDescriptor FontDescriptorWithSize(nfloat newPointSize) => new NSFontDescriptor(Family, newPointSize, SymbolicTraits);
    }

    public class NSFontManager : NSObject
    {
        static readonly NSFontManager shared = new NSFontManager();
        public static NSFontManager SharedFontManager => shared;
        public NSFont ConvertFont(NSFont fontObj, NSFontTraitMask trait) => fontObj?.WithTraits(trait);
        public NSFont ConvertFont(NSFont fontObj, nfloat size) => fontObj == null ? null : new NSFont(fontObj.FontName, size, fontObj.Traits);
        public NSFontTraitMask TraitsOfFont(NSFont font) => font?.Traits ?? 0;
        /// <summary>
        /// This stub always gives this fixed list, unlike AppKit, which lists the families
        /// installed on the machine.
        /// </summary>
        public string[] AvailableFontFamilies => new[] { "Helvetica", "Helvetica Neue", "Arial", "Menlo", "Times New Roman" };
    }

    public class NSParagraphStyle : NSObject
    {
        public static NSParagraphStyle DefaultParagraphStyle => new NSParagraphStyle();

        public NSTextAlignment Alignment { get; set; } = NSTextAlignment.Natural;
        public NSLineBreakMode LineBreakMode { get; set; } = NSLineBreakMode.ByWordWrapping;
        public nfloat LineSpacing { get; set; }
        public nfloat ParagraphSpacing { get; set; }
        public nfloat MinimumLineHeight { get; set; }
        public nfloat MaximumLineHeight { get; set; }
        public nfloat LineHeightMultiple { get; set; }
        public nfloat FirstLineHeadIndent { get; set; }
        public nfloat HeadIndent { get; set; }
        public nfloat TailIndent { get; set; }

        public NSObject MutableCopy() => CopyInto(new NSMutableParagraphStyle());
        public NSObject Copy() => CopyInto(new NSParagraphStyle());

        NSParagraphStyle CopyInto(NSParagraphStyle p)
        {
            p.Alignment = Alignment; p.LineBreakMode = LineBreakMode; p.LineSpacing = LineSpacing; p.ParagraphSpacing = ParagraphSpacing;
            p.MinimumLineHeight = MinimumLineHeight; p.MaximumLineHeight = MaximumLineHeight; p.LineHeightMultiple = LineHeightMultiple;
            p.FirstLineHeadIndent = FirstLineHeadIndent; p.HeadIndent = HeadIndent; p.TailIndent = TailIndent;
            return p;
        }
    }

    public class NSMutableParagraphStyle : NSParagraphStyle
    {
    }

    /// <summary>Typed access to an attributes dictionary.</summary>
    public class NSStringAttributes
    {
        public NSStringAttributes() { Dictionary = new NSMutableDictionary(); }
        public NSStringAttributes(NSDictionary dictionary) { Dictionary = dictionary as NSMutableDictionary ?? new NSMutableDictionary(dictionary ?? new NSDictionary()); }

        public NSMutableDictionary Dictionary { get; }

        T Get<T>(NSString key) where T : NSObject => Dictionary.ObjectForKey(key) as T;
        void Set(NSString key, NSObject value) { if (value == null) Dictionary.Remove(key); else Dictionary[key] = value; }

        public NSFont Font { get => Get<NSFont>(NSStringAttributeKey.Font); set => Set(NSStringAttributeKey.Font, value); }
        public NSColor ForegroundColor { get => Get<NSColor>(NSStringAttributeKey.ForegroundColor); set => Set(NSStringAttributeKey.ForegroundColor, value); }
        public NSColor BackgroundColor { get => Get<NSColor>(NSStringAttributeKey.BackgroundColor); set => Set(NSStringAttributeKey.BackgroundColor, value); }
        public NSParagraphStyle ParagraphStyle { get => Get<NSParagraphStyle>(NSStringAttributeKey.ParagraphStyle); set => Set(NSStringAttributeKey.ParagraphStyle, value); }
        public NSColor UnderlineColor { get => Get<NSColor>(NSStringAttributeKey.UnderlineColor); set => Set(NSStringAttributeKey.UnderlineColor, value); }
        public NSColor StrikethroughColor { get => Get<NSColor>(NSStringAttributeKey.StrikethroughColor); set => Set(NSStringAttributeKey.StrikethroughColor, value); }
        public NSShadow Shadow { get => Get<NSShadow>(NSStringAttributeKey.Shadow); set => Set(NSStringAttributeKey.Shadow, value); }
        public NSUrl Link { get => Get<NSUrl>(NSStringAttributeKey.Link); set => Set(NSStringAttributeKey.Link, value); }
        public int? UnderlineStyle
        {
            get => Get<NSNumber>(NSStringAttributeKey.UnderlineStyle)?.Int32Value;
            set => Set(NSStringAttributeKey.UnderlineStyle, value.HasValue ? new NSNumber(value.Value) : null);
        }
        public int? StrikethroughStyle
        {
            get => Get<NSNumber>(NSStringAttributeKey.StrikethroughStyle)?.Int32Value;
            set => Set(NSStringAttributeKey.StrikethroughStyle, value.HasValue ? new NSNumber(value.Value) : null);
        }
        public float? KerningAdjustment
        {
            get => Get<NSNumber>(NSStringAttributeKey.KerningAdjustment)?.FloatValue;
            set => Set(NSStringAttributeKey.KerningAdjustment, value.HasValue ? new NSNumber(value.Value) : null);
        }
    }

    public class NSShadow : NSObject
    {
        public NSColor ShadowColor { get; set; } = NSColor.Black.ColorWithAlphaComponent(0.33);
        public CGSize ShadowOffset { get; set; }
        public nfloat ShadowBlurRadius { get; set; }
        public void Set() { }
    }

    public class NSTextAttachment : NSObject
    {
    }

    public class NSGlyphInfo : NSObject
    {
    }

    /// <summary>A path kept as its list of elements (arcs become cubic curves).</summary>
    public class NSBezierPath : NSObject
    {
        readonly List<(NSBezierPathElement Kind, CGPoint[] Points)> elements = new List<(NSBezierPathElement, CGPoint[])>();
        CGPoint start;

        public nfloat LineWidth { get; set; } = 1;
        public NSLineCapStyle LineCapStyle { get; set; }
        public NSLineJoinStyle LineJoinStyle { get; set; }
        public nfloat MiterLimit { get; set; } = 10;
        public nint ElementCount => elements.Count;
        public bool IsEmpty => elements.Count == 0;
        public CGPoint CurrentPoint { get; private set; }

        public NSBezierPathElement ElementAt(nint index, out CGPoint[] points)
        {
            var e = elements[(int)index];
            points = (CGPoint[])e.Points.Clone();
            return e.Kind;
        }
        public NSBezierPathElement ElementAt(nint index) => elements[(int)index].Kind;

        public void MoveTo(CGPoint point) { elements.Add((NSBezierPathElement.MoveTo, new[] { point })); CurrentPoint = start = point; }
        public void LineTo(CGPoint point)
        {
            if (elements.Count == 0) { MoveTo(point); return; }
            elements.Add((NSBezierPathElement.LineTo, new[] { point }));
            CurrentPoint = point;
        }
        public void CurveTo(CGPoint endPoint, CGPoint controlPoint1, CGPoint controlPoint2)
        {
            if (elements.Count == 0) MoveTo(CurrentPoint);
            elements.Add((NSBezierPathElement.CurveTo, new[] { controlPoint1, controlPoint2, endPoint }));
            CurrentPoint = endPoint;
        }
        public void ClosePath()
        {
            if (elements.Count == 0) return;
            elements.Add((NSBezierPathElement.ClosePath, new CGPoint[0]));
            CurrentPoint = start;
        }
        public void RelativeMoveTo(CGPoint p) => MoveTo(new CGPoint(CurrentPoint.X + p.X, CurrentPoint.Y + p.Y));
        public void RelativeLineTo(CGPoint p) => LineTo(new CGPoint(CurrentPoint.X + p.X, CurrentPoint.Y + p.Y));
        public void RemoveAllPoints() => elements.Clear();

        /// <summary>An arc around the centre from startAngle to endAngle (degrees), counterclockwise unless clockwise is true.</summary>
        public void AppendPathWithArc(CGPoint center, nfloat radius, nfloat startAngle, nfloat endAngle, bool clockwise)
        {
            double a0 = startAngle * Math.PI / 180, a1 = endAngle * Math.PI / 180;
            if (!clockwise) while (a1 < a0) a1 += 2 * Math.PI;
            else while (a1 > a0) a1 -= 2 * Math.PI;
            CGPoint At(double a) => new CGPoint(center.X + radius * Math.Cos(a), center.Y + radius * Math.Sin(a));
            var first = At(a0);
            if (elements.Count == 0) MoveTo(first); else LineTo(first);
            var total = a1 - a0;
            var n = Math.Max(1, (int)Math.Ceiling(Math.Abs(total) / (Math.PI / 2) - 1e-9));
            var step = total / n;
            var k = 4.0 / 3.0 * Math.Tan(step / 4) * radius;
            for (int i = 0; i < n; i++)
            {
                double s = a0 + i * step, e = s + step;
                var p0 = At(s); var p3 = At(e);
                var c1 = new CGPoint(p0.X - k * Math.Sin(s), p0.Y + k * Math.Cos(s));
                var c2 = new CGPoint(p3.X + k * Math.Sin(e), p3.Y - k * Math.Cos(e));
                CurveTo(p3, c1, c2);
            }
        }
        public void AppendPathWithArc(CGPoint center, nfloat radius, nfloat startAngle, nfloat endAngle) => AppendPathWithArc(center, radius, startAngle, endAngle, false);

        /// <summary>An arc of the radius tangent to the lines from the current point to point1 and from point1 to point2.</summary>
        public void AppendPathWithArc(CGPoint point1, CGPoint point2, nfloat radius)
        {
            if (elements.Count == 0) { MoveTo(point1); return; }
            var p0 = CurrentPoint;
            double ux = p0.X - point1.X, uy = p0.Y - point1.Y, vx = point2.X - point1.X, vy = point2.Y - point1.Y;
            double lu = Math.Sqrt(ux * ux + uy * uy), lv = Math.Sqrt(vx * vx + vy * vy);
            if (lu < 1e-9 || lv < 1e-9 || radius <= 0) { LineTo(point1); return; }
            ux /= lu; uy /= lu; vx /= lv; vy /= lv;
            var theta = Math.Acos(Math.Clamp(ux * vx + uy * vy, -1, 1));
            if (theta < 1e-6 || Math.PI - theta < 1e-6) { LineTo(point1); return; }
            var d = radius / Math.Tan(theta / 2);
            var t1 = new CGPoint(point1.X + ux * d, point1.Y + uy * d);
            var t2 = new CGPoint(point1.X + vx * d, point1.Y + vy * d);
            var h = 4.0 / 3.0 * Math.Tan((Math.PI - theta) / 4) * radius;
            LineTo(t1);
            CurveTo(t2, new CGPoint(t1.X - ux * h, t1.Y - uy * h), new CGPoint(t2.X - vx * h, t2.Y - vy * h));
        }

        public void AppendPathWithRect(CGRect rect)
        {
            MoveTo(new CGPoint(rect.GetMinX(), rect.GetMinY()));
            LineTo(new CGPoint(rect.GetMaxX(), rect.GetMinY()));
            LineTo(new CGPoint(rect.GetMaxX(), rect.GetMaxY()));
            LineTo(new CGPoint(rect.GetMinX(), rect.GetMaxY()));
            ClosePath();
        }

        public void AppendPathWithOvalInRect(CGRect rect)
        {
            var c = new CGPoint(rect.GetMidX(), rect.GetMidY());
            // This stub always traces a circle whose diameter is the shorter side, unlike AppKit,
            // which traces an ellipse filling the whole rectangle.
            var r = Math.Min(rect.Width, rect.Height) / 2;
            MoveTo(new CGPoint(rect.GetMaxX(), c.Y));
            AppendPathWithArc(c, r, 0, 360);
            ClosePath();
        }

        public void AppendPath(NSBezierPath path)
        {
            foreach (var e in path.elements) elements.Add((e.Kind, (CGPoint[])e.Points.Clone()));
            CurrentPoint = path.CurrentPoint;
        }

        public static NSBezierPath FromRect(CGRect rect) { var p = new NSBezierPath(); p.AppendPathWithRect(rect); return p; }
        public static NSBezierPath FromOvalInRect(CGRect rect) { var p = new NSBezierPath(); p.AppendPathWithOvalInRect(rect); return p; }

        public static NSBezierPath FromRoundedRect(CGRect rect, nfloat xRadius, nfloat yRadius)
        {
            // The smaller of the two radii serves both directions in this stub, so corners are
            // always circular; AppKit uses elliptical corners when xRadius and yRadius differ.
            var r = (nfloat)Math.Min(Math.Min(xRadius, yRadius), Math.Min(rect.Width, rect.Height) / 2);
            var p = new NSBezierPath();
            if (r <= 0) { p.AppendPathWithRect(rect); return p; }
            p.MoveTo(new CGPoint(rect.GetMinX() + r, rect.GetMinY()));
            p.AppendPathWithArc(new CGPoint(rect.GetMaxX() - r, rect.GetMinY() + r), r, 270, 360);
            p.AppendPathWithArc(new CGPoint(rect.GetMaxX() - r, rect.GetMaxY() - r), r, 0, 90);
            p.AppendPathWithArc(new CGPoint(rect.GetMinX() + r, rect.GetMaxY() - r), r, 90, 180);
            p.AppendPathWithArc(new CGPoint(rect.GetMinX() + r, rect.GetMinY() + r), r, 180, 270);
            p.ClosePath();
            return p;
        }

        public CGRect Bounds
        {
            get
            {
                // The control points of curves are counted in this stub, so a curve can give a
                // larger box than AppKit's Bounds, which leaves out control points.
                var pts = elements.SelectMany(e => e.Points).ToList();
                if (pts.Count == 0) return CGRect.Empty;
                nfloat minX = pts.Min(p => (double)p.X), minY = pts.Min(p => (double)p.Y), maxX = pts.Max(p => (double)p.X), maxY = pts.Max(p => (double)p.Y);
                return new CGRect(minX, minY, maxX - minX, maxY - minY);
            }
        }

        /// <summary>
        /// This tests only the bounding box in this stub, unlike AppKit, which tests the filled
        /// area of the path.
        /// </summary>
        public bool ContainsPoint(CGPoint point) => Bounds.Contains(point);

        /// <summary>Nothing is drawn.</summary>
        public void Fill() { }
        public void Stroke() { }
        public void SetClip() { }
        public void AddClip() { }
    }

    /// <summary>An image: a name or file and a size. Nothing is decoded beyond what the name says.</summary>
    public class NSImage : NSObject
    {
        public NSImage() { }
        public NSImage(CGSize size) { Size = size; }
        public NSImage(string fileName) { Name = fileName; Size = new CGSize(16, 16); }
        /// <summary>
        /// The data is never read in this stub, so every such image is 16x16 whatever it holds.
        /// </summary>
        public NSImage(NSData data) { Size = new CGSize(16, 16); }
        public NSImage(NSUrl url) { Name = url?.Path ?? url?.AbsoluteString; Size = new CGSize(16, 16); }
        public NSImage(CGImage cgImage, CGSize size) { Size = size; cg = cgImage; }

        readonly CGImage cg;

        public string Name { get; set; }
        public CGSize Size { get; set; }
        public bool Template { get; set; }
        public CGImage CGImage => cg ?? new CGImage((nint)(double)Size.Width, (nint)(double)Size.Height);

        /// <summary>An image of the application's resources with that name (a blank 16x16 placeholder).</summary>
        public static NSImage ImageNamed(string name) => string.IsNullOrEmpty(name) ? null : new NSImage(name);
        /// <summary>
        /// The stream is never read in this stub, unlike AppKit, which decodes the image from it.
        /// </summary>
        public static NSImage FromStream(Stream stream) => new NSImage { Size = new CGSize(16, 16) };

        public void LockFocus() { }
        public void UnlockFocus() { }
        public void Draw(CGRect rect) { }
        public void Draw(CGRect dstSpacePortionRect, CGRect srcSpacePortionRect, NSCompositingOperation op, nfloat requestedAlpha) { }
    }

    public enum NSCompositingOperation : ulong { Clear = 0, Copy = 1, SourceOver = 2, SourceIn = 3 }

    public static class NSGraphics
    {
        public static void RectFill(CGRect rect) { }
        public static void RectClip(CGRect rect) { }
        public static void FrameRect(CGRect rect) { }
    }

    public class NSGraphicsContext : NSObject
    {
        /// <summary>
        /// This is null in this stub even while drawing, unlike AppKit, which gives the current
        /// context during drawing.
        /// </summary>
        public static NSGraphicsContext CurrentContext => null;
        public static void GlobalSaveGraphicsState() { }
        public static void GlobalRestoreGraphicsState() { }
    }

    public class NSCursor : NSObject
    {
        NSCursor(string name) { Name = name; }
        public string Name { get; }
        public static NSCursor CurrentCursor { get; private set; } = new NSCursor("arrow");
        public static NSCursor ArrowCursor => new NSCursor("arrow");
        public static NSCursor CrosshairCursor => new NSCursor("crosshair");
        public static NSCursor DragCopyCursor => new NSCursor("dragCopy");
        public static NSCursor PointingHandCursor => new NSCursor("pointingHand");
        public static NSCursor IBeamCursor => new NSCursor("IBeam");
        public static NSCursor OpenHandCursor => new NSCursor("openHand");
        public static NSCursor ClosedHandCursor => new NSCursor("closedHand");
        public void Set() => CurrentCursor = this;
        public void Push() => CurrentCursor = this;
        /// <summary>
        /// Nothing is restored in this stub, unlike AppKit, which pops the cursor stack and sets
        /// the previous cursor again.
        /// </summary>
        public void Pop() { }
        public static void Hide() { }
        public static void Unhide() { }
    }

    public class NSAppearance : NSObject
    {
        NSAppearance(string name) { Name = name; }
        public string Name { get; }
        public static readonly NSString NameAqua = new NSString("NSAppearanceNameAqua");
        public static readonly NSString NameDarkAqua = new NSString("NSAppearanceNameDarkAqua");
        public static readonly NSString NameVibrantLight = new NSString("NSAppearanceNameVibrantLight");
        public static readonly NSString NameVibrantDark = new NSString("NSAppearanceNameVibrantDark");
        public static NSAppearance GetAppearance(NSString name) => name == null ? null : new NSAppearance(name);
        public static NSAppearance CurrentAppearance { get; set; } = new NSAppearance(NameAqua);
    }
}
