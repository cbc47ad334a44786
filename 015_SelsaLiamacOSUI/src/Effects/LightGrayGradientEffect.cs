/*
 * Paints a light-gray vertical gradient behind an element's native view. The gradient is rebuilt
 * on the UI thread whenever the element's width or height changes. The layer from the last rebuild
 * is remembered in currentLayer, so the next rebuild swaps it in place rather than stacking
 * another layer.
 */
using System;
using System.ComponentModel;
using ApplicationControl.Core;
using CoreAnimation;
using CoreGraphics;
using AppKit;
using Xamarin.Forms.Platform.MacOS;

namespace SelsaLia.macOS.UI.Effects
{
    public class LightGrayGradientEffect : PlatformEffect
    {
        CALayer currentLayer;

        public LightGrayGradientEffect()
        {

        }

        protected override void OnAttached()
        {
        }

        protected override void OnDetached()
        {
        }

        protected override void OnElementPropertyChanged(PropertyChangedEventArgs args)
        {
            base.OnElementPropertyChanged(args);

            var control = Control ?? Container;
            if ((args.PropertyName == Xamarin.Forms.VisualElement.HeightProperty.PropertyName || args.PropertyName == Xamarin.Forms.VisualElement.WidthProperty.PropertyName) && control != null)
            {
                UiThreadUtil.Invoke(() =>
                {
                    // Layer backing must be on before the view has a Layer that can take
                    // sublayers.
                    if (!control.WantsLayer)
                    {
                        control.WantsLayer = true;
                    }

                    var visualElement = Element as Xamarin.Forms.VisualElement;

                    CAGradientLayer layer = new CAGradientLayer
                    {
                        NeedsDisplayOnBoundsChange = true,
                        Colors = new CGColor[] { NSColor.FromRgb(179, 179, 179).CGColor, NSColor.FromRgb(247, 247, 247).CGColor },
                        Frame = new CGRect(0, 0, (nfloat)visualElement.Width, (nfloat)visualElement.Height)
                    };

                    // The first rebuild inserts at index 0, so the gradient sits beneath other
                    // sublayers. Later rebuilds replace the previous gradient in its existing
                    // position.
                    if(control.Layer.Sublayers != null && currentLayer != null)
                    {
                        control.Layer.ReplaceSublayer(currentLayer, layer);
                    }
                    else
                    {
                        control.Layer.InsertSublayer(layer, 0);
                    }

                    currentLayer = layer;
                });
            }
        }
    }
}
