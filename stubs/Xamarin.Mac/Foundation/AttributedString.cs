// Stand-in for Xamarin.Mac (macOS host): attributed strings (text with attributes per
// character), with plain RTF and HTML reading and RTF writing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using AppKit;
using CoreGraphics;

namespace Foundation
{
    [Flags]
    public enum NSStringDrawingOptions : ulong
    {
        UsesLineFragmentOrigin = 1,
        UsesFontLeading = 2,
        DisableScreenFontSubstitution = 4,
        UsesDeviceMetrics = 8,
        OneShot = 16,
        TruncatesLastVisibleLine = 32,
    }

    public class NSAttributedStringDocumentAttributes : NSObject
    {
        public NSAttributedStringDocumentAttributes() { }
        public NSAttributedStringDocumentAttributes(NSDictionary dictionary) { Dictionary = dictionary; }
        public NSDictionary Dictionary { get; } = new NSMutableDictionary();
    }

    public class NSTextAlternatives : NSObject
    {
    }

    /// <summary>Text with a dictionary of attributes for each character.</summary>
    public class NSAttributedString : NSObject
    {
        internal string text = string.Empty;
        internal List<NSDictionary> attrs = new List<NSDictionary>();
        static readonly NSDictionary none = new NSDictionary();

        public static readonly NSString UnderlineStyleAttributeName = NSStringAttributeKey.UnderlineStyle;
        public static readonly NSString FontAttributeName = NSStringAttributeKey.Font;
        public static readonly NSString ForegroundColorAttributeName = NSStringAttributeKey.ForegroundColor;
        public static readonly NSString BackgroundColorAttributeName = NSStringAttributeKey.BackgroundColor;
        public static readonly NSString ParagraphStyleAttributeName = NSStringAttributeKey.ParagraphStyle;

        public NSAttributedString() { }
        public NSAttributedString(string str) { SetText(str ?? "", none); }
        public NSAttributedString(string str, NSDictionary attributes) { SetText(str ?? "", attributes ?? none); }
        public NSAttributedString(string str, NSStringAttributes attributes) : this(str, attributes?.Dictionary) { }
        public NSAttributedString(string str, CoreText.CTStringAttributes attributes) : this(str, attributes?.Dictionary) { }
        public NSAttributedString(NSAttributedString other) { CopyFrom(other); }

        /// <summary>Text with the attributes named by the arguments (a null or default argument sets nothing).</summary>
        public NSAttributedString(string str, NSFont font = null, NSColor foregroundColor = null, NSColor backgroundColor = null,
            NSColor strokeColor = null, NSColor underlineColor = null, NSColor strikethroughColor = null,
            NSUnderlineStyle underlineStyle = NSUnderlineStyle.None, NSUnderlineStyle strikethroughStyle = NSUnderlineStyle.None,
            NSParagraphStyle paragraphStyle = null, float strokeWidth = 0, NSShadow shadow = null, NSUrl link = null,
            bool superscript = false, NSTextAttachment attachment = null, NSLigatureType ligature = NSLigatureType.Default,
            float baselineOffset = 0, float kerningAdjustment = 0, float obliqueness = 0, float expansion = 0,
            NSCursor cursor = null, string toolTip = null, int characterShape = 0, NSGlyphInfo glyphInfo = null,
            NSArray writingDirection = null, bool markedClauseSegment = false,
            NSTextLayoutOrientation verticalGlyphForm = NSTextLayoutOrientation.Horizontal,
            NSTextAlternatives textAlternatives = null, NSSpellingState spellingState = NSSpellingState.None)
        {
            var d = new NSMutableDictionary();
            if (font != null) d[NSStringAttributeKey.Font] = font;
            if (foregroundColor != null) d[NSStringAttributeKey.ForegroundColor] = foregroundColor;
            if (backgroundColor != null) d[NSStringAttributeKey.BackgroundColor] = backgroundColor;
            if (strokeColor != null) d[NSStringAttributeKey.StrokeColor] = strokeColor;
            if (underlineColor != null) d[NSStringAttributeKey.UnderlineColor] = underlineColor;
            if (strikethroughColor != null) d[NSStringAttributeKey.StrikethroughColor] = strikethroughColor;
            if (underlineStyle != NSUnderlineStyle.None) d[NSStringAttributeKey.UnderlineStyle] = new NSNumber((long)underlineStyle);
            if (strikethroughStyle != NSUnderlineStyle.None) d[NSStringAttributeKey.StrikethroughStyle] = new NSNumber((long)strikethroughStyle);
            if (paragraphStyle != null) d[NSStringAttributeKey.ParagraphStyle] = paragraphStyle;
            if (strokeWidth != 0) d[NSStringAttributeKey.StrokeWidth] = new NSNumber(strokeWidth);
            if (shadow != null) d[NSStringAttributeKey.Shadow] = shadow;
            if (link != null) d[NSStringAttributeKey.Link] = link;
            if (kerningAdjustment != 0) d[NSStringAttributeKey.KerningAdjustment] = new NSNumber(kerningAdjustment);
            if (baselineOffset != 0) d[NSStringAttributeKey.BaselineOffset] = new NSNumber(baselineOffset);
            if (toolTip != null) d[NSStringAttributeKey.ToolTip] = new NSString(toolTip);
            SetText(str ?? "", d);
        }

