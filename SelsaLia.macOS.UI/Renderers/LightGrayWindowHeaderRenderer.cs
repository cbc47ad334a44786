/*
 * Gives a LightGrayWindowHeader a WindowHeaderView as its native control and a three-stop gray
 * gradient background. Attaching a new element creates the native view and subscribes to the
 * element's SizeChanged event. Each size change builds a new gradient sized to the element. It
 * inserts that gradient at the back of the layer the first time and afterwards replaces the one
 * held in currentLayer.
 */
using AppKit;
using CoreAnimation;
using SelsaLia.Core.UI.Element;
using SelsaLia.macOS.UI.Controls;
using Foundation;
using System;
using Xamarin.Forms.Platform.MacOS;

[assembly: Xamarin.Forms.ExportRenderer(typeof(SelsaLia.Core.UI.Element.LightGrayWindowHeader), typeof(SelsaLia.macOS.UI.Renderers.LightGrayWindowHeaderRenderer))]
namespace SelsaLia.macOS.UI.Renderers
{
    public class LightGrayWindowHeaderRenderer : ViewRenderer<LightGrayWindowHeader, WindowHeaderView>
    {
        /// <summary>
        /// The gradient added by the last size change, or null before the first one.
        /// </summary>
        CALayer currentLayer;

        protected override void OnElementChanged(ElementChangedEventArgs<LightGrayWindowHeader> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement is not null)
            {
                // A new WindowHeaderView is created for every new element, not only the first.
                SetNativeControl(new WindowHeaderView());

                e.NewElement.SizeChanged += OnSizeChanged;
            }
        }

        private void OnSizeChanged(object sender, EventArgs e)
        {
            NativeView.WantsLayer = true;

            var bounds = NativeView.Bounds;

            // The Locations give a thin dark band before the long blend. For a 40-point header,
            // the first stop falls at 1 point and the second at 2 points. The rest fades to the
            // lightest gray.
            var newLayer = new CAGradientLayer
            {
                NeedsDisplayOnBoundsChange = true,
                Colors = new CoreGraphics.CGColor[] {
                    NSColor.FromRgb(184, 184, 184).CGColor,
                    NSColor.FromRgb(213, 213, 213).CGColor,
                    NSColor.FromRgb(247, 247, 247).CGColor
                },
                Locations = [new(0.025), new(0.05), new(1.0)],
                Frame = new CoreGraphics.CGRect(0, bounds.Y, Element.Width, Element.Height)
            };

            // A null currentLayer marks the first size change, so the gradient is inserted rather
            // than replaced.
            if (currentLayer is null)
            {
                NativeView.Layer.InsertSublayer(newLayer, 0);
            }
            else
            {
                NativeView.Layer.ReplaceSublayer(currentLayer, newLayer);
            }

            currentLayer = newLayer;
        }
    }
}
