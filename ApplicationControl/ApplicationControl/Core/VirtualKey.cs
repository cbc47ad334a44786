/*
 * Wraps an FdKey value that combines a key code with modifier flags. It can be built directly or
 * by parsing a readable shortcut such as "Ctrl+." into a form FdKeyConverter accepts. Parsing
 * first normalizes modifier and key spellings with case-insensitive regexes, then maps punctuation
 * and aliases through KeyMap, once for the whole string and again for each '+' segment. ToString
 * goes the other way, giving "CTRL + ALT + SHIFT + CMD + name" with friendlier names for some
 * keys. Equality compares the Key value only.
 */
using ApplicationInterfaceLib.Core;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;

namespace ApplicationControl.Core
{
    public class VirtualKey
    {
        public FdKey Key { get; private set; }
        /// <summary>
        /// Modifier flags and the plain key are split by masking with MODIFIERS and its complement,
        /// so Modifiers | KeyWithoutModifiers gives back Key.
        /// </summary>
        public FdKey Modifiers { get { return Key & FdKey.MODIFIERS; } }
        public FdKey KeyWithoutModifiers { get { return Key & ~FdKey.MODIFIERS; } }
        /// <summary>
        /// Keeps only the low 16 bits of Key and drops any flag bits above them.
        /// </summary>
        public int KeyCode { get { return (int)Key & 0xFFFF; } }

        public bool IsShiftPressed { get { return (Modifiers & FdKey.SHIFT) != 0; } }
        public bool IsControlPressed { get { return (Modifiers & FdKey.CTRL) != 0; } }
        public bool IsAltPressed { get { return (Modifiers & FdKey.ALT) != 0; } }

        public FdKey KeysConverted { get; private set; }

        public VirtualKey(FdKey key)
        {
            Key = key;
        }

        public VirtualKey(string keyStr)
        {
            // Each inserted modifier ends with a space so it stays apart from the text that
            // follows; Trim removes that space when the modifier ends the string. Example:
            // "ctrl+." becomes "Control +.".
            keyStr = Regex.Replace(keyStr, "(?i)ctrl", "Control ");
            keyStr = Regex.Replace(keyStr, "(?i)shift", "Shift ");
            keyStr = Regex.Replace(keyStr, "(?i)alt", "Alt ");
            keyStr = Regex.Replace(keyStr, "(?i)enter", "Return");
            keyStr = Regex.Replace(keyStr, "(?i)Page Down", "PageDown");
            keyStr = Regex.Replace(keyStr, "(?i)PageUp", "PageUp");
            string trimmedKeyStr = keyStr.Trim();
            // A whole-string match handles single keys such as "." or "Page Up". An entry like ">"
            // expands to "Shift + OemPeriod", which then goes through the split below.
            if (KeyMap.ContainsKey(trimmedKeyStr))
            {
                trimmedKeyStr = KeyMap[trimmedKeyStr];
            }
            if (trimmedKeyStr.Contains("+"))
            {
                // Only segments found in KeyMap are replaced, by their mapped text; the other
                // segments keep their spaces. Trace: "Control +." splits into "Control " and ".",
                // and only "." is mapped, giving "Control +OemPeriod".
                var splitKeys = trimmedKeyStr.Split('+');
                for (int k = 0; k < splitKeys.Length; k++)
                {
                    trimmedKeyStr = splitKeys[k].Trim();
                    if (KeyMap.ContainsKey(trimmedKeyStr))
                    {
                        splitKeys[k] = KeyMap[trimmedKeyStr];
                    }
                }
                trimmedKeyStr = string.Join("+", splitKeys);
            }

            // FdKeyConverter does the final parse; KeysConverted keeps that result and Key is set
            // to the same value.
            KeysConverted = (FdKey) new FdKeyConverter()
                .ConvertFromString(trimmedKeyStr);
            Key = KeysConverted;
        }

        public VirtualKey(VirtualKey key)
        {
            Key = key.Key;
        }

