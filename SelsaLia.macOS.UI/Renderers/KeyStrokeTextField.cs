/*
 * Captures key strokes in a read-only text field and writes them back to a MacroKeyMapTextBox,
 * both as display text and as an FdKey string. Strokes are recorded on release: KeyDown swallows
 * the event, and KeyUp turns the key code and modifier flags into an FdKey value. A caps-lock flag
 * change is sent into KeyUp through CapsLockPressed, while tab and newline commands go through the
 * command methods. Without AllowMultipleKeys each stroke replaces the recorded text; with it,
 * strokes are appended. Focus changes, including the window losing or regaining key status, are
 * reported through FocusChanged.
 */
namespace SelsaLia.macOS.UI.Renderers
{
    using System;
    using AppKit;
    using ApplicationControl.Core;
    using ApplicationInterfaceLib.Core;
    using Foundation;
    using SelsaLia.Core.UI.Element;
    using SelsaLia.macOS.Lib;
    using WelreVan.Common;
    using System.Linq;

    [Register("KeyStrokeTextField")]
    public class KeyStrokeTextField : NSTextField
    {
        /// <summary>
        /// Raised with true when the field gains focus, and with false when it loses focus or its
        /// window stops being key.
        /// </summary>
        public EventHandler<EventArgs<bool>> FocusChanged;

        /// <summary>
        /// A handler returns true when it has consumed the caps-lock event, which keeps the event
        /// from reaching the base FlagsChanged.
        /// </summary>
        public Func<NSEvent, bool> CapsLockPressed;

        private MacroKeyMapTextBox _element;

        public override bool AcceptsFirstResponder()
        {
            return true;
        }

        private bool HasBeenFirstResponder { get; set; }

        private string _text = string.Empty;
        public KeyStrokeTextField(MacroKeyMapTextBox element)
        {
            this._element = element;
            // _text starts from the element's text, so in multi-key mode new strokes are appended
            // to what was already stored.
            this._text = element.Text;
            Cell = new PaddingTextFieldCell();
            Bordered = true;
            this.BackgroundColor = NSColor.White;
            Bezeled = true;
            BezelStyle = 0;
            Enabled = true;
            // The field is not editable but is selectable, so it can take focus without the text
            // system inserting typed characters.
            Editable = false;
            Selectable = true;
            Delegate = new KeyStrokeTextFieldDelegate();
            this.CapsLockPressed += this.Handle_CapsLockPressed;
        }

        private bool Handle_CapsLockPressed(NSEvent arg)
        {
            // Caps lock produces only a flag change and no key release, so it is passed to KeyUp
            // to be recorded like any other key.
            this.KeyUp(arg);
            return true;
        }

        public string Text
        {
            get
            {
                return this._text;
            }

            set
            {
                this._text = value;
            }
        }

