/*
 * Editor renderer that runs base setup, and changes to font, text color or text, inside a
 * MacFont.ApplyForNative scope for the element. While MacFont.IsApplying is true, every property
 * change is dropped instead of being passed to the base renderer.
 */
using SelsaLia.macOS.Lib;
using System.ComponentModel;
using Xamarin.Forms.Platform.MacOS;

namespace SelsaLia.macOS.UI.Renderers
{
    public class MacEditorRenderer : EditorRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Editor> e)
        {
            // Detaching, when the new element is null, needs no font scope.
            if (e.NewElement is not null)
            {
                using (MacFont.ApplyForNative(e.NewElement))
                {
                    base.OnElementChanged(e);
                }
            }
            else
            {
                base.OnElementChanged(e);
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Every property change is skipped here, not only font ones.
            if (MacFont.IsApplying is false)
            {
                // Other properties go to the base renderer without the scope.
                if (Element != null && 
                    (e.PropertyName == Xamarin.Forms.Editor.FontFamilyProperty.PropertyName
                     || e.PropertyName == Xamarin.Forms.Editor.FontSizeProperty.PropertyName
                     || e.PropertyName == Xamarin.Forms.Editor.FontAttributesProperty.PropertyName
                     || e.PropertyName == Xamarin.Forms.Editor.TextColorProperty.PropertyName
                     || e.PropertyName == Xamarin.Forms.Editor.TextProperty.PropertyName))
                {
                    using (MacFont.ApplyForNative(Element))
                    {
                        base.OnElementPropertyChanged(sender, e);
                    }
                }
                else
                {
                    base.OnElementPropertyChanged(sender, e);
                }
            }
        }
    }
}
