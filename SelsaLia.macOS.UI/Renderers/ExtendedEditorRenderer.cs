/*
 * Renders ExtendedEditor with the stock macOS editor renderer. After the base has set up a new
 * element, it copies the element's Placeholder onto the native control. The property change and
 * dispose overrides only forward to the base.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;
using SelsaLia.Core.UI.Element;
using SelsaLia.macOS.UI.Renderers;
using System.ComponentModel;

[assembly: Xamarin.Forms.ExportRenderer(typeof(SelsaLia.Core.UI.Element.ExtendedEditor), typeof(SelsaLia.macOS.UI.Renderers.ExtendedEditorRenderer))]
namespace SelsaLia.macOS.UI.Renderers
{
	public class ExtendedEditorRenderer : EditorRenderer
	{
		protected override void OnElementChanged (ElementChangedEventArgs<Editor> e)
		{
			base.OnElementChanged (e);

			// This is skipped when the renderer is detached and Element is null.
			if (this.Element != null)
			{
				Control.PlaceholderString = this.Element.Placeholder;
			}
		}


		protected override void OnElementPropertyChanged (object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged (sender, e);
		}

		/// <summary>
		/// This override makes the base call, so base disposal runs for this renderer.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			base.Dispose (disposing);
		}
	}
}
