/*
 * Registers a renderer for Button that shows the native macOS button without a border once both
 * element and control exist.
 */
using SelsaLia.macOS.UI.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;

[assembly: ExportRenderer(typeof(Button), typeof(BorderlessButtonRenderer))]
namespace SelsaLia.macOS.UI.Renderers
{
	public class BorderlessButtonRenderer : ButtonRenderer
	{
		protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
		{
			base.OnElementChanged(e);

			if (e.NewElement != null && Control is not null)
			{
				Control.Bordered = false;
			}
		}
	}
}
