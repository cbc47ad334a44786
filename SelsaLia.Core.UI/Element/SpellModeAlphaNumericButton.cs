using System;
using SelsaLia.Core.UI.Models;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Element
{
    /// <summary>
    /// Key of the spelling keyboard: shows the glyph's text, is drawn borderless by
    /// SpellModeAlphaNumericButtonEffect and passes each click to the given action with itself as
    /// sender.
    /// </summary>
    public class SpellModeAlphaNumericButton : Button
    {
        public SpellModeAlphaNumericButton(SpellingGlyph glyph, Action<object, EventArgs> clicked)
        {
            Text = glyph.Text;
            Effects.Add(new SpellModeAlphaNumericButtonEffect());
            Clicked += (sender, e) => clicked(sender, e);
        }
    }
}
