/*
 * Captures key strokes into a field that the user cannot type into. Key-up events, plus the key
 * code 0x39 flag change that the code routes to CapsLockPressed, become FdKey flags. These are
 * stored as text in the element's FdKeyString and shown as an uppercase key name in the field and
 * the element's Text. Tab and newline arrive as command names through InsertCommand and
 * GetCommandText. In single-key mode each stroke replaces the last; in multi-key mode strokes are
 * appended, with ", " in the display and "; " in FdKeyString. FocusChanged reports focus gained or
 * lost from responder, window-key and end-of-editing events.
 */
using System;
using AppKit;
using ApplicationInterfaceLib.Core;
using Foundation;
using SelsaLia.Core.UI.Element;
using Xamarin.Forms;
using ApplicationControl.Core;
using System.Linq;
using SelsaLia.macOS.Lib;
using WelreVan.Common;

namespace SelsaLia.macOS.UI.Renderers
{
    [Register("KeyStrokeTextField")]
    public class KeyStrokeTextField : NSTextField
    {
        public EventHandler<EventArgs<bool>> FocusChanged;
        /// <summary>
        /// A handler that returns true stops the base flag handling; the constructor subscribes one
        /// that treats the event as a key stroke.
        /// </summary>
        public Func<NSEvent, bool> CapsLockPressed;

        public override bool AcceptsFirstResponder()
        {
            return true;
        }

        /// <summary>
        /// Makes the window handlers in BecomeFirstResponder attach only once per instance.
        /// </summary>
        private bool HasBeenFirstResponder { get; set; }

        private MacroKeyMapTextBox _element;
        /// <summary>
        /// Running display text that multi-key mode appends to; it is seeded from the element's
        /// text, which may be null.
        /// </summary>
        private string _text = string.Empty;

        public KeyStrokeTextField(MacroKeyMapTextBox element)
        {
            _element = element;
            _text = element.Text;

            Cell = new PaddingTextFieldCell();
            Bordered = true;
            BackgroundColor = NSColor.White;
            Bezeled = true;
            BezelStyle = NSTextFieldBezelStyle.Square;
            Enabled = true;
            // Not editable, so typed characters are never inserted; the text is written only by
            // KeyUp and the command path.
            Editable = false;
            Selectable = true;
            Delegate = new KeyStrokeTextFieldDelegate();

            CapsLockPressed += Handle_CapsLockPressed;
        }

        /// <summary>
        /// Feeds the flag-change event through KeyUp so it is recorded like any other key, and
        /// returns true so FlagsChanged skips base handling.
        /// </summary>
        private bool Handle_CapsLockPressed(NSEvent arg)
        {
            KeyUp(arg);
            return true;
        }

