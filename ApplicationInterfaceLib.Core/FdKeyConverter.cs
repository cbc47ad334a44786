using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace ApplicationInterfaceLib.Core
{
    /// <summary>
    /// Converts FdKey values to and from text such as "Control+Shift+A".
    /// </summary>
    public class FdKeyConverter : TypeConverter
    {
        /// <summary>
        /// Sets the order names are written in. ModifierNames must stay index-aligned with this
        /// array.
        /// </summary>
        private static readonly FdKey[] ModifierOrder = { FdKey.Control, FdKey.Shift, FdKey.Alt, FdKey.Command };
        private static readonly string[] ModifierNames = { "Control", "Shift", "Alt", "Command" };

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (!(value is string text))
            {
                return base.ConvertFrom(context, culture, value);
            }

            FdKey key = FdKey.None;
            // Empty parts are skipped, so "" gives FdKey.None and "Control++A" reads as Control+A.
            foreach (string part in text.Split('+').Select(p => p.Trim()).Where(p => p.Length > 0))
            {
                string name = part.Equals("Ctrl", StringComparison.OrdinalIgnoreCase) ? nameof(FdKey.Control) : part;
                // Enum.TryParse also accepts numbers, which the int check turns away.
                if (!Enum.TryParse(name, true, out FdKey parsed) || int.TryParse(name, out _))
                {
                    throw new FormatException($"'{part}' is not a key name");
                }
                // Parts are OR-ed together, so their order does not matter and a repeated part
                // counts once.
                key |= parsed;
            }
            return key;
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType != typeof(string) || !(value is FdKey key))
            {
                return base.ConvertTo(context, culture, value, destinationType);
            }

            var parts = ModifierOrder.Where(m => (key & m) == m).Select(m => ModifierNames[Array.IndexOf(ModifierOrder, m)]).ToList();
            FdKey code = key & ~FdKey.MODIFIERS;
            // The key code follows the modifiers. FdKey.None alone gives "None", while Control
            // with no code gives just "Control".
            if (code != FdKey.None || parts.Count == 0)
            {
                parts.Add(code.ToString());
            }
            return string.Join("+", parts);
        }
    }
}
