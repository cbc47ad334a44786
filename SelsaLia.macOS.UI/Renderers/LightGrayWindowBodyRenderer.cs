/*
 * Paints a light-gray two-color gradient behind a LightGrayWindowBody on macOS. Attaching a new
 * element subscribes to its SizeChanged event. Each size change then builds a fresh
 * CAGradientLayer sized to the element and puts it at the back of the native view's layer. The
 * layer held in currentLayer is swapped out, so resizes do not stack gradients.
 */
using AppKit;
using CoreAnimation;
using CoreGraphics;
using SelsaLia.Core.UI.Element;
using Foundation;
using System;
using Xamarin.Forms.Platform.MacOS;

[assembly: Xamarin.Forms.ExportRenderer(typeof(SelsaLia.Core.UI.Element.LightGrayWindowBody), typeof(SelsaLia.macOS.UI.Renderers.LightGrayWindowBodyRenderer))]
namespace SelsaLia.macOS.UI.Renderers
{
    public class LightGrayWindowBodyRenderer : ViewRenderer<LightGrayWindowBody, NSView>
    {
        /// <summary>
        /// The gradient inserted by the last size change, kept so the next one can replace it in
        /// place.
        /// </summary>
        CALayer currentLayer;
        protected override void OnElementChanged(ElementChangedEventArgs<LightGrayWindowBody> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement is not null)
            {
                // Nothing is painted until the element first reports a size, because the gradient
                // is only built here.
                e.NewElement.SizeChanged += OnSizeChanged;
            }
        }

        private void OnSizeChanged(object sender, EventArgs e)
        {
            // The view must be layer-backed before NativeView.Layer is used below.
            NativeView.WantsLayer = true;

            var bounds = NativeView.Bounds;

            // The frame is taken from the element's Width and Height in points, starting at the
            // view's origin.
            var newLayer = new CAGradientLayer
            {
                NeedsDisplayOnBoundsChange = true,
                Colors = new CoreGraphics.CGColor[] {
                    NSColor.FromRgb(179, 179, 179).CGColor,
                    NSColor.FromRgb(247, 247, 247).CGColor,

                },
                Frame = new CoreGraphics.CGRect(0, 0, Element.Width, Element.Height)
            };

            // Replace only when an earlier gradient exists, otherwise a second gradient would be
            // added on top.
            if (NativeView.Layer.Sublayers is not null && currentLayer is not null)
            {
                NativeView.Layer.ReplaceSublayer(currentLayer, newLayer);
            }
            else
            {
                // Index 0 keeps the gradient beneath every other sublayer, so content draws above
                // it.
                NativeView.Layer.InsertSublayer(newLayer, 0);
            }

            currentLayer = newLayer;
        }
    }
}
