/*
 * A routing effect, resolved to a platform effect registered under its name.
 */
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Effects
{
	public class EntryCursorSelectionEffect : RoutingEffect
	{
		public EntryCursorSelectionEffect() : base("welrevan.EntryCursorSelectionEffect")
		{

		}

	}
}
