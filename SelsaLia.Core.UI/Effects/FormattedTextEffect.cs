/*
 * A routing effect whose platform implementation is looked up by the name given.
 */
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Effects
{
	public class FormattedTextEffect : RoutingEffect
	{
		public FormattedTextEffect() : base("welrevan.FormattedTextEffect")
		{
		}

	}
}
