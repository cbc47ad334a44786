using Xamarin.Forms;

namespace SelsaLia.Core.UI
{
	public class BorderEffect : RoutingEffect
	{
		/// <summary>
		/// Effect ID "welrevan.BorderEffect" must match the platform export for the border to
		/// appear.
		/// </summary>
		public BorderEffect() : base("welrevan.BorderEffect")
		{
		}
	}
}