        public override bool BecomeFirstResponder()
        {
            // Focus is reported before the base call, so listeners hear of it even if the field
            // then declines to become first responder.
            this.FocusChanged?.Invoke(this, new EventArgs<bool>(true));

            var result = base.BecomeFirstResponder();

            // The window handlers are attached once per field; without this flag, each focus would
            // add another pair and FocusChanged would fire repeatedly.
            if (!this.HasBeenFirstResponder)
            {
                this.Window.DidResignKey += (object sender, EventArgs e1) =>
                {
                    this.FocusChanged?.Invoke(this, new EventArgs<bool>(false));
                };

                this.Window.DidBecomeKey += (object sender, EventArgs e2) =>
                {
                    // Focus is reported again only when this field's editor is still the window's
                    // first responder.
                    if (this.CurrentEditor != null && this.CurrentEditor == this.Window.FirstResponder)
                    {
                        this.FocusChanged?.Invoke(this, new EventArgs<bool>(true));
                    }
                };

                this.HasBeenFirstResponder = true;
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

            // A remaining field editor means the field still has focus, so loss of focus is
            // reported only once the editor is gone.
            if (this.CurrentEditor == null)
            {
                this.FocusChanged?.Invoke(this, new EventArgs<bool>(false));
            }
        }

        public override void MouseEntered(NSEvent theEvent)
        {
            base.MouseEntered(theEvent);
        }

        public override void KeyUp(NSEvent theEvent)
        {
            this.StringValue = this.GetStringValue(theEvent);
            this._element.Text = this.StringValue;
        }

        public override void FlagsChanged(NSEvent theEvent)
        {
            if (theEvent.KeyCode == 57) // CAPS-LOCK was pressed
            {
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
            if (!this._element.AllowMultipleKeys)
            {
                if (this._element.SpaceForImage)
                {
                    this._text = "       " + this.GetText(theEvent);
                }
                else
                {
                    this._text = this.GetText(theEvent);
                }
                return this._text;
            }

            if (this._text == null)
            {
                if (this._element.SpaceForImage)
                {
                    this._text = "       ";
                }
                else
                {
                    this._text = "";
                }
            }

            // A separator follows only real content: "       A" followed by B gives "       A, B",
            // while the first stroke after the padding gets no comma.
            this._text += (this._text.Trim().Length == 0 ? "" : ", ");
            this._text += this.GetText(theEvent);

            return this._text;
        }

        private string GetText(NSEvent theEvent)
        {
            // accumulate the modifiers into an FdKey value
            // using bitwise comparison to compare the new value with the OR'ed accumulation
            FdKey modifier = 0;
            if (theEvent.KeyCode == 51)
            {
                modifier |= FdKey.Backspace;
            }

            // Each modifier flag in the event adds its left-side FdKey bit, so Command+Shift sets
            // both LeftCommand and LeftShift.
            if ((theEvent.ModifierFlags & NSEventModifierMask.AlternateKeyMask) == NSEventModifierMask.AlternateKeyMask)
            {
                modifier |= FdKey.LeftAlt;
            }

            if ((theEvent.ModifierFlags & NSEventModifierMask.CommandKeyMask) == NSEventModifierMask.CommandKeyMask)
            {
                modifier |= FdKey.LeftCommand;
            }

            if ((theEvent.ModifierFlags & NSEventModifierMask.ControlKeyMask) == NSEventModifierMask.ControlKeyMask)
            {
                modifier |= FdKey.LeftControl;
            }

            if ((theEvent.ModifierFlags & NSEventModifierMask.ShiftKeyMask) == NSEventModifierMask.ShiftKeyMask)
            {
                modifier |= FdKey.LeftShift;
            }

            var key = (NSKey)theEvent.KeyCode;

            // Keypad Enter is folded into Return, so both keys record the same FdKey.
            if (key == NSKey.KeypadEnter)
            {
                key = NSKey.Return;
            }

            // The mapping is searched by value; an unmapped key yields the default FdKey of zero,
            // leaving only the modifier bits.
            modifier |= MacKeyboard.FdKeyHexMapping.FirstOrDefault(km => km.Value == key).Key;

            if (this._element.AllowMultipleKeys)
            {
                this._element.FdKeyString = this._element.FdKeyString ?? "";
                // In multi-key mode FdKeyString collects strokes separated by "; ", while the
                // display text uses ", ".
                this._element.FdKeyString = this._element.FdKeyString + (this._element.FdKeyString.Length == 0
                                                ? ""
                                                : "; ");
                this._element.FdKeyString = this._element.FdKeyString + modifier.ToString();
            }
            else
            {
                this._element.FdKeyString = modifier.ToString();
            }

            return new VirtualKey(modifier).ToString().ToUpper();
        }

        public bool InsertCommand(string commandName)
        {
            // Tab, backtab and newline selectors return true; any other command name returns
            // false.
            if (commandName.Equals("insertTab:") || commandName.Equals("insertBacktab:") || commandName.Equals("insertNewline:"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// This follows the same accumulation as GetStringValue, but the key comes from a command
        /// selector instead of a key event.
        /// </summary>
        public string GetCommandText(string commandName)
        {
            if (!this._element.AllowMultipleKeys)
            {
                if (this._element.SpaceForImage)
                {
                    this._text = "       " + this.GetText(commandName);
                }
                else
                {
                    this._text = this.GetText(commandName);
                }

                return this._text;
            }

            if (this._text == null)
            {
                if (this._element.SpaceForImage)
                {
                    this._text = "       ";
                }
                else
                {
                    this._text = "";
                }
            }

            this._text += (this._text.Trim().Length == 0 ? "" : ", ");
            this._text += this.GetText(commandName);

            return this._text;
        }

        public string GetText(string commandName)
        {
            if (commandName == null)
            {
                return string.Empty;
            }

            FdKey modifier = 0;

            // Only insertTab: and insertNewline: produce a key; any other name, including
            // insertBacktab:, returns an empty string and leaves FdKeyString unchanged.
            if (commandName.Equals("insertTab:"))
            {
                modifier = FdKey.Tab;
            }
            else if (commandName.Equals("insertNewline:"))
            {
                modifier = FdKey.Enter;
            }
            else
            {
                return string.Empty;
            }

            if (this._element.AllowMultipleKeys)
            {
                this._element.FdKeyString = this._element.FdKeyString ?? "";
                this._element.FdKeyString = this._element.FdKeyString + (this._element.FdKeyString.Length == 0
                                                ? ""
                                                : "; ");
                this._element.FdKeyString = this._element.FdKeyString + modifier.ToString();
            }
            else
            {
                this._element.FdKeyString = modifier.ToString();
            }

            return new VirtualKey(modifier).ToString().ToUpper();
        }

        public override void KeyDown(NSEvent theEvent)
        {
            // Key presses are swallowed, so nothing is recorded or inserted until the key is
            // released in KeyUp.
            return;
        }
    }
}
