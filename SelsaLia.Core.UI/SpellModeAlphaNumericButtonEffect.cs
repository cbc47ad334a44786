/*
 * Routes to the platform effect resolved as welrevan.SpellModeAlphaNumericButtonEffect; declares
 * no members.
 */
using Xamarin.Forms;

namespace SelsaLia.Core.UI
{
	public class SpellModeAlphaNumericButtonEffect : RoutingEffect
	{
		public SpellModeAlphaNumericButtonEffect() : base("welrevan.SpellModeAlphaNumericButtonEffect")
		{
		}
	}
}
