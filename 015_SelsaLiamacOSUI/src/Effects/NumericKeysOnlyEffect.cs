/*
 * Strips every non-digit from an Entry's text each time its native text field reports a change.
 * The handler is wired only when the control is an NSTextField and the element is an Entry.
 */
using System;
using System.Linq;
using AppKit;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;

namespace SelsaLia.macOS.UI.Effects
{
    public class NumericKeysOnlyEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            var textField = Control as NSTextField;
            var entry = Element as Entry;

            if (textField == null || entry == null)
                return;

            textField.Changed += OnTextChanged;
        }

        protected override void OnDetached()
        {
            var textField = Control as NSTextField;
            if (textField != null)
                textField.Changed -= OnTextChanged;
        }

        private void OnTextChanged(object sender, EventArgs args)
        {
            var entry = Element as Entry;
            // Typing "a1b2" leaves "12". Char.IsDigit also accepts non-ASCII decimal digits.
            entry.Text = new string(entry.Text.ToCharArray().Where(c => Char.IsDigit(c)).ToArray());
        }
    }
}
