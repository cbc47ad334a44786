/*
 * Subclasses Button without adding any members, so it behaves exactly like Button except where
 * code checks for this type.
 */
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Element
{
    public class BorderlessButton : Button
    {
        public BorderlessButton()
        {
        }
    }
}