        /// <summary>Reads RTF, HTML or plain text.</summary>
        public NSAttributedString(NSData data, NSAttributedStringDocumentAttributes options, out NSError error)
        {
            error = null;
            // The options are ignored and the format is guessed from the first characters, while
            // AppKit honours a document type given in the options.
            CopyFrom(Read(data?.ToString() ?? ""));
        }
        public NSAttributedString(NSData data, NSDictionary options, out NSDictionary resultDocumentAttributes, ref NSError error)
        {
            resultDocumentAttributes = new NSDictionary();
            CopyFrom(Read(data?.ToString() ?? ""));
        }

        public static NSAttributedString CreateWithRTF(NSData rtfData, out NSDictionary docAttributes)
        {
            // The document attributes always come back empty in this stub, unlike AppKit, which
            // reports those of the document it read.
            docAttributes = new NSDictionary();
            return RichText.ReadRtf(rtfData?.ToString() ?? "");
        }
        public static NSAttributedString CreateWithHTML(NSData htmlData, out NSDictionary docAttributes)
        {
            docAttributes = new NSDictionary();
            return RichText.ReadHtml(htmlData?.ToString() ?? "");
        }

        static NSAttributedString Read(string s)
        {
            var t = s.TrimStart();
            if (t.StartsWith(@"{\rtf", StringComparison.Ordinal)) return RichText.ReadRtf(s);
            if (t.StartsWith("<", StringComparison.Ordinal)) return RichText.ReadHtml(s);
            return new NSAttributedString(s);
        }

        internal void SetText(string s, NSDictionary a)
        {
            text = s;
            attrs = Enumerable.Repeat(a ?? none, s.Length).ToList();
        }

        internal void CopyFrom(NSAttributedString other)
        {
            text = other?.text ?? "";
            attrs = other?.attrs.ToList() ?? new List<NSDictionary>();
        }

        public nint Length => text.Length;
        public string Value => text;
        public override string ToString() => text;
        public override string Description => text;
        /// <summary>
        /// Equality here compares the characters only. Foundation's attributed-string equality also
        /// compares the attributes.
        /// </summary>
        internal override bool IsEqualTo(NSObject other) => other is NSAttributedString a && a.text == text;

        public NSDictionary GetAttributes(nint location, out NSRange effectiveRange)
        {
            // A location outside the text gives an empty dictionary and range in this stub, where
            // Foundation raises a range exception.
            if (location < 0 || location >= text.Length)
            {
                effectiveRange = new NSRange(location, 0);
                return new NSDictionary();
            }
            var a = attrs[(int)location];
            int start = (int)location, end = (int)location;
            while (start > 0 && ReferenceEquals(attrs[start - 1], a)) start--;
            while (end + 1 < text.Length && ReferenceEquals(attrs[end + 1], a)) end++;
            effectiveRange = new NSRange(start, end - start + 1);
            return a;
        }

        public NSObject GetAttribute(NSString attribute, nint location, out NSRange effectiveRange) =>
            GetAttributes(location, out effectiveRange).ObjectForKey(attribute);

