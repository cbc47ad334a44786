using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using ApplicationControl.Core;
using ApplicationInterfaceLib.Core;
using AppKit;
using CoreGraphics;
using log4net;

namespace SelsaLia.macOS.Lib
{
    /// <summary>
    /// Keystrokes as CGEvents posted to the system, so they reach the frontmost application. Keys
    /// are FdKeys (Windows virtual-key numbering with modifier flags); FdKeyHexMapping gives the
    /// macOS key code of each key, HexFdKeyMapping the way back. Windows' Control shortcuts are
    /// Command shortcuts here.
    /// </summary>
    public class MacKeyboard : IKeyboard
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Milliseconds between keystrokes when the caller gives no delay (-1).
        /// </summary>
        private const int DefaultKeyDelay = 10;

        [DllImport("/System/Library/Frameworks/ApplicationServices.framework/Frameworks/CoreGraphics.framework/CoreGraphics", CharSet = CharSet.Unicode)]
        private static extern void CGEventKeyboardSetUnicodeString(IntPtr eventRef, nint length, string text);

        public static readonly Dictionary<FdKey, NSKey> FdKeyHexMapping = new Dictionary<FdKey, NSKey>
        {
            { FdKey.A, NSKey.A }, { FdKey.B, NSKey.B }, { FdKey.C, NSKey.C }, { FdKey.D, NSKey.D }, { FdKey.E, NSKey.E },
            { FdKey.F, NSKey.F }, { FdKey.G, NSKey.G }, { FdKey.H, NSKey.H }, { FdKey.I, NSKey.I }, { FdKey.J, NSKey.J },
            { FdKey.K, NSKey.K }, { FdKey.L, NSKey.L }, { FdKey.M, NSKey.M }, { FdKey.N, NSKey.N }, { FdKey.O, NSKey.O },
            { FdKey.P, NSKey.P }, { FdKey.Q, NSKey.Q }, { FdKey.R, NSKey.R }, { FdKey.S, NSKey.S }, { FdKey.T, NSKey.T },
            { FdKey.U, NSKey.U }, { FdKey.V, NSKey.V }, { FdKey.W, NSKey.W }, { FdKey.X, NSKey.X }, { FdKey.Y, NSKey.Y },
            { FdKey.Z, NSKey.Z },
            { FdKey.D0, NSKey.D0 }, { FdKey.D1, NSKey.D1 }, { FdKey.D2, NSKey.D2 }, { FdKey.D3, NSKey.D3 }, { FdKey.D4, NSKey.D4 },
            { FdKey.D5, NSKey.D5 }, { FdKey.D6, NSKey.D6 }, { FdKey.D7, NSKey.D7 }, { FdKey.D8, NSKey.D8 }, { FdKey.D9, NSKey.D9 },
            { FdKey.F1, NSKey.F1 }, { FdKey.F2, NSKey.F2 }, { FdKey.F3, NSKey.F3 }, { FdKey.F4, NSKey.F4 }, { FdKey.F5, NSKey.F5 },
            { FdKey.F6, NSKey.F6 }, { FdKey.F7, NSKey.F7 }, { FdKey.F8, NSKey.F8 }, { FdKey.F9, NSKey.F9 }, { FdKey.F10, NSKey.F10 },
            { FdKey.F11, NSKey.F11 }, { FdKey.F12, NSKey.F12 }, { FdKey.F13, NSKey.F13 }, { FdKey.F14, NSKey.F14 }, { FdKey.F15, NSKey.F15 },
            { FdKey.F16, NSKey.F16 }, { FdKey.F17, NSKey.F17 }, { FdKey.F18, NSKey.F18 }, { FdKey.F19, NSKey.F19 }, { FdKey.F20, NSKey.F20 },
            { FdKey.NumPad0, NSKey.Keypad0 }, { FdKey.NumPad1, NSKey.Keypad1 }, { FdKey.NumPad2, NSKey.Keypad2 }, { FdKey.NumPad3, NSKey.Keypad3 },
            { FdKey.NumPad4, NSKey.Keypad4 }, { FdKey.NumPad5, NSKey.Keypad5 }, { FdKey.NumPad6, NSKey.Keypad6 }, { FdKey.NumPad7, NSKey.Keypad7 },
            { FdKey.NumPad8, NSKey.Keypad8 }, { FdKey.NumPad9, NSKey.Keypad9 },
            { FdKey.Multiply, NSKey.KeypadMultiply }, { FdKey.Add, NSKey.KeypadPlus }, { FdKey.Subtract, NSKey.KeypadMinus },
            { FdKey.Decimal, NSKey.KeypadDecimal }, { FdKey.Divide, NSKey.KeypadDivide }, { FdKey.NumLock, NSKey.KeypadClear },
            { FdKey.Return, NSKey.Return }, { FdKey.Tab, NSKey.Tab }, { FdKey.Space, NSKey.Space }, { FdKey.Back, NSKey.Delete },
            { FdKey.Delete, NSKey.ForwardDelete }, { FdKey.Escape, NSKey.Escape }, { FdKey.Insert, NSKey.Help },
            { FdKey.Home, NSKey.Home }, { FdKey.End, NSKey.End }, { FdKey.PageUp, NSKey.PageUp }, { FdKey.PageDown, NSKey.PageDown },
            { FdKey.Left, NSKey.LeftArrow }, { FdKey.Right, NSKey.RightArrow }, { FdKey.Up, NSKey.UpArrow }, { FdKey.Down, NSKey.DownArrow },
            { FdKey.CapsLock, NSKey.CapsLock },
            { FdKey.ShiftKey, NSKey.Shift }, { FdKey.RShiftKey, NSKey.RightShift }, { FdKey.ControlKey, NSKey.Control },
            { FdKey.RControlKey, NSKey.RightControl }, { FdKey.Menu, NSKey.Option }, { FdKey.RMenu, NSKey.RightOption },
            { FdKey.LWin, NSKey.Command },
            { FdKey.Oem1, NSKey.Semicolon }, { FdKey.Oemplus, NSKey.Equal }, { FdKey.Oemcomma, NSKey.Comma }, { FdKey.OemMinus, NSKey.Minus },
            { FdKey.OemPeriod, NSKey.Period }, { FdKey.Oem2, NSKey.Slash }, { FdKey.Oem3, NSKey.Grave }, { FdKey.Oem4, NSKey.LeftBracket },
            { FdKey.Oem5, NSKey.Backslash }, { FdKey.Oem6, NSKey.RightBracket }, { FdKey.Oem7, NSKey.Quote },
            { FdKey.VOLUME_MUTE, NSKey.Mute }, { FdKey.VOLUME_DOWN, NSKey.VolumeDown }, { FdKey.VOLUME_UP, NSKey.VolumeUp },
        };

