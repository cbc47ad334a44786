/*
 * A routing effect whose platform implementation is looked up by the name given.
 */
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Effects
{
	public class UnselectTextEffect : RoutingEffect
	{
		public UnselectTextEffect() : base("welrevan.UnselectTextEffect")
		{
		}
	}
}
