/*
 * Renders a SkiaSharpButton as a Skia canvas view that turns mouse events into button behaviour.
 * Painting is handed to the element's own PaintSurface handling. A mouse press runs the element's
 * Command when it can run. When BoldOnMouseOver is set, hovering doubles the stroke width and
 * leaving halves it, each time followed by a redraw.
 */
using System;
using System.ComponentModel;
using AppKit;
using CoreGraphics;
using SelsaLia.Core.UI.Element;
using SelsaLia.macOS.UI.Renderers;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using SkiaSharp.Views.Mac;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;
using Frame = Xamarin.Forms.Frame;

[assembly: Xamarin.Forms.ExportRenderer(typeof(SelsaLia.Core.UI.Element.SkiaSharpButton), typeof(SelsaLia.macOS.UI.Renderers.SkiaSharpButtonRenderer))]
namespace SelsaLia.macOS.UI.Renderers
{
    public class SkiaSharpButtonRenderer : SKCanvasViewRenderer
    {
        /// <summary>
        /// Canvas view that raises plain events for press, enter and exit. The tracking area uses
        /// InVisibleRect, so AppKit tracks the visible part of the view rather than the frame
        /// passed in.
        /// </summary>
        class NSSkiaSharpButton : SkiaSharp.Views.Mac.SKCanvasView
        {
            private NSTrackingArea _trackingArea;

            public event Action MouseClicked;
            public event Action MouseEnter;
            public event Action MouseExit;

            public NSSkiaSharpButton()
            {
                _trackingArea = new NSTrackingArea(Frame, NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.InVisibleRect, this, null);
                AddTrackingArea(_trackingArea);
            }

            public override void UpdateTrackingAreas()
            {
                base.UpdateTrackingAreas();
            }

            public override void MouseEntered(NSEvent theEvent)
            {
                base.MouseEntered(theEvent);
                MouseEnter?.Invoke();
            }

            public override void MouseExited(NSEvent theEvent)
            {
                base.MouseExited(theEvent);
                MouseExit?.Invoke();
            }

            public override void MouseDown(NSEvent theEvent)
            {
                // The base method is not called, and the click fires on press, not on release.
                MouseClicked?.Invoke();
            }

            public override void MouseUp(NSEvent theEvent)
            {
                base.MouseUp(theEvent);
            }
        }

        SkiaSharpButton SkiaButtonElement => Element as SkiaSharpButton;

        NSSkiaSharpButton SkiaButtonControl => Control as NSSkiaSharpButton;

        protected override void OnElementChanged(ElementChangedEventArgs<SkiaSharp.Views.Forms.SKCanvasView> e)
        {
            // The native control is made and set only when none exists yet, and before the base
            // call runs.
            if (Control == null)
            {
                var canvasView = new NSSkiaSharpButton();
                canvasView.PaintSurface += OnPaintSurface;
                canvasView.MouseClicked += HandleMouseClicked;

                SetNativeControl(canvasView);
            }

            base.OnElementChanged(e);

            if (Element != null)
            {
                UpdateMouseEnterAndExit();
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == SkiaSharpButton.BoldOnMouseOverProperty.PropertyName)
            {
                UpdateMouseEnterAndExit();
            }

            if (e.PropertyName == SkiaSharpButton.IconTypeProperty.PropertyName)
            {
                SkiaButtonElement.InvalidateSurface();
            }
        }

        /// <summary>
        /// Each call with the flag true adds one more pair of handlers; each call with it false
        /// removes one pair.
        /// </summary>
        void UpdateMouseEnterAndExit()
        {
            if (SkiaButtonElement.BoldOnMouseOver)
            {
                SkiaButtonControl.MouseEnter += OnMouseEnter;
                SkiaButtonControl.MouseExit += OnMouseExit;
            }
            else
            {
                SkiaButtonControl.MouseEnter -= OnMouseEnter;
                SkiaButtonControl.MouseExit -= OnMouseExit;
            }
        }

        /// <summary>
        /// Wraps the native surface and info in the Forms event args so the element's paint
        /// handlers draw on the native surface.
        /// </summary>
        private void OnPaintSurface(object sender, SkiaSharp.Views.Mac.SKPaintSurfaceEventArgs e)
        {
            ((ISKCanvasViewController)Element)?.OnPaintSurface(new SkiaSharp.Views.Forms.SKPaintSurfaceEventArgs(e.Surface, e.Info));
        }

        void OnMouseEnter()
        {
            // Example: width 2 becomes 4 on enter, and OnMouseExit brings it back to 2.
            SkiaButtonElement.StrokeWidth = SkiaButtonElement.StrokeWidth * 2;
            SkiaButtonElement.InvalidateSurface();
        }

        void OnMouseExit()
        {
            SkiaButtonElement.StrokeWidth = SkiaButtonElement.StrokeWidth / 2;
            SkiaButtonElement.InvalidateSurface();
        }

        void HandleMouseClicked()
        {
            if (Element is SkiaSharpButton button)
            {
                // Execute runs only when a Command exists and CanExecute returns true for the
                // parameter.
                if (button.Command?.CanExecute(button.CommandParameter) ?? false)
                {
                    button.Command?.Execute(button.CommandParameter);
                }
            }
        }
    }
}