        /// <summary>
        /// Modifiers come out in a fixed order, CTRL, ALT, SHIFT, CMD, each followed by " + ". For
        /// example, a Ctrl+Shift+A key gives "CTRL + SHIFT + A".
        /// </summary>
        public override string ToString() {
            string modifierKeys = string.Empty;
            if ((Modifiers & FdKey.CTRL) == FdKey.CTRL)
            {
                modifierKeys += "CTRL + ";
            }
            if ((Modifiers & FdKey.ALT) == FdKey.ALT)
            {
                modifierKeys += "ALT + ";
            }
            if ((Modifiers & FdKey.SHIFT) == FdKey.SHIFT)
            {
                modifierKeys += "SHIFT + ";
            }
            if ((Modifiers & FdKey.CMD) == FdKey.CMD)
            {
                modifierKeys += "CMD + ";
            }

            // The default name is the enum member name, and the switch overrides selected keys
            // with display text. If the key part matches no single member, GetName returns null
            // and only the modifier prefix is returned.
            string keyName = System.Enum.GetName(typeof(FdKey), KeyWithoutModifiers);
            switch (KeyWithoutModifiers)
            {
                case FdKey.SCROLL:
                    keyName = "ScrollLock";
                    break;
                case FdKey.PAGEDOWN:
                    keyName = "PageDown";
                    break;
                case FdKey.BACKSPACE:
                    keyName = "Backspace";
                    break;
                case FdKey.ESCAPE:
                    keyName = "ESC";
                    break;
                case FdKey.BACKQUOTE:
                    keyName = "`";
                    break;
                case FdKey.OPENBRACE:
                    keyName = "[";
                    break;
                case FdKey.CLOSEBRACE:
                    keyName = "]";
                    break;
                case FdKey.BACKSLASH:
                    keyName = "\\";
                    break;
                case FdKey.SEMICOLON:
                    keyName = ";";
                    break;
                case FdKey.QUOTE:
                    keyName = "'";
                    break;
                case FdKey.SLASH:
                    keyName = "/";
                    break;
            }

            return modifierKeys + keyName;
        }

        /// <summary>
        /// Maps typed characters and aliases to names FdKeyConverter parses; each shifted symbol
        /// maps to "Shift + " plus its unshifted key. Because the field is public and static, every
        /// instance shares it.
        /// </summary>
        public static Dictionary<string, string> KeyMap =
            new Dictionary<string, string>()
                {
                    {".", "OemPeriod"},
                    {"`", "Oem3"},
                    {"[", "Oem4"},
                    {"Comma", "Oemcomma"},
                    {",", "Oemcomma"},
                    {"BACKSPACE", "Back"},
                    {"Back Space", "Back"},
                    {"]", "Oem6"},
                    {"'", "Oem7"},
                    {"\\", "Oem102"},
                    {";", "Oem1"},
                    {"=", "Oemplus"},
                    {"-", "OemMinus"},
                    {"|", "Oem5"},
                    {"/", "Oem2"},
                    {">", "Shift + OemPeriod"},
                    {"~", "Shift + Oem3"},                    {"{", "Shift + Oem4"},
                    {"<", "Shift + Oemcomma"},
                    {"}", "Shift + Oem6"},
                    {"\"", "Shift + Oem7"},
                    {":", "Shift + Oem1"},
                    {"+", "Shift + Oemplus"},
                    {"_", "Shift + OemMinus"},
                    {"?", "Shift + Oem2"},
                    {" ", "Space"},
                    {"ESC", "Escape"},
                    {"Page Up", "PageUp"},
                    {"Page Down", "PageDown"}
                };

        private bool Equals(VirtualKey other)
        {
            if (other is null)
            {
                return false;
            }

            return ReferenceEquals(this, other) || other.Key == Key;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (!(obj is VirtualKey))
            {
                return false;
            }

            return Equals((VirtualKey)obj);
        }

        /// <summary>
        /// Equal Key values always give equal KeyCode and Modifiers, so this hash agrees with
        /// Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return (KeyCode * 397) ^ (int)Modifiers;
        }

        /// <summary>
        /// Static object.Equals returns true for two nulls and false when only one is null;
        /// otherwise it calls the Equals(object) override.
        /// </summary>
        public static bool operator==(VirtualKey left, VirtualKey right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(VirtualKey left, VirtualKey right)
        {
            return !Equals(left, right);
        }

        public bool IsEmpty()
        {
            return Key == FdKey.NONE;
        }

        /// <summary>
        /// A shallow copy is a full copy here, because the only state is FdKey values.
        /// </summary>
        public VirtualKey CloneDeep()
        {
            return (VirtualKey)this.MemberwiseClone();
        }
    }
}
