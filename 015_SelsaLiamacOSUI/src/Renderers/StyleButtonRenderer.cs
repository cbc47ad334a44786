/*
 * Renders a Xamarin.Forms StyleButton as an AppKit button on macOS, with a cell that offsets its
 * image and title and a two-color gradient drawn behind it. OnElementChanged configures the native
 * button once and hooks the element's SizeChanged event. OnElementPropertyChanged also calls that
 * handler when colors, hover, enabled state or style change, and it rebuilds the gradient, a white
 * hover overlay and, when enabled, a drag-source subview at the element's current size. The three
 * fields hold the layers and view last added, so each rebuild replaces them instead of stacking
 * new ones. Text, text color and alignment changes go through UpdateText.
 */
using System;
using System.ComponentModel;
using AppKit;
using CoreAnimation;
using CoreGraphics;
using Foundation;
using SelsaLia.Core.UI.Element;
using SelsaLia.macOS.Lib;
using SelsaLia.macOS.UI.Controls;
using SelsaLia.macOS.UI.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;

[assembly: ExportRenderer(typeof(StyleButton), typeof(StyleButtonRenderer))]

namespace SelsaLia.macOS.UI.Renderers
{
    public class StyleButtonRenderer : MacButtonRenderer
    {
        /// <summary>
        /// Gradient layer last inserted into the button's layer; kept so the next rebuild can swap
        /// it in place instead of adding a second one.
        /// </summary>
        private CAGradientLayer _currentGradient;

        /// <summary>
        /// Either the white 0.2-opacity hover layer or a transparent 0-opacity placeholder; stays
        /// null until the mouse first hovers.
        /// </summary>
        private CALayer _currentOverlay;

        /// <summary>
        /// Subview placed over the button while it is enabled; rebuilt on every layout pass and
        /// left null while disabled.
        /// </summary>
        private DragSourceView _currentDragSource;

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement != null)
            {
                // Unhooked from the old element so a reused renderer stops relayouting for it.
                e.OldElement.SizeChanged -= NewElement_SizeChanged;
            }

            if (e.NewElement != null && Control != null)
            {
                // The layers and drag source are sized from Element.Width and Height, so every
                // resize must rerun the layout.
                e.NewElement.SizeChanged += NewElement_SizeChanged;
                var button = e.NewElement as StyleButton;
                // The custom cell shifts the image 10 points and the title 15 points to the right
                // of where AppKit places them. The click target and font lived on the old cell.
                var target = Control.Target;
                var action = Control.Action;
                var font = Control.Font;
                Control.Cell = new CustomButtonCell();
                // Reassigned after the new cell is set, because the values were read from the old
                // one.
                Control.Target = target;
                Control.Action = action;
                Control.Font = font;
                Control.SetButtonType(NSButtonType.MomentaryLight);
                Control.BezelStyle = NSBezelStyle.RegularSquare;
                Control.Bordered = false;
                Control.Image = NSImage.ImageNamed(button.Icon);
                Control.ImagePosition = NSCellImagePosition.ImageLeading;
                Control.ImageHugsTitle = false;
                Control.Alignment = NSTextAlignment.Left;
                Control.ImageScaling = NSImageScale.None;
                Control.Enabled = Element.IsEnabled;
                // Runs after the font is restored, since the plain-title path in UpdateText draws
                // with the control's own font.
                UpdateText();
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (Element == null || Control == null)
            {
                return;
            }

            if (e.PropertyName == "Renderer"
                || e.PropertyName == StandardButton.StartColorProperty.PropertyName
                || e.PropertyName == StandardButton.EndColorProperty.PropertyName
                || e.PropertyName == StandardButton.IsMouseOverProperty.PropertyName
                || e.PropertyName == StandardButton.ButtonColorProperty.PropertyName
                || e.PropertyName == VisualElement.IsEnabledProperty.PropertyName
                || e.PropertyName == VisualElement.StyleProperty.PropertyName)
            {
                // The handler ignores its sender and arguments, so null and Empty are enough to
                // force a full rebuild of the layers.
                NewElement_SizeChanged(null, EventArgs.Empty);
            }

            if (e.PropertyName == Button.TextProperty.PropertyName
                || e.PropertyName == Button.TextColorProperty.PropertyName
                || e.PropertyName == StandardButton.HorizontalTextAlignmentProperty.PropertyName)
            {
                UpdateText();
            }
        }