        /// <summary>
        /// The other way: a key code to its FdKey (the first FdKey of a key code when two share it).
        /// </summary>
        public static readonly Dictionary<NSKey, FdKey> HexFdKeyMapping = FdKeyHexMapping
            .GroupBy(kv => kv.Value)
            .ToDictionary(g => g.Key, g => g.First().Key);

        private static readonly Dictionary<FdKey, CGEventFlags> ModifierFlags = new Dictionary<FdKey, CGEventFlags>
        {
            { FdKey.ShiftModifier, CGEventFlags.Shift },
            { FdKey.ControlModifier, CGEventFlags.Control },
            { FdKey.AltModifier, CGEventFlags.Alternate },
            { FdKey.WinModifier, CGEventFlags.Command }
        };

        public void SendText(string text, int postSendKeysDelay = 0)
        {
            if (string.IsNullOrEmpty(text))
                return;

            foreach (char c in text)
            {
                if (c == '\n')
                {
                    PressKey(NSKey.Return, 0, DefaultKeyDelay);
                    continue;
                }
                if (c == '\r')
                    continue;
                if (c == '\t')
                {
                    PressKey(NSKey.Tab, 0, DefaultKeyDelay);
                    continue;
                }

                // The character travels as the event's Unicode string, whatever the keyboard layout.
                foreach (var keyDown in new[] { true, false })
                {
                    var evt = new CGEvent(null, 0, keyDown);
                    CGEventKeyboardSetUnicodeString(evt.Handle, 1, c.ToString());
                    CGEvent.Post(evt, CGEventTapLocation.HID);
                }
                Thread.Sleep(DefaultKeyDelay);
            }

            Wait(postSendKeysDelay);
        }

        public void SendKeys(FdKey keys, SendKeyOptions options = SendKeyOptions.None, int count = 1, int customDelay = -1, int postSendKeysDelay = -1)
        {
            var key = keys & ~FdKey.MODIFIERS;
            if (!FdKeyHexMapping.TryGetValue(key, out var keyCode))
            {
                _log.Warn($"Key {key} is not in FdKeyHexMapping");
                return;
            }

            var flags = ToEventFlags(keys);
            int delay = customDelay < 0 ? DefaultKeyDelay : customDelay;

            switch (options)
            {
                case SendKeyOptions.HoldDown:
                    Post(keyCode, flags, true);
                    break;
                case SendKeyOptions.Release:
                    Post(keyCode, flags, false);
                    break;
                case SendKeyOptions.PressMultipleTimes:
                    for (int i = 0; i < count; i++)
                        PressKey(keyCode, flags, delay);
                    break;
                default:
                    PressKey(keyCode, flags, delay);
                    break;
            }

            Wait(postSendKeysDelay);
        }

        public void SendKeys(List<FdKey> keys, SendKeyOptions options = SendKeyOptions.None, int count = 1, int customDelay = -1, int postSendKeysDelay = -1)
        {
            foreach (var key in keys)
                SendKeys(key, options, count, customDelay, -1);

            Wait(postSendKeysDelay);
        }

