/*
 * A stack layout whose RenderGradient raises PropertyChanged named "RenderPillTray" as a signal to
 * listeners.
 */
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Layouts
{
	public class PillTray : StackLayout
	{
		public void RenderGradient()
		{
			OnPropertyChanged("RenderPillTray");
		}
	}
}