        /// <summary>The attributes at the start of the range, as a dictionary keyed by attribute name.</summary>
        public NSDictionary GetFontAttributes(NSRange range)
        {
            var d = new NSMutableDictionary();
            if (range.Location >= 0 && range.Location < text.Length)
                foreach (var kv in attrs[(int)range.Location]) d[kv.Key] = kv.Value;
            if (d.ObjectForKey(NSStringAttributeKey.Font) == null) d[NSStringAttributeKey.Font] = NSFont.SystemFontOfSize(NSFont.SystemFontSize);
            return d;
        }

        public NSAttributedString Substring(nint start, nint len)
        {
            var r = new NSAttributedString();
            r.text = text.Substring((int)start, (int)len);
            r.attrs = attrs.GetRange((int)start, (int)len);
            return r;
        }

        /// <summary>The size of the text on one line per paragraph, from the fonts' point sizes.</summary>
        public CGSize Size => Measure(nfloat.MaxValue);

        public CGRect BoundingRectWithSize(CGSize size, NSStringDrawingOptions options)
        {
            // The options are ignored and the text always wraps at the given width.
            var s = Measure(size.Width > 0 ? size.Width : nfloat.MaxValue);
            return new CGRect(0, 0, s.Width, s.Height);
        }

        internal CGSize Measure(nfloat maxWidth)
        {
            nfloat width = 0, height = 0, lineWidth = 0, lineHeight = 0;
            for (int i = 0; i <= text.Length; i++)
            {
                if (i == text.Length || text[i] == '\n')
                {
                    var fontAt = (i < text.Length ? attrs[i] : (text.Length > 0 ? attrs[text.Length - 1] : none)).ObjectForKey(NSStringAttributeKey.Font) as NSFont ?? NSFont.SystemFontOfSize(NSFont.SystemFontSize);
                    if (lineHeight == 0) lineHeight = fontAt.LineHeight;
                    width = Math.Max(width, lineWidth);
                    if (i < text.Length || text.Length == 0 || lineWidth > 0) height += lineHeight;
                    lineWidth = 0; lineHeight = 0;
                    continue;
                }
                var font = attrs[i].ObjectForKey(NSStringAttributeKey.Font) as NSFont ?? NSFont.SystemFontOfSize(NSFont.SystemFontSize);
                var w = font.AdvanceOf(text[i]);
                if (lineWidth + w > maxWidth && lineWidth > 0)
                {
                    width = Math.Max(width, lineWidth);
                    height += Math.Max(lineHeight, font.LineHeight);
                    lineWidth = 0; lineHeight = 0;
                }
                lineWidth += w;
                lineHeight = Math.Max(lineHeight, font.LineHeight);
            }
            return new CGSize(Math.Ceiling(width), Math.Ceiling(height));
        }

        /// <summary>Nothing is drawn.</summary>
        public void DrawAtPoint(CGPoint point) { }
        public void DrawString(CGPoint point) { }
        public void DrawString(CGRect rect) { }
        public void DrawInRect(CGRect rect) { }

        public NSData GetRtf(NSRange range, NSAttributedStringDocumentAttributes options) => NSData.FromString(RichText.WriteRtf(Substring(range.Location, range.Length)));
        public NSData GetRtf(NSRange range, NSDictionary options) => NSData.FromString(RichText.WriteRtf(Substring(range.Location, range.Length)));
        public NSData GetData(NSRange range, NSAttributedStringDocumentAttributes options, out NSError error)
        {
            error = null;
            return GetRtf(range, options);
        }
    }

    public class NSMutableAttributedString : NSAttributedString
    {
        public NSMutableAttributedString() { }
        public NSMutableAttributedString(string str) : base(str) { }
        public NSMutableAttributedString(string str, NSDictionary attributes) : base(str, attributes) { }
        public NSMutableAttributedString(string str, NSStringAttributes attributes) : base(str, attributes) { }
        public NSMutableAttributedString(string str, CoreText.CTStringAttributes attributes) : base(str, attributes) { }
        public NSMutableAttributedString(NSAttributedString other) : base(other) { }

