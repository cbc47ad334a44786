/*
 * A grid whose render methods raise PropertyChanged with names that aren't its properties, as
 * signals for listeners watching those names.
 */
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Layouts
{
	public class PillGrid : Grid
	{
		public void RenderGradient()
		{
			OnPropertyChanged("RenderPill");
		}

		public void RenderMacroGradient()
		{
			OnPropertyChanged("RenderMacroPill");
		}
	}
}
