/*
 * Mirrors the Forms ScrollView's BackgroundColor onto the native scroll view and its content view.
 * The constructor subscribes to ElementChanged, whose handler moves a PropertyChanged subscription
 * from the old element to the new one and applies the color once. Afterwards, only BackgroundColor
 * changes trigger ApplyBackground. A default or fully transparent color turns background drawing
 * off on both views rather than painting clear.
 */
using AppKit;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.ScrollView), typeof(SelsaLia.macOS.UI.Renderers.MacScrollViewRenderer))]
namespace SelsaLia.macOS.UI.Renderers
{
    public class MacScrollViewRenderer : ScrollViewRenderer
    {
        public MacScrollViewRenderer()
        {
            ElementChanged += OnRendererElementChanged;
        }

        /// <summary>
        /// The old element is detached first so that a replaced ScrollView stops driving this
        /// renderer's background.
        /// </summary>
        private void OnRendererElementChanged(object sender, VisualElementChangedEventArgs e)
        {
            if (e.OldElement != null)
            {
                e.OldElement.PropertyChanged -= OnElementPropertyChanged;
            }

            if (e.NewElement != null)
            {
                e.NewElement.PropertyChanged += OnElementPropertyChanged;
            }

            ApplyBackground();
        }

        /// <summary>
        /// The handler reacts to BackgroundColor only. Other properties are left to the base
        /// renderer's own handling.
        /// </summary>
        private void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == VisualElement.BackgroundColorProperty.PropertyName)
            {
                ApplyBackground();
            }
        }

        private void ApplyBackground()
        {
            if (Element == null)
            {
                return;
            }

            var color = Element.BackgroundColor;

            // Color.Default and any color with alpha 0 or below, such as Color.Transparent, take
            // this branch, so content behind the scroll view shows through.
            if (color == Xamarin.Forms.Color.Default || color.A <= 0)
            {
                DrawsBackground = false;
                BackgroundColor = NSColor.Clear;
                if (ContentView != null)
                {
                    ContentView.DrawsBackground = false;
                    ContentView.BackgroundColor = NSColor.Clear;
                }
                return;
            }

            var nsColor = color.ToNSColor();
            DrawsBackground = true;
            BackgroundColor = nsColor;
            // ContentView may be null before the native view is fully set up. In that case only
            // the outer scroll view is colored.
            if (ContentView != null)
            {
                ContentView.DrawsBackground = true;
                ContentView.BackgroundColor = nsColor;
            }
        }
    }
}
