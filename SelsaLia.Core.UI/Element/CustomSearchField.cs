/*
 * A SearchBar subclass that adds no behaviour of its own.
 */
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Element
{
    public class CustomSearchField:SearchBar
    {
        public CustomSearchField()
        {
        }

    }
}
