/*
 * Routes to the platform effect resolved as welrevan.DragSourceEffect; declares no members.
 */
using Xamarin.Forms;

namespace SelsaLia.Core.UI
{
	public class DragSourceEffect : RoutingEffect
	{
		public DragSourceEffect() : base("welrevan.DragSourceEffect")
		{
		}
	}
}
