/*
 * A Grid subclass with no members of its own; it differs from Grid only by type.
 */
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Element
{
    public class LightGrayWindowHeader : Grid
    {
    }
}
