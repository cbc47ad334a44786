/*
 * Renders a TitleBar as a WindowHeaderView and paints its background with a gradient layer. On
 * each size change of the element, a three-colour gradient is built for the Dark or Light theme.
 * It is sized to the element and placed at the bottom of the view's layer stack, replacing the one
 * from the previous size change.
 */
using System;
using System.ComponentModel;
using AppKit;
using CoreAnimation;
using SelsaLia.Core.UI.Element;
using SelsaLia.macOS.UI.Controls;
using SelsaLia.macOS.UI.Renderers;
using Foundation;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;

[assembly: Xamarin.Forms.ExportRenderer(typeof(SelsaLia.Core.UI.Element.TitleBar), typeof(SelsaLia.macOS.UI.Renderers.TitleBarRenderer))]
namespace SelsaLia.macOS.UI.Renderers
{
    public class TitleBarRenderer : ViewRenderer<TitleBar, WindowHeaderView>
    {
        private CALayer currentLayer;

        protected override void OnElementChanged(ElementChangedEventArgs<TitleBar> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null) {
                // Each new element gets a new native view and a SizeChanged subscription, which is
                // where the gradient is drawn.
                SetNativeControl(new WindowHeaderView());

                e.NewElement.SizeChanged += OnSizeChanged;
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == VisualElement.IsVisibleProperty.PropertyName) {
                var visible = Element.IsVisible;
            }
        }

        private void OnSizeChanged(object sender, EventArgs e)
        {
            // Layer-backing makes Layer non-null so the gradient can be inserted.
            NativeView.WantsLayer = true;

            var bounds = NativeView.Bounds;
            // When the theme is neither Dark nor Light, this gradient with no colours is the one
            // inserted.
            var gradientLayer = new CAGradientLayer();

            if (Element.ThemeColor == TitleBar.Theme.Dark) {
                var darkGradientLayer = new CAGradientLayer();
                darkGradientLayer.NeedsDisplayOnBoundsChange = true;
                darkGradientLayer.Colors = new[] {
                    NSColor.FromRgb(85, 85, 85).CGColor,
                    NSColor.FromRgb(79, 79, 79).CGColor,
                    NSColor.FromRgb(150, 150, 150).CGColor
                };
                // The first two colours change within the first 5% of the gradient, and the rest
                // blends into the third colour.
                darkGradientLayer.Locations = new[] {
                    new NSNumber(0.025), new NSNumber(0.050), new NSNumber(1)
                };

                // The frame width and height come from the element, and the origin's y from the
                // native bounds.
                darkGradientLayer.Frame = new CoreGraphics.CGRect(0, bounds.Y, Element.Width, Element.Height);
                gradientLayer = darkGradientLayer;
            } else if (Element.ThemeColor == TitleBar.Theme.Light) {
                var lightGradientLayer = new CAGradientLayer();
                lightGradientLayer.NeedsDisplayOnBoundsChange = true;
                lightGradientLayer.Colors = new[] {
                    NSColor.FromRgb(184, 184, 184).CGColor,
                    NSColor.FromRgb(213, 213, 213).CGColor,
                    NSColor.FromRgb(247, 247, 247).CGColor
                };
                lightGradientLayer.Locations = new[] {
                    new NSNumber(0.025), new NSNumber(0.050), new NSNumber(1)
                };

                lightGradientLayer.Frame = new CoreGraphics.CGRect(0, bounds.Y, Element.Width, Element.Height);
                gradientLayer = lightGradientLayer;
            }

            // The first layer goes in at index 0, below any other sublayers; later ones replace it
            // in place, so only one gradient is ever kept.
            if (currentLayer == null) {
                NativeView.Layer.InsertSublayer(gradientLayer, 0);
            } else {
                NativeView.Layer.ReplaceSublayer(currentLayer, gradientLayer);
            }

            currentLayer = gradientLayer;
        }
    }
}
