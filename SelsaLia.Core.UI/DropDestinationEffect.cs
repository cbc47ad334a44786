/*
 * Routes to the platform effect resolved as welrevan.DropDestinationEffect; declares no members.
 */
using Xamarin.Forms;

namespace SelsaLia.Core.UI
{
	public class DropDestinationEffect : RoutingEffect
	{
		public DropDestinationEffect() : base("welrevan.DropDestinationEffect")
		{
		}
	}
}
