/*
 * Builds the header's native view, then on each SizeChanged of the element builds a three-stop
 * grey gradient and puts it at the back of the layer stack in place of the last one. Locations
 * 0.025, 0.05 and 1 make a thin band: the 184 grey holds for the first 2.5%, shades to 213 by 5%
 * and then fades to 247 over the rest.
 */
using SelsaLia.macOS.UI.Controls;
using SelsaLia.Core.UI.Element;
using System;
using CoreAnimation;
using AppKit;
using CoreGraphics;
using Xamarin.Forms.Platform.MacOS;
using Foundation;
using Xamarin.Forms;

namespace SelsaLia.macOS.UI.Renderers
{
    public class LightGrayWindowHeaderRenderer : ViewRenderer<LightGrayWindowHeader, WindowHeaderView>
    {
        /// <summary>
        /// The gradient inserted last; null until the first size change.
        /// </summary>
        private CALayer currentLayer;

        protected override void OnElementChanged(ElementChangedEventArgs<LightGrayWindowHeader> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                // A new WindowHeaderView is set for every new element.
                SetNativeControl(new WindowHeaderView());
                e.NewElement.SizeChanged += OnSizeChanged;
            }
        }


        private void OnSizeChanged(object sender, EventArgs e)
        {
            // Turns on layer backing so NativeView.Layer exists before sublayers are inserted.
            NativeView.WantsLayer = true;
            CGRect frame = NativeView.Bounds;
            // The frame takes its y from the view bounds and its size from the element.
            var gradientLayer = new CAGradientLayer() {
                NeedsDisplayOnBoundsChange = true,
                Colors = new CGColor[] {
                    NSColor.FromRgb(184, 184, 184).CGColor,
                    NSColor.FromRgb(213, 213, 213).CGColor,
                    NSColor.FromRgb(247, 247, 247).CGColor
                },
                Locations = new NSNumber[] { 0.025, 0.05, 1d},
                Frame = new CGRect(0, frame.Y, Element.Width, Element.Height)
            };

            // The first gradient goes to index 0, behind other sublayers; later ones replace it
            // where it sits.
            if (currentLayer == null)
            {
                NativeView.Layer.InsertSublayer(gradientLayer, 0);
            }
            else
            {
                NativeView.Layer.ReplaceSublayer(currentLayer, gradientLayer);
            }
            currentLayer = gradientLayer;

        }
    }
}
