/*
 * A Frame subclass that adds no behaviour of its own.
 */
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Element
{
    public class ElevatedFrame : Xamarin.Forms.Frame
    {
        public ElevatedFrame()
        {

        }
    }
}
