/*
 * Paints the body view with a grey gradient layer that runs from 179 to 247. The layer is built
 * again on each SizeChanged of the element, and the new layer takes the place of the last one, so
 * only one gradient stays at the back.
 */
using AppKit;
using CoreAnimation;
using SelsaLia.Core.UI.Element;
using System;
using Xamarin.Forms.Platform.MacOS;
using Foundation;
using Xamarin.Forms;

namespace SelsaLia.macOS.UI.Renderers
{
    public class LightGrayWindowBodyRenderer : ViewRenderer<LightGrayWindowBody, NSView>
    {
        /// <summary>
        /// The gradient added last, kept so the next resize replaces it instead of stacking a new
        /// one.
        /// </summary>
        private CALayer currentLayer;

        protected override void OnElementChanged(ElementChangedEventArgs<LightGrayWindowBody> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                // No gradient is drawn until the element first reports a size change.
                e.NewElement.SizeChanged += OnSizeChanged;
            }
        }

        private void OnSizeChanged(object sender, EventArgs e)
        {
            // This makes sure the view has a Layer before its sublayers are used.
            NativeView.WantsLayer = true;
            var frame = this.NativeView.Bounds;
            // The layer is sized from the element's Width and Height, with its origin at 0,0.
            var gradientLayer = new CAGradientLayer()
            {
                NeedsDisplayOnBoundsChange = true,
                Colors = new CoreGraphics.CGColor[] {
                    NSColor.FromRgb(179, 179, 179).CGColor,
                    NSColor.FromRgb(247, 247, 247).CGColor
                },
                Frame = new CoreGraphics.CGRect(0, 0, Element.Width, Element.Height)
            };

            // Replaces the earlier gradient when there is one; otherwise index 0 puts it behind
            // every other sublayer.
            if (NativeView.Layer.Sublayers != null && currentLayer != null){
                NativeView.Layer.ReplaceSublayer(currentLayer, gradientLayer);
            }
            else
            {
                NativeView.Layer.InsertSublayer(gradientLayer, 0);
            }
            currentLayer = gradientLayer;
        }
    }
}
