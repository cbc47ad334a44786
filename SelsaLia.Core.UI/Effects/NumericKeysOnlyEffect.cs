/*
 * A routing effect, resolved by name to a registered platform implementation.
 */
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Effects
{
	public class NumericKeysOnlyEffect : RoutingEffect
	{
		public NumericKeysOnlyEffect() : base("welrevan.NumericKeysOnlyEffect")
		{
		}
	}
}
