/*
 * Registers a renderer for Xamarin.Forms Button on macOS that keeps the standard Mac button but
 * turns off its border once the native control exists.
 */
using SelsaLia.macOS.UI.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;

[assembly: ExportRenderer(typeof(Button), typeof(BorderlessButtonRenderer))]
namespace SelsaLia.macOS.UI.Renderers
{
    public class BorderlessButtonRenderer : MacButtonRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null && this.Control != null)
            {
                this.Control.Bordered = false;
            }
        }
    }
}
