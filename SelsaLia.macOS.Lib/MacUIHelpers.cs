/*
 * Maps Xamarin.Forms font settings to macOS fonts, and forces the light Aqua appearance. ToNSFont
 * first tries a concrete face name from ResolveFaceName and otherwise falls back to the system
 * font with the requested traits. The ApplyForNative overloads briefly rewrite a label, button or
 * editor so its family names a styled face and its attributes are cleared. They return an
 * IDisposable that restores the original values. A per-thread depth counter, shared with
 * RestoreScope, turns nested calls on the same thread into no-ops until the outer scope is
 * disposed.
 */
using AppKit;
using Foundation;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;

namespace SelsaLia.macOS.Lib
{
    public static class MacFont
    {
        /// <summary>
        /// ThreadStatic gives each thread its own counter, so a scope open on one thread does not
        /// block rewrites on another.
        /// </summary>
        [ThreadStatic] private static int _applyDepth;

        public static bool IsApplying => _applyDepth > 0;

        public static NSFont ToNSFont(Font font)
        {
            return ToNSFont(font.FontFamily, (float)font.FontSize, font.FontAttributes);
        }

        public static NSFont ToNSFont(string family, float size, FontAttributes attributes)
        {
            // Zero or negative sizes fall back to the default system font size.
            if (size <= 0)
                size = (float)NSFont.SystemFontSize;

            bool bold = (attributes & FontAttributes.Bold) != 0;
            bool italic = (attributes & FontAttributes.Italic) != 0;
            string faceName = ResolveFaceName(family, bold, italic);

            if (!string.IsNullOrEmpty(faceName))
            {
                var direct = NSFont.FromFontName(faceName, size);
                // A direct face is accepted when no style is requested, the family is known, or
                // resolution changed the name. For an unknown family such as "Helvetica" with
                // Bold, the face name equals the family, so it is skipped and the bold system font
                // is returned instead.
                if (direct != null && ((!bold && !italic) || IsKnownFamily(family) ||
                    !string.Equals(faceName, family, StringComparison.Ordinal)))
                    return direct;
            }

            // Bold italic is tried first because the italic branch alone would drop the bold
            // trait. If no such font is found, control falls through to the italic branch, then to
            // the bold branch.
            if (bold && italic)
            {
                NSFontDescriptor descriptor = NSFont.SystemFontOfSize(size).FontDescriptor
                    .FontDescriptorWithSymbolicTraits(NSFontSymbolicTraits.Bold | NSFontSymbolicTraits.Italic);
                if (descriptor != null)
                {
                    NSFont font = NSFont.FromDescription(descriptor, size);
                    if (font != null) return font;
                }
            }

            if (italic)
            {
                NSFontDescriptor descriptor = NSFont.SystemFontOfSize(size).FontDescriptor
                    .FontDescriptorWithSymbolicTraits(NSFontSymbolicTraits.Italic);
                if (descriptor != null)
                {
                    NSFont font = NSFont.FromDescription(descriptor, size);
                    if (font != null) return font;
                }
            }

            if (bold)
                return NSFont.BoldSystemFontOfSize(size);

            return NSFont.SystemFontOfSize(size);
        }

        public static IDisposable ApplyForNative(Label label)
        {
            if (label == null) return NopDisposable.Instance;
            return ApplyForNative(label.FontFamily, label.FontAttributes, (family, attrs) =>
            {
                label.FontFamily = family;
                label.FontAttributes = attrs;
            });
        }

        public static IDisposable ApplyForNative(Button button)
        {
            if (button == null) return NopDisposable.Instance;
            return ApplyForNative(button.FontFamily, button.FontAttributes, (family, attrs) =>
            {
                button.FontFamily = family;
                button.FontAttributes = attrs;
            });
        }

        public static IDisposable ApplyForNative(Editor editor)
        {
            if (editor == null) return NopDisposable.Instance;
            return ApplyForNative(editor.FontFamily, editor.FontAttributes, (family, attrs) =>
            {
                editor.FontFamily = family;
                editor.FontAttributes = attrs;
            });
        }

        private static IDisposable ApplyForNative(
            string family, FontAttributes attrs, Action<string, FontAttributes> assign)
        {
            // While a scope is open on this thread, a nested call returns a no-op and leaves the
            // control as the outer scope set it.
            if (_applyDepth > 0)
                return NopDisposable.Instance;

            if (!TryRewrite(family, attrs, out string newFamily, out FontAttributes newAttrs))
                return NopDisposable.Instance;

            // The counter is raised before assign runs, so any code triggered by the assignment
            // sees IsApplying as true. If assign throws, disposing the scope restores the original
            // values and lowers the counter before the exception is rethrown.
            _applyDepth++;
            var scope = new RestoreScope(assign, family, attrs);
            try
            {
                assign(newFamily, newAttrs);
                return scope;
            }
            catch
            {
                scope.Dispose();
                throw;
            }
        }

