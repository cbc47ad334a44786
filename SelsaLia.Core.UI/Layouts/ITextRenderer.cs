using Xamarin.Forms;

namespace SelsaLia.Core.UI.Layouts
{
    public interface ITextRenderer
    {
        /// <summary>
        /// Returns the size the text takes when drawn in the given font.
        /// </summary>
        Size MeasureText(string text, Font font);
    }
}