        private void NewElement_SizeChanged(object sender, EventArgs e)
        {
            // Does nothing when the element isn't a StandardButton or the native views don't exist
            // yet.
            var button = Element as StandardButton;
            if (button != null && Control != null && NativeView != null)
            {
                if (_currentDragSource != null)
                {
                    // Removed first so at most one drag source sits on the button after each pass.
                    _currentDragSource.RemoveFromSuperview();
                    _currentDragSource = null;
                }

                // A disabled button gets no drag source at all, only the gradient.
                if (button.IsEnabled)
                {
                    var view = new DragSourceView(Element);
                    view.Frame = new CGRect(0, 0, Element.Width, Element.Height);
                    view.WantsLayer = true;
                    view.Layer.CornerRadius = (float)Element.CornerRadius;
                    view.Layer.MasksToBounds = true;
                    // All four corners are masked, so the subview clips to the same rounding as
                    // the element's CornerRadius.
                    view.Layer.MaskedCorners = CACornerMask.MinXMinYCorner | CACornerMask.MaxXMaxYCorner | CACornerMask.MaxXMinYCorner | CACornerMask.MinXMaxYCorner;
                    NativeView.AddSubview(view);
                    _currentDragSource = view;
                }

                var startColor = button.StartColor;
                var endColor = button.EndColor;
                Control.Enabled = button.IsEnabled;

                var gradient = new CAGradientLayer
                {
                    NeedsDisplayOnBoundsChange = true,
                    Colors = new[] {
                        startColor.ToCGColor(),
                        endColor.ToCGColor()
                    },
                    Frame = new CGRect(Control.Frame.X, Control.Frame.Y, Element.Width, Element.Height)
                };

                Control.WantsLayer = true;
                if (_currentGradient != null)
                {
                    // Replacing keeps the one gradient at its existing position; the first
                    // gradient goes in at index 0, beneath other sublayers.
                    Control.Layer.ReplaceSublayer(_currentGradient, gradient);
                }
                else
                {
                    Control.Layer.InsertSublayer(gradient, 0);
                }

                _currentGradient = gradient;

                if (button.IsMouseOver)
                {
                    // A new white overlay is built only when none exists or the current one is the
                    // transparent placeholder, so repeated calls while already hovered leave it
                    // untouched.
                    if (_currentOverlay == null || _currentOverlay.Opacity.Equals(0))
                    {
                        var overlay = new CALayer
                        {
                            NeedsDisplayOnBoundsChange = true,
                            BackgroundColor = NSColor.White.CGColor,
                            Opacity = 0.2f,
                            Frame = new CGRect(Control.Frame.X, Control.Frame.Y, Element.Width, Element.Height)
                        };

                        if (_currentOverlay == null)
                        {
                            // The first overlay goes directly above the gradient; later ones
                            // replace the placeholder and so keep that position.
                            Control.Layer.InsertSublayerAbove(overlay, _currentGradient);
                        }
                        else
                        {
                            Control.Layer.ReplaceSublayer(_currentOverlay, overlay);
                        }
                        _currentOverlay = overlay;
                    }
                }
                else if (_currentOverlay != null)
                {
                    // Swapped for a transparent placeholder rather than removed, so
                    // _currentOverlay stays non-null and the next hover replaces it at the same
                    // layer position.
                    var newOverlay = new CALayer
                    {
                        BackgroundColor = NSColor.Clear.CGColor,
                        Opacity = 0f
                    };
                    Control.Layer.ReplaceSublayer(_currentOverlay, newOverlay);
                    _currentOverlay = newOverlay;
                }
            }
        }

        private void UpdateText()
        {
            var button = Element as StandardButton;
            if (button != null && Control != null)
            {
                Color color = Element.TextColor;

                // With the default color a plain title is used, so HorizontalTextAlignment is not
                // applied and the Left alignment set on the control holds.
                if (color == Color.Default)
                {
                    Control.Title = Element.Text ?? "";
                }
                else
                {
                    string str = Element.Text ?? "";

                    NSFont font = MacFont.ToNSFont(Element.Font);

                    NSColor nsColor = color.ToNSColor();

                    NSMutableParagraphStyle paragraphStyle = new NSMutableParagraphStyle();
                    paragraphStyle.Alignment = GetNSTextAlignment(button.HorizontalTextAlignment);

                    // Only font, color and paragraph style carry values here; the other arguments
                    // are left at null, zero or None.
                    var attributedString = new Foundation.NSAttributedString(str, font, nsColor, null, null, null, null, NSUnderlineStyle.None, NSUnderlineStyle.None, paragraphStyle, 0f, null, null, false, null, NSLigatureType.Default, 0f, 0f, 0f, 0f, null, null, 0, null, null, false, NSTextLayoutOrientation.Horizontal, null, NSSpellingState.None);

                    Control.AttributedTitle = attributedString;
                }
            }
        }

        private NSTextAlignment GetNSTextAlignment(TextAlignment textAlignment)
        {
            // Any TextAlignment value not listed below falls back to Center.
            NSTextAlignment result = NSTextAlignment.Center;
            switch (textAlignment)
            {
                case TextAlignment.Start:
                    result = NSTextAlignment.Left;
                    break;
                case TextAlignment.Center:
                    result = NSTextAlignment.Center;
                    break;
                case TextAlignment.End:
                    result = NSTextAlignment.Right;
                    break;
            }
            return result;
        }

        private class CustomButtonCell : NSButtonCell
        {
            public override CGRect TitleRectForBounds(CGRect theRect)
            {
                var originalFrame = base.TitleRectForBounds(theRect);
                // Only X moves and the width is kept, so a title rect from X 20 to 120 becomes 35
                // to 135.
                return new CGRect(originalFrame.X + 15, originalFrame.Y, originalFrame.Width, originalFrame.Height);
            }

            public override CGRect ImageRectForBounds(CGRect theRect)
            {
                var originalFrame = base.ImageRectForBounds(theRect);
                // Same shift as the title but 10 points; an image rect at X 4 is drawn at X 14.
                return new CGRect(originalFrame.X + 10, originalFrame.Y, originalFrame.Width, originalFrame.Height);
            }
        }
    }
}
