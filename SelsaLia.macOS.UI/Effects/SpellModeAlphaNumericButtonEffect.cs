/*
 * Removes the border from the native button's cell when attached; the cast requires the control to
 * be an NSButton, and detaching does not restore the border.
 */
using SelsaLia.Contracts;
using SelsaLia.macOS.UI.Effects;
using log4net;
using AppKit;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;

[assembly: ExportEffect(typeof(SpellModeAlphaNumericButtonEffect), nameof(SpellModeAlphaNumericButtonEffect))]

namespace SelsaLia.macOS.UI.Effects
{
    public class SpellModeAlphaNumericButtonEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            NSButton nsButton = ((NSButton)Control);
            nsButton.Cell.Bordered = false;
        }

        protected override void OnDetached()
        {
        }
    }
}
