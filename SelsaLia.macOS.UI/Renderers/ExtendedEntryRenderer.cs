/*
 * Renders ExtendedEntry with the stock macOS entry renderer. Once the base renderer has handled an
 * element change, the element's Placeholder is copied onto the native text field. The property
 * change override only forwards to the base.
 */
using Xamarin.Forms.Platform.MacOS;
using Xamarin.Forms;
using SelsaLia.macOS.UI.Renderers;
using System.ComponentModel;
using SelsaLia.Core.UI.Element;
using AppKit;
using CoreGraphics;

[assembly: Xamarin.Forms.ExportRenderer(typeof(SelsaLia.Core.UI.Element.ExtendedEntry), typeof(SelsaLia.macOS.UI.Renderers.ExtendedEntryRenderer))]
namespace SelsaLia.macOS.UI.Renderers
{
    public class ExtendedEntryRenderer : EntryRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            // This is skipped when the Element or Control is null, as after the renderer is detached.
            if (Control != null && this.Element != null)
                Control.PlaceholderString = this.Element.Placeholder;

        }

        /// <summary>
        /// Adds nothing beyond the base handling.
        /// </summary>
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
        }
    }
}
