/*
 * Binds a SkiaSharpButton to a native Skia canvas view that forwards painting to the element and
 * runs its command on mouse-down. When BoldOnMouseOver is set, pointer enter and exit double and
 * halve the element's stroke width and redraw it. The native view raises these mouse notifications
 * from a tracking area that follows its visible rectangle.
 */
using System.ComponentModel;
using AppKit;
using SelsaLia.Core.UI.Element;
using Foundation;
using SkiaSharp.Views.Forms;
using SkiaSharp.Views.Mac;
using Xamarin.Forms.Platform.MacOS;

namespace SelsaLia.macOS.UI.Renderers
{
    public class SkiaSharpButtonRenderer : SKCanvasViewRenderer
    {
        private SkiaSharpButton SkiaButtonElement => Element as SkiaSharpButton;
        private NSSkiaSharpButton SkiaButtonControl => Control as NSSkiaSharpButton;

        /// <summary>
        /// The native view is created before the base call, so the base renderer finds the control
        /// already set; hover hooks follow the element's flag.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<SkiaSharp.Views.Forms.SKCanvasView> e)
        {
            if (Control == null)
            {
                var skView = new NSSkiaSharpButton();
                skView.PaintSurface += OnPaintSurface;

                skView.MouseClicked += HandleMouseClicked;

                SetNativeControl(skView);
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
            // The canvas is redrawn for the new icon.
            if (e.PropertyName == SkiaSharpButton.IconTypeProperty.PropertyName)
            {
                SkiaButtonElement.InvalidateSurface();
            }
        }

        /// <summary>
        /// Adds or removes the hover handlers according to BoldOnMouseOver.
        /// </summary>
        private void UpdateMouseEnterAndExit()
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
        /// Wraps the native surface and image info in Forms paint arguments and passes them to the
        /// element's paint handler.
        /// </summary>
        private void OnPaintSurface(object sender, SkiaSharp.Views.Mac.SKPaintSurfaceEventArgs e)
        {
            (Element as ISKCanvasViewController)?.OnPaintSurface(new SkiaSharp.Views.Forms.SKPaintSurfaceEventArgs(e.Surface, 
                e.Info));
        }

        /// <summary>
        /// Enter and exit are paired, so a width of 2 becomes 4 on enter and 2 again on exit.
        /// </summary>
        private void OnMouseEnter()
        {
            SkiaButtonElement.StrokeWidth = SkiaButtonElement.StrokeWidth * 2f;
            SkiaButtonElement.InvalidateSurface();
        }

        private void OnMouseExit()
        {
            SkiaButtonElement.StrokeWidth = SkiaButtonElement.StrokeWidth / 2f;
            SkiaButtonElement.InvalidateSurface();
        }

        /// <summary>
        /// The command runs only when CanExecute with the same parameter returns true; a null
        /// command does nothing.
        /// </summary>
        private void HandleMouseClicked()
        {
            if (Element is SkiaSharpButton skiaSharpButton)
            {
                if (skiaSharpButton.Command?.CanExecute(skiaSharpButton.CommandParameter) == true)
                {
                    skiaSharpButton.Command?.Execute(skiaSharpButton.CommandParameter);
                }
            }
        }

        private class NSSkiaSharpButton : SkiaSharp.Views.Mac.SKCanvasView
        {
            NSTrackingArea _trackingArea;

            public event System.Action MouseClicked;
            public event System.Action MouseEnter;
            public event System.Action MouseExit;

            public NSSkiaSharpButton()
            {
                // InVisibleRect makes the area follow the visible rectangle, so the Frame given at
                // construction does not limit it.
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

            /// <summary>
            /// Clicks fire on press, and the base mouse-down is not called.
            /// </summary>
            public override void MouseDown(NSEvent theEvent)
            {
                MouseClicked?.Invoke();
            }

            public override void MouseUp(NSEvent theEvent)
            {
                base.MouseUp(theEvent);
            }
        }
    }
}
