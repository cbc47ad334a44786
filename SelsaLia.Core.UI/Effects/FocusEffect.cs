/*
 * A routing effect, resolved by name to a registered platform implementation.
 */
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Effects
{
	public class FocusEffect : RoutingEffect
	{
		public FocusEffect() : base("welrevan.FocusEffect")
		{
		}
	}
}
