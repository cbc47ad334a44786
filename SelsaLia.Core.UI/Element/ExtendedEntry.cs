/*
 * An Entry subclass with a handler that asks for re-measurement when text changes.
 */
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Element
{
    public class ExtendedEntry: Entry
    {
        public ExtendedEntry()
        {
        }

        private void Handle_TextChanged(object sender, TextChangedEventArgs e)
        {
            InvalidateMeasure();
        }


    }
}