        /// <summary>A copy of the characters.</summary>
        public NSMutableString MutableString => new NSMutableString(text);

        void Clamp(ref NSRange range)
        {
            // Ranges reaching past the text are clipped silently in this stub. Foundation raises a
            // range exception instead.
            var start = (int)Math.Clamp((long)range.Location, 0, text.Length);
            var len = (int)Math.Clamp((long)range.Length, 0, text.Length - start);
            range = new NSRange(start, len);
        }

        void Change(NSRange range, Func<NSDictionary, NSDictionary> change)
        {
            Clamp(ref range);
            var cache = new Dictionary<NSDictionary, NSDictionary>(ReferenceEqualityComparer.Instance);
            for (int i = (int)range.Location; i < range.Location + range.Length; i++)
            {
                var old = attrs[i];
                if (!cache.TryGetValue(old, out var updated))
                    cache[old] = updated = change(old);
                attrs[i] = updated;
            }
        }

        static NSMutableDictionary Copy(NSDictionary d)
        {
            var m = new NSMutableDictionary();
            foreach (var kv in d) m[kv.Key] = kv.Value;
            return m;
        }

        public void AddAttribute(NSString attributeName, NSObject value, NSRange range) => Change(range, d => { var m = Copy(d); m[attributeName] = value; return m; });
        public void RemoveAttribute(string name, NSRange range) => Change(range, d => { var m = Copy(d); m.Remove(new NSString(name)); return m; });
        public void AddAttributes(NSDictionary attributes, NSRange range) => Change(range, d => { var m = Copy(d); foreach (var kv in attributes) m[kv.Key] = kv.Value; return m; });
        public void AddAttributes(NSStringAttributes attributes, NSRange range) => AddAttributes(attributes.Dictionary, range);
        public void SetAttributes(NSDictionary attributes, NSRange range) { var a = Copy(attributes ?? new NSDictionary()); Change(range, d => a); }
        public void SetAttributes(NSStringAttributes attributes, NSRange range) => SetAttributes(attributes?.Dictionary, range);
        public void SetAttributes(CoreText.CTStringAttributes attributes, NSRange range) => SetAttributes(attributes?.Dictionary, range);

        /// <summary>Makes the fonts in the range bold or italic.</summary>
        public void ApplyFontTraits(NSFontTraitMask traitMask, NSRange range) => Change(range, d =>
        {
            var m = Copy(d);
            var font = d.ObjectForKey(NSStringAttributeKey.Font) as NSFont ?? NSFont.SystemFontOfSize(NSFont.SystemFontSize);
            m[NSStringAttributeKey.Font] = font.WithTraits(traitMask);
            return m;
        });

        public void Append(NSAttributedString other)
        {
            text += other.text;
            attrs.AddRange(other.attrs);
        }
        /// <summary>
        /// The extra arguments are ignored here, while Xamarin.Mac appends each of them after the
        /// first.
        /// </summary>
        public void Append(NSAttributedString other, params object[] args) => Append(other);

        public void Insert(NSAttributedString attrString, nint location)
        {
            text = text.Insert((int)location, attrString.text);
            attrs.InsertRange((int)location, attrString.attrs);
        }

        public void Replace(NSRange range, string newValue)
        {
            Clamp(ref range);
            // The new text takes the attributes of the character at the range start, even for an
            // empty range. For an empty range Foundation uses the preceding character when there
            // is one.
            var a = range.Location < attrs.Count ? attrs[(int)range.Location] : attrs.LastOrDefault() ?? new NSDictionary();
            text = text.Substring(0, (int)range.Location) + (newValue ?? "") + text.Substring((int)(range.Location + range.Length));
            attrs.RemoveRange((int)range.Location, (int)range.Length);
            attrs.InsertRange((int)range.Location, Enumerable.Repeat(a, (newValue ?? "").Length));
        }

        public void Replace(NSRange range, NSAttributedString value)
        {
            Clamp(ref range);
            text = text.Substring(0, (int)range.Location) + value.text + text.Substring((int)(range.Location + range.Length));
            attrs.RemoveRange((int)range.Location, (int)range.Length);
            attrs.InsertRange((int)range.Location, value.attrs);
        }

