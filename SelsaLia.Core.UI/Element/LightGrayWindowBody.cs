/*
 * Grid layout whose background is transparent from construction, letting what lies behind it show
 * through.
 */
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Element
{
	public class LightGrayWindowBody : Xamarin.Forms.Grid
	{
		public LightGrayWindowBody()
		{
			BackgroundColor = Xamarin.Forms.Color.Transparent;
		}
	}
}
