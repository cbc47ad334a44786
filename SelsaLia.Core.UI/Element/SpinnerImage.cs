using Xamarin.Forms;

namespace SelsaLia.Core.UI.Element
{
    /// <summary>
    /// Busy indicator. Its platform renderer animates the frames of spinner.png for as long as the
    /// view is shown, so the element itself carries no state.
    /// </summary>
    public class SpinnerImage : View
    {
    }
}
