/*
 * An Editor subclass. Both constructors call only the base constructor, and the IntPtr argument is
 * ignored.
 */
using System;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Element
{
    public class ExtendedEditor: Editor
    {
        public ExtendedEditor(IntPtr ptr) : base()
        {
        }

        public ExtendedEditor(): base()
        {
           
        }

        private void Handle_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Asks the layout to measure the editor again, so its size can follow the text.
            InvalidateMeasure();
        }

    }
}