        /// <summary>
        /// Changing this moves the point that multi-key mode appends to, but it does not refresh
        /// StringValue.
        /// </summary>
        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                _text = value;
            }
        }

        public override bool BecomeFirstResponder()
        {
            // Raised before the base call and whatever its result is.
            FocusChanged?.Invoke(this, new EventArgs<bool>(true));

            var result = base.BecomeFirstResponder();

            if (!HasBeenFirstResponder)
            {
                // DidResignKey always reports lost focus, but DidBecomeKey reports focus only when
                // this field's editor is the window's first responder.
                Window.DidResignKey += (sender, e1) =>
                {
                    FocusChanged?.Invoke(this, new EventArgs<bool>(false));
                };
                Window.DidBecomeKey += (sender, e2) =>
                {
                    if (CurrentEditor != null && CurrentEditor == Window.FirstResponder)
                    {
                        FocusChanged?.Invoke(this, new EventArgs<bool>(true));
                    }
                };

                HasBeenFirstResponder = true;
            }

            return result;
        }

        public override bool ResignFirstResponder()
        {
            return base.ResignFirstResponder();
        }

        public override void DidEndEditing(NSNotification notification)
        {
            base.DidEndEditing(notification);

            // A null editor means editing has really ended, not moved within the field.
            if (CurrentEditor == null)
            {
                FocusChanged?.Invoke(this, new EventArgs<bool>(false));
            }
        }

        public override void MouseEntered(NSEvent theEvent)
        {
            base.MouseEntered(theEvent);
        }

        public override void KeyUp(NSEvent theEvent)
        {
            // The same built string goes to the native field and back to the element.
            StringValue = GetStringValue(theEvent);
            _element.Text = StringValue;
        }

        public override void FlagsChanged(NSEvent theEvent)
        {
            if (theEvent.KeyCode == 0x39)
            {
                // do the Capslock thing
                if (CapsLockPressed?.Invoke(theEvent) != true)
                {
                    base.FlagsChanged(theEvent);
                }
            }
            else
            {
                base.FlagsChanged(theEvent);
            }
        }

        private string GetStringValue(NSEvent theEvent)
        {
            if (!_element.AllowMultipleKeys)
            {
                // Example: with SpaceForImage and key A, the text becomes seven spaces plus "A",
                // replacing any earlier key.
                if (_element.SpaceForImage)
                {
                    //If _text is set outside of the control it will not overwrite, so this has to be the default "       " + text
                    _text = "       " + GetText(theEvent);
                }
                else
                {
                    _text = GetText(theEvent);
                }

                return _text;
            }
            else
            {
                if (_text == null)
                {
                    if (_element.SpaceForImage)
                    {
                        _text = "       ";
                    }
                    else
                    {
                        _text = "";
                    }
                }

                // Trim treats a blank or image-padding-only text as empty, so there is no leading
                // comma. Example: "" then A gives "A", and a later B gives "A, B".
                _text += _text.Trim().Length == 0 ? "" : ", ";
                _text += GetText(theEvent);

                return _text;
            }            
        }

        private string GetText(NSEvent theEvent)
        {
            // Modifiers are recorded as the RIGHT_ variants whichever side was pressed, and the
            // key itself is OR'd in after them.
            FdKey keyFlags = 0;

            if (theEvent.KeyCode == (ushort)NSKey.Delete)
            {
                keyFlags |= FdKey.BACKSPACE;
            }
            if ((theEvent.ModifierFlags & NSEventModifierMask.AlternateKeyMask) == NSEventModifierMask.AlternateKeyMask)
            {
                keyFlags |= FdKey.RIGHT_ALT;
            }
            if ((theEvent.ModifierFlags & NSEventModifierMask.CommandKeyMask) == NSEventModifierMask.CommandKeyMask)
            {
                keyFlags |= FdKey.RIGHT_COMMAND;
            }
            if ((theEvent.ModifierFlags & NSEventModifierMask.ControlKeyMask) == NSEventModifierMask.ControlKeyMask)
            {
                keyFlags |= FdKey.RIGHT_CTRL;
            }
            if ((theEvent.ModifierFlags & NSEventModifierMask.ShiftKeyMask) == NSEventModifierMask.ShiftKeyMask)
            {
                keyFlags |= FdKey.RIGHT_SHIFT;
            }

            var key = (NSKey)theEvent.KeyCode;

            // Keypad Enter is folded into Return so both look up the same FdKey.
            if (key == NSKey.KeypadEnter)
            {
                key = NSKey.Return;
            }

            keyFlags |= MacKeyboard.FdKeyHexMapping.FirstOrDefault(km => km.Value == key).Key;

            //Add to fdFlags with a "; " separation
            if (_element.AllowMultipleKeys)
            {
                _element.FdKeyString = _element.FdKeyString ?? "";
                // Example: an empty FdKeyString plus A gives "A", and a later B gives "A; B";
                // single-key mode overwrites it instead.
                _element.FdKeyString = _element.FdKeyString + (_element.FdKeyString.Length == 0 ? "" : "; ");
                _element.FdKeyString = _element.FdKeyString + keyFlags;
            }
            else
            {
                _element.FdKeyString = keyFlags.ToString();
            }

            return new VirtualKey(keyFlags).ToString().ToUpper();
        }


        public bool InsertCommand(string commandName)
        {
            // Only tab, backtab and newline are reported as handled.
            if (commandName.Equals("insertTab:") || commandName.Equals("insertBacktab:") || commandName.Equals("insertNewline:"))
            {
                return true;
            }

            return false;
        }

        public string GetCommandText(string commandName)
        {
            // Mirrors GetStringValue, but the key comes from the command name.
            if (!_element.AllowMultipleKeys)
            {
                if (_element.SpaceForImage)
                {
                    //If _text is set outside of the control it will not overwrite, so this has to be the default "       " + text
                    _text = "       " + GetText(commandName);
                }
                else
                {
                    _text = GetText(commandName);
                }

                return _text;
            }
            else
            {
                if (_text == null)
                {
                    if (_element.SpaceForImage)
                    {
                        _text = "       ";
                    }
                    else
                    {
                        _text = "";
                    }
                }

                _text += _text.Trim().Length == 0 ? "" : ", ";
                _text += GetText(commandName);

                return _text;
            }
        }

        public string GetText(string commandName)
        {
            if(commandName == null)
            {
                return string.Empty;
            }

            FdKey keyFlags = 0;

            // Only tab and newline map to keys; any other name, backtab included, returns empty
            // and leaves FdKeyString unchanged.
            if(commandName.Equals("insertTab:"))
            {
                keyFlags = FdKey.Tab;
            }
            else if (commandName.Equals("insertNewline:"))
            {
                keyFlags = FdKey.ENTER;
            }
            else
            {
                return string.Empty;
            }

            //Add to fdFlags with a "; " separation
            if (_element.AllowMultipleKeys)
            {
                _element.FdKeyString = _element.FdKeyString ?? "";
                _element.FdKeyString = _element.FdKeyString + (_element.FdKeyString.Length == 0 ? "" : "; ");
                _element.FdKeyString = _element.FdKeyString + keyFlags;
            }
            else
            {
                _element.FdKeyString = keyFlags.ToString();
            }

            return new VirtualKey(keyFlags).ToString().ToUpper();
        }

        /// <summary>
        /// Left empty so that key-down does no default processing; strokes are recorded only on key
        /// up.
        /// </summary>
        public override void KeyDown(NSEvent theEvent)
        {
        }
    }
}
