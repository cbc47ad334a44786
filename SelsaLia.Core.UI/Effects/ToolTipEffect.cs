/*
 * A routing effect that exposes its resolution name publicly as EffectID.
 */
using WelreVan.Common;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Effects
{
	public class ToolTipEffect : RoutingEffect
	{
		public static readonly string EffectID = "welrevan.ToolTipEffect";

		public ToolTipEffect(): base(EffectID)
		{
		}

	}
}