        public void DeleteRange(NSRange range) => Replace(range, "");
        public void SetString(NSAttributedString value) => CopyFrom(value);

        public virtual void BeginEditing() { }
        public virtual void EndEditing() { }
    }

    /// <summary>Plain RTF and HTML reading (text, bold, italic, underline) and RTF writing.</summary>
    internal static class RichText
    {
        static readonly HashSet<string> skipped = new HashSet<string> { "fonttbl", "colortbl", "stylesheet", "info", "pict", "header", "footer", "generator", "listtable", "listoverridetable", "expandedcolortbl", "themedata", "latentstyles", "xmlnstbl", "rsidtbl" };

        struct State { public bool Bold, Italic, Underline, Skip; }

        public static NSAttributedString ReadRtf(string rtf)
        {
            var result = new NSMutableAttributedString();
            var sb = new StringBuilder();
            var state = new State();
            var stack = new Stack<State>();
            var runStart = 0;
            var runState = state;

            void Flush()
            {
                if (sb.Length == runStart) return;
                var piece = sb.ToString(runStart, sb.Length - runStart);
                result.Append(Styled(piece, runState.Bold, runState.Italic, runState.Underline));
                runStart = sb.Length;
            }
            void Emit(string s)
            {
                if (state.Skip || s.Length == 0) return;
                if (state.Bold != runState.Bold || state.Italic != runState.Italic || state.Underline != runState.Underline) { Flush(); runState = state; }
                sb.Append(s);
            }

            int skipChars = 0, uc = 1;
            for (int i = 0; i < rtf.Length; i++)
            {
                char c = rtf[i];
                if (c == '{') { stack.Push(state); continue; }
                if (c == '}') { if (stack.Count > 0) state = stack.Pop(); continue; }
                if (c == '\r' || c == '\n') continue;
                if (c != '\\')
                {
                    if (skipChars > 0) { skipChars--; continue; }
                    Emit(c.ToString());
                    continue;
                }
                if (i + 1 >= rtf.Length) break;
                char n = rtf[i + 1];
                if (n == '\\' || n == '{' || n == '}') { Emit(n.ToString()); i++; continue; }
                if (n == '*') { state.Skip = true; i++; continue; }
                if (n == '\'' && i + 3 < rtf.Length)
                {
                    var hex = rtf.Substring(i + 2, 2);
                    i += 3;
                    if (skipChars > 0) { skipChars--; continue; }
                    if (int.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var b))
                        Emit(Encoding.Latin1.GetString(new[] { (byte)b }));
                    continue;
                }
                if (n == '\n' || n == '\r') { Emit("\n"); i++; continue; }
                if (n == '~') { Emit("\u00a0"); i++; continue; }
                if (!char.IsLetter(n)) { i++; continue; }
                int j = i + 1;
                while (j < rtf.Length && char.IsLetter(rtf[j])) j++;
                var word = rtf.Substring(i + 1, j - i - 1);
                int k = j;
                if (k < rtf.Length && (rtf[k] == '-' || char.IsDigit(rtf[k]))) { k++; while (k < rtf.Length && char.IsDigit(rtf[k])) k++; }
                var hasParam = k > j;
                int param = hasParam && int.TryParse(rtf.Substring(j, k - j), out var p) ? p : 1;
                if (k < rtf.Length && rtf[k] == ' ') k++;
                i = k - 1;
                switch (word)
                {
                    case "par": case "line": Emit("\n"); break;
                    case "tab": Emit("\t"); break;
                    case "b": state.Bold = !hasParam || param != 0; break;
                    case "i": state.Italic = !hasParam || param != 0; break;
                    case "ul": state.Underline = !hasParam || param != 0; break;
                    case "ulnone": state.Underline = false; break;
                    case "plain": state.Bold = state.Italic = state.Underline = false; break;
                    case "uc": uc = param; break;
                    case "u": Emit(((char)(param < 0 ? param + 65536 : param)).ToString()); skipChars = uc; break;
                    case "emdash": Emit("\u2014"); break;
                    case "endash": Emit("\u2013"); break;
                    case "bullet": Emit("\u2022"); break;
                    case "lquote": Emit("\u2018"); break;
                    case "rquote": Emit("\u2019"); break;
                    case "ldblquote": Emit("\u201c"); break;
                    case "rdblquote": Emit("\u201d"); break;
                    default:
                        if (skipped.Contains(word)) state.Skip = true;
                        break;
                }
            }
            Flush();
            return result;
        }

