/*
 * Paints a two-color gradient, from a mid gray to a near-white, behind an element's native view.
 * The gradient is rebuilt whenever the element's width or height changes. Each rebuild creates a
 * new gradient layer sized to the element and swaps it in for the previous one, which is tracked
 * in currentLayer, so only one gradient is kept. Nothing is drawn until the first size change, and
 * OnDetached leaves the layer in place.
 */
using System;
using System.ComponentModel;
using ApplicationControl.Core;
using AppKit;
using CoreAnimation;
using CoreGraphics;
using SelsaLia.Core.UI;
using ObjCRuntime;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;

[assembly: Xamarin.Forms.ExportEffect(typeof(SelsaLia.macOS.UI.Effects.LightGrayGradientEffect), "LightGrayGradientEffect")]
namespace SelsaLia.macOS.UI.Effects
{
    public class LightGrayGradientEffect : PlatformEffect
    {
        /// <summary>
        /// Gradient added by the last rebuild; it is the layer that the next rebuild replaces.
        /// </summary>
        private CALayer currentLayer;

        public LightGrayGradientEffect() : base()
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
            if ((args.PropertyName == VisualElement.HeightProperty.PropertyName || 
                 args.PropertyName == VisualElement.WidthProperty.PropertyName) &&
                control != null)
            {
                UiThreadUtil.Invoke(() =>
                {
                    if (!control.WantsLayer) {
                        control.WantsLayer = true;
                    }
                    
                    var element = Element as Xamarin.Forms.VisualElement;

                    var gradient = new CAGradientLayer
                    {
                        NeedsDisplayOnBoundsChange = true,
                        Colors = new []
                        {
                            NSColor.FromRgb(179, 179, 179).CGColor,
                            NSColor.FromRgb(247, 247, 247).CGColor                            
                        },
                        Frame = new CGRect(0, 0, (nfloat)element.Width, (nfloat)element.Height),
                    };

                    // On the first call currentLayer is null, so the gradient is inserted at index
                    // 0, below existing sublayers, and the content stays on top. Later calls
                    // replace the previous gradient in place, keeping its position in the stack.
                    if (control.Layer.Sublayers != null && this.currentLayer != null)
                    {
                        control.Layer.ReplaceSublayer(this.currentLayer, gradient);    
                    }
                    else
                    {
                        control.Layer.InsertSublayer(gradient, 0);
                    }

                    this.currentLayer = gradient;
                });
            }
        }
    }
}