        /// <summary>
        /// keys: FdKeys separated by "; ", each written as FdKey.ToString() gives it ("A", "Shift, A").
        /// </summary>
        public void SendKeys(string keys, int customDelay = -1, int postSendKeysDelay = -1)
        {
            var list = new List<FdKey>();
            foreach (var part in (keys ?? string.Empty).Split(';'))
            {
                if (Enum.TryParse(part.Trim(), true, out FdKey key))
                    list.Add(key);
                else if (part.Trim().Length > 0)
                    _log.Warn($"Unknown key '{part.Trim()}'");
            }

            SendKeys(list, SendKeyOptions.None, 1, customDelay, postSendKeysDelay);
        }

        public string GetKeysString(List<FdKey> keys, SendKeyOptions options = SendKeyOptions.None, int count = 1)
        {
            string text = string.Join("; ", keys ?? new List<FdKey>());
            return options == SendKeyOptions.None ? text : $"{text} ({options} x{count})";
        }

        public void SendBoldKeys(int customDelay = -1, int postSendKeysDelay = -1) => SendKeys(FdKey.B | FdKey.WinModifier, SendKeyOptions.None, 1, customDelay, postSendKeysDelay);

        public void SendItalicKeys(int customDelay = -1, int postSendKeysDelay = -1) => SendKeys(FdKey.I | FdKey.WinModifier, SendKeyOptions.None, 1, customDelay, postSendKeysDelay);

        public void SendUnderlineKeys(int customDelay = -1, int postSendKeysDelay = -1) => SendKeys(FdKey.U | FdKey.WinModifier, SendKeyOptions.None, 1, customDelay, postSendKeysDelay);

        public void SendCopyKeys(int customDelay = -1, int postSendKeysDelay = -1) => SendKeys(FdKey.C | FdKey.WinModifier, SendKeyOptions.None, 1, customDelay, postSendKeysDelay);

        public void SendCutKeys(int customDelay = -1, int postSendKeysDelay = -1) => SendKeys(FdKey.X | FdKey.WinModifier, SendKeyOptions.None, 1, customDelay, postSendKeysDelay);

        public void SendPasteKeys(int customDelay = -1, int postSendKeysDelay = -1) => SendKeys(FdKey.V | FdKey.WinModifier, SendKeyOptions.None, 1, customDelay, postSendKeysDelay);

        public void SendScrollUpKeys(int customDelay = -1, int postSendKeysDelay = -1) => SendKeys(FdKey.PageUp, SendKeyOptions.None, 1, customDelay, postSendKeysDelay);

        public void SendScrollDownKeys(int customDelay = -1, int postSendKeysDelay = -1) => SendKeys(FdKey.PageDown, SendKeyOptions.None, 1, customDelay, postSendKeysDelay);

        public void SendDeleteKey(int ct, int customDelay = -1, int postSendKeysDelay = -1) => SendKeys(FdKey.Delete, SendKeyOptions.PressMultipleTimes, ct, customDelay, postSendKeysDelay);

        public void SendSelectAllKeys(int customDelay = -1, int postSendKeysDelay = -1) => SendKeys(FdKey.A | FdKey.WinModifier, SendKeyOptions.None, 1, customDelay, postSendKeysDelay);

        public void SendUndoKeys(int customDelay = -1, int postSendKeysDelay = -1) => SendKeys(FdKey.Z | FdKey.WinModifier, SendKeyOptions.None, 1, customDelay, postSendKeysDelay);

        public void SendCapsLockOn()
        {
            if (!IsCapsLockOn())
                PressKey(NSKey.CapsLock, 0, DefaultKeyDelay);
        }

        public void SendCapsLockOff()
        {
            if (IsCapsLockOn())
                PressKey(NSKey.CapsLock, 0, DefaultKeyDelay);
        }

        public bool IsCapsLockOn()
        {
            return (NSEvent.CurrentModifierFlags & NSEventModifierMask.AlphaShiftKeyMask) == NSEventModifierMask.AlphaShiftKeyMask;
        }

        private static CGEventFlags ToEventFlags(FdKey keys)
        {
            CGEventFlags flags = 0;
            foreach (var modifier in ModifierFlags)
            {
                if ((keys & modifier.Key) == modifier.Key)
                    flags |= modifier.Value;
            }
            return flags;
        }

        private static void PressKey(NSKey keyCode, CGEventFlags flags, int delay)
        {
            Post(keyCode, flags, true);
            Post(keyCode, flags, false);
            Thread.Sleep(delay);
        }

        private static void Post(NSKey keyCode, CGEventFlags flags, bool keyDown)
        {
            CGEvent.Post(new CGEvent(null, (ushort)keyCode, keyDown) { Flags = flags }, CGEventTapLocation.HID);
        }

        private static void Wait(int milliseconds)
        {
            if (milliseconds > 0)
                Thread.Sleep(milliseconds);
        }
    }
}
