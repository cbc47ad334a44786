/*
 * Keeps an Entry's text to digits only. Each time the native text field reports a change, the
 * Entry's text is rebuilt from its digit characters, so "a1b2" becomes "12". The handler is
 * attached only when the control is an NSTextField and the element is an Entry.
 */
using System.Linq;
using Foundation;
using AppKit;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;

[assembly: Xamarin.Forms.ExportEffect(typeof(SelsaLia.macOS.UI.Effects.NumericKeysOnlyEffect), "NumericKeysOnlyEffect")]
namespace SelsaLia.macOS.UI.Effects
{
    public class NumericKeysOnlyEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            var aView = Control as NSTextField;
            var element = Element as Xamarin.Forms.Entry;

            if (aView == null || element == null)
                return;

            aView.Changed += OnTextChanged;
        }

        protected override void OnDetached()
        {
            var aView = Control as NSTextField;
            if (aView != null)
            {
                aView.Changed -= OnTextChanged;
            }
        }

        private void OnTextChanged(object sender, System.EventArgs args)
        {
            var entry = Element as Entry;

            // char.IsDigit accepts any Unicode decimal digit, not only 0 to 9.
            entry.Text = new string (entry.Text.ToCharArray().Where (c => char.IsDigit(c)).ToArray());
        }
    }
}