        public static NSAttributedString ReadHtml(string html)
        {
            var result = new NSMutableAttributedString();
            var body = Regex.Replace(html, @"<(script|style|head)[^>]*>.*?</\1>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            int bold = 0, italic = 0, underline = 0;
            foreach (Match m in Regex.Matches(body, @"<(/?)([a-zA-Z0-9]+)[^>]*>|([^<]+)", RegexOptions.Singleline))
            {
                if (m.Groups[3].Success)
                {
                    var t = WebUtility.HtmlDecode(Regex.Replace(m.Groups[3].Value, @"\s+", " "));
                    if (t.Length > 0) result.Append(Styled(t, bold > 0, italic > 0, underline > 0));
                    continue;
                }
                var closing = m.Groups[1].Value == "/";
                var tag = m.Groups[2].Value.ToLowerInvariant();
                var delta = closing ? -1 : 1;
                switch (tag)
                {
                    case "b": case "strong": bold = Math.Max(0, bold + delta); break;
                    case "i": case "em": italic = Math.Max(0, italic + delta); break;
                    case "u": underline = Math.Max(0, underline + delta); break;
                    case "br": result.Append(new NSAttributedString("\n")); break;
                    case "p": case "div": case "li": case "tr": case "h1": case "h2": case "h3":
                        if (closing) result.Append(new NSAttributedString("\n"));
                        break;
                }
            }
            return result;
        }

        static NSAttributedString Styled(string s, bool bold, bool italic, bool underline)
        {
            var d = new NSMutableDictionary();
            var font = NSFont.SystemFontOfSize(12);
            if (bold) font = font.WithTraits(NSFontTraitMask.Bold);
            if (italic) font = font.WithTraits(NSFontTraitMask.Italic);
            d[NSStringAttributeKey.Font] = font;
            if (underline) d[NSStringAttributeKey.UnderlineStyle] = new NSNumber((long)NSUnderlineStyle.Single);
            return new NSAttributedString(s, d);
        }

        /// <summary>
        /// Only bold, italic and underline are written. Fonts, sizes and colours are dropped,
        /// though AppKit's RTF writer keeps them.
        /// </summary>
        public static string WriteRtf(NSAttributedString s)
        {
            var sb = new StringBuilder(@"{\rtf1\ansi\ansicpg1252\deff0{\fonttbl{\f0\fswiss Helvetica;}}\f0\fs24 ");
            bool bold = false, italic = false, underline = false;
            for (int i = 0; i < s.text.Length; i++)
            {
                var a = s.attrs[i];
                var font = a.ObjectForKey(NSStringAttributeKey.Font) as NSFont;
                var b = font != null && font.Traits.HasFlag(NSFontTraitMask.Bold);
                var it = font != null && font.Traits.HasFlag(NSFontTraitMask.Italic);
                var u = a.ObjectForKey(NSStringAttributeKey.UnderlineStyle) is NSNumber n && n.Int64Value != 0;
                if (b != bold) { sb.Append(b ? @"\b " : @"\b0 "); bold = b; }
                if (it != italic) { sb.Append(it ? @"\i " : @"\i0 "); italic = it; }
                if (u != underline) { sb.Append(u ? @"\ul " : @"\ulnone "); underline = u; }
                char c = s.text[i];
                switch (c)
                {
                    case '\\': sb.Append(@"\\"); break;
                    case '{': sb.Append(@"\{"); break;
                    case '}': sb.Append(@"\}"); break;
                    case '\n': sb.Append("\\par\n"); break;
                    case '\r': break;
                    case '\t': sb.Append(@"\tab "); break;
                    default:
                        if (c < 128) sb.Append(c);
                        else sb.Append(@"\u").Append(((int)(short)c).ToString(CultureInfo.InvariantCulture)).Append('?');
                        break;
                }
            }
            sb.Append('}');
            return sb.ToString();
        }
    }
}