        private static bool TryRewrite(
            string family, FontAttributes attrs, out string newFamily, out FontAttributes newAttrs)
        {
            newFamily = family;
            newAttrs = attrs;

            bool bold = (attrs & FontAttributes.Bold) != 0;
            bool italic = (attrs & FontAttributes.Italic) != 0;
            // Only a non-empty, known family with Bold or Italic is rewritten. For example, "Open
            // Sans" with Bold becomes family "OpenSans-Bold" with no attributes, so the style is
            // carried by the face name.
            if (string.IsNullOrEmpty(family) || (!bold && !italic))
                return false;
            if (!IsKnownFamily(family))
                return false;

            newFamily = ResolveFaceName(family, bold, italic);
            newAttrs = FontAttributes.None;
            return newFamily != family || newAttrs != attrs;
        }

        private sealed class RestoreScope : IDisposable
        {
            private readonly Action<string, FontAttributes> _assign;
            private readonly string _family;
            private readonly FontAttributes _attrs;
            private bool _disposed;

            public RestoreScope(Action<string, FontAttributes> assign, string family, FontAttributes attrs)
            {
                _assign = assign;
                _family = family;
                _attrs = attrs;
            }

            public void Dispose()
            {
                // The flag lowers the counter only once per scope, and the finally lowers it even
                // if restoring the values throws.
                if (_disposed) return;
                _disposed = true;
                try
                {
                    _assign(_family, _attrs);
                }
                finally
                {
                    _applyDepth--;
                }
            }
        }

        private sealed class NopDisposable : IDisposable
        {
            public static readonly NopDisposable Instance = new NopDisposable();
            public void Dispose() { }
        }

        private static bool IsKnownFamily(string family)
        {
            // Spaces are removed and case is ignored, so "Open Sans" and "opensans" match alike.
            string key = family.Replace(" ", "");
            return key.StartsWith("OpenSans", StringComparison.OrdinalIgnoreCase) ||
                   key.Equals("SegoeUI", StringComparison.OrdinalIgnoreCase) ||
                   key.Equals("SeguoUI", StringComparison.OrdinalIgnoreCase) ||
                   key.Equals("Verdana", StringComparison.OrdinalIgnoreCase) ||
                   key.StartsWith("Verdana-", StringComparison.OrdinalIgnoreCase);
        }

        private static string ResolveFaceName(string family, bool bold, bool italic)
        {
            if (string.IsNullOrEmpty(family)) return null;
            string key = family.Replace(" ", "");

            // SegoeUI and SeguoUI are both served by the Open Sans faces.
            if (key.Equals("SegoeUI", StringComparison.OrdinalIgnoreCase) ||
                key.Equals("SeguoUI", StringComparison.OrdinalIgnoreCase))
                key = "OpenSans";

            if (key.StartsWith("OpenSans", StringComparison.OrdinalIgnoreCase))
                return OpenSansFace(key, bold, italic);

            if (key.StartsWith("Verdana", StringComparison.OrdinalIgnoreCase))
            {
                if (bold && italic) return "Verdana-BoldItalic";
                if (bold) return "Verdana-Bold";
                if (italic) return "Verdana-Italic";
                return "Verdana";
            }

            // Families that match no rule come back unchanged, whatever the bold and italic flags
            // say.
            return family;
        }

        private static string OpenSansFace(string key, bool bold, bool italic)
        {
            // Italic comes from the flag or from a key ending in "Italic". "Bold" in the key
            // counts only when it is not part of Semibold or Extrabold.
            bool wantItalic = italic || key.EndsWith("Italic", StringComparison.OrdinalIgnoreCase);
            bool light = ContainsIgnoreCase(key, "Light");
            bool semibold = ContainsIgnoreCase(key, "Semibold");
            bool extrabold = ContainsIgnoreCase(key, "Extrabold");
            bool isBold = (ContainsIgnoreCase(key, "Bold") && !semibold && !extrabold) || bold;

            // Light takes precedence over Semibold, Semibold over Extrabold, and all three over
            // plain bold. So "OpenSansSemibold" with the bold flag gives "OpenSans-Semibold", and
            // "OpenSansLightItalic" with no flags gives "OpenSansLight-Italic".
            if (light && wantItalic) return "OpenSansLight-Italic";
            if (light) return "OpenSans-Light";
            if (semibold && wantItalic) return "OpenSans-SemiboldItalic";
            if (semibold) return "OpenSans-Semibold";
            if (extrabold && wantItalic) return "OpenSans-ExtraboldItalic";
            if (extrabold) return "OpenSans-Extrabold";
            if (isBold && wantItalic) return "OpenSans-BoldItalic";
            if (isBold) return "OpenSans-Bold";
            if (wantItalic) return "OpenSans-Italic";
            return "OpenSans";
        }

        private static bool ContainsIgnoreCase(string value, string part)
        {
            return value.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
namespace SelsaLia.macOS.Lib
{
    /// <summary>
    /// Forces the light Aqua appearance on the whole application or on a single window; a null
    /// window is ignored.
    /// </summary>
    public static class MacAquaAppearance
    {
        public static NSAppearance Aqua => NSAppearance.GetAppearance(NSAppearance.NameAqua);

        public static void ApplyToApp()
        {
            NSApplication.SharedApplication.Appearance = Aqua;
        }

        public static void Apply(NSWindow window)
        {
            if (window != null)
                window.Appearance = Aqua;
        }
    }
}
