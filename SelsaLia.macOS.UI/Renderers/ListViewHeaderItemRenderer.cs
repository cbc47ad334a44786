/*
 * Renders a ListViewHeaderItem as a native view filled with a gradient from StartColor to
 * EndColor. A transparent click view on top runs the element's Command, and a faint white overlay
 * appears while IsMouseOver is set. A size change or a change to one of those properties rebuilds
 * the gradient and click view at the element's current size. The renderer tracks the current
 * gradient, overlay and click view, so each rebuild swaps layers in place instead of stacking
 * them.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.MacOS;

using AppKit;
using ObjCRuntime;

using SelsaLia.Core.UI.Element;
using SelsaLia.macOS.UI.Renderers;
using WelreVan.Common;

using System.Drawing;
using CoreGraphics;
using CoreAnimation;

using Color = Xamarin.Forms.Color;
using Rectangle = CoreGraphics.CGRect;


[assembly: Xamarin.Forms.ExportRenderer(typeof(SelsaLia.Core.UI.Element.ListViewHeaderItem), typeof(SelsaLia.macOS.UI.Renderers.ListViewHeaderItemRenderer))]
namespace SelsaLia.macOS.UI.Renderers
{
    public class ListViewHeaderItemRenderer : ViewRenderer<ListViewHeaderItem, NSView>
    {
        /// <summary>
        /// The gradient now in the layer tree; later rebuilds replace it at the same position.
        /// </summary>
        private CAGradientLayer _currentGradient;
        /// <summary>
        /// The hover overlay; once created it is never set back to null, only swapped for a visible
        /// or a hidden layer.
        /// </summary>
        private CALayer _currentOverlay;
        /// <summary>
        /// The click view now on top, removed before each new one is added.
        /// </summary>
        private MouseClickView _currentClickView;

        protected override void OnElementChanged(ElementChangedEventArgs<ListViewHeaderItem> e)
        {
            base.OnElementChanged(e);
            // The handler moves from the old element to the new one, so a detached element no
            // longer triggers rebuilds.
            if (e.OldElement != null)
            {
                e.OldElement.SizeChanged -= NewElement_SizeChanged;
            }
            if (e.NewElement != null && NativeView != null)
            {
                e.NewElement.SizeChanged += NewElement_SizeChanged;
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // Changes to the renderer, either color or the hover state all run the same rebuild as
            // a size change.
            if (e.PropertyName == "Renderer" ||
                e.PropertyName == ListViewHeaderItem.StartColorProperty.PropertyName ||
                e.PropertyName == ListViewHeaderItem.EndColorProperty.PropertyName ||
                e.PropertyName == ListViewHeaderItem.IsMouseOverProperty.PropertyName)
            {
                this.NewElement_SizeChanged(null, EventArgs.Empty);
            }
        }

        private void NewElement_SizeChanged(object sender, EventArgs e)
        {
            var element = this.Element;

            // Nothing is drawn until the element has a positive width and height.
            if (element != null && element.Width > 0 && element.Height > 0)
            {
                var startColor = element.StartColor;
                var endColor = element.EndColor;

                var gradient = new CAGradientLayer
                {
                    NeedsDisplayOnBoundsChange = true,
                    Colors =new CoreGraphics.CGColor[] {  startColor.ToCGColor(), endColor.ToCGColor() },
                    Frame = new Rectangle(0, 0, this.Element.Width, this.Element.Height)
                };

                NativeView.WantsLayer = true;
                if (this._currentGradient != null)
                {
                    // Replacing keeps the gradient's place among the sublayers; the first gradient
                    // goes to index 0, behind the rest.
                    NativeView.Layer.ReplaceSublayer(_currentGradient, gradient);
                }
                else
                {
                    NativeView.Layer.InsertSublayer(gradient, 0);
                }
                // Every rebuild replaces the earlier click view with a new one on top.
                _currentClickView?.RemoveFromSuperview();
                _currentClickView = new MouseClickView(new Rectangle(0, 0, element.Width, element.Height),element);
                NativeView.AddSubview(_currentClickView);

                _currentGradient = gradient;

                if (element.IsMouseOver)
                {
                    // A new overlay is built only if none exists or the current one is hidden, so
                    // hovering twice in a row does not stack overlays.
                    if (this._currentOverlay == null || _currentOverlay.Opacity.Equals(0f))
                    {
                        var overlay = new CALayer
                        {
                            NeedsDisplayOnBoundsChange = true,
                            BackgroundColor = NSColor.White.CGColor,
                            Opacity = 0.2f,
                            Frame = new Rectangle(0, 0, this.Element.Width, this.Element.Height)
                        };
                        // The first overlay goes just above the gradient; later ones take the
                        // hidden layer's place.
                        if (this._currentOverlay == null)
                            NativeView.Layer.InsertSublayerAbove(overlay, _currentGradient);
                        else
                            NativeView.Layer.ReplaceSublayer(_currentOverlay, overlay);

                        this._currentOverlay = overlay;
                    }
                }
                else if (this._currentOverlay != null)
                {
                    // Hiding swaps in a transparent layer rather than removing it: hover on adds a
                    // 0.2 layer, hover off swaps in an opacity-0 layer, and the next hover
                    // replaces that layer again.
                    var newOverlay = new CALayer
                    {
                        BackgroundColor = NSColor.Clear.CGColor,
                        Opacity = 0f
                    };
                    NativeView.Layer.ReplaceSublayer(this._currentOverlay, newOverlay);
                    this._currentOverlay = newOverlay;
                }
            }
        }

        class MouseClickView : NSView
        {
            ListViewHeaderItem _element = null;
            public MouseClickView(Rectangle frameRect, ListViewHeaderItem element) : base(frameRect)
            {
                this._element = element;
            }

            /// <summary>
            /// Returning true lets a click on an inactive window reach this view instead of only
            /// activating the window.
            /// </summary>
            public override bool AcceptsFirstMouse(NSEvent theEvent)
            {
                return true;
            }

            public override void MouseDragged(NSEvent theEvent)
            {
                base.MouseDragged(theEvent);
            }
            public override void MouseDown(NSEvent theEvent)
            {
                base.MouseDown(theEvent);
                // Only the first click of a sequence runs the command; the second MouseDown of a
                // double click has ClickCount 2.
                if (theEvent.ClickCount == 1)
                {
                    onClick(theEvent);
                }
            }

            private void onClick(NSEvent theEvent)
            {
                if (_element == null) return;
                // The command runs only if it exists and CanExecute allows it for
                // CommandParameter.
                if (_element.Command != null && _element.Command.CanExecute(_element.CommandParameter))
                {
                    _element.Command.Execute(_element.CommandParameter);
                }
            }
        }
    }
}
