/*
 * Renders TabItemButton as a borderless NSButton with a gradient from StartColor to EndColor, a
 * translucent white overlay while IsMouseOver is true, and a title drawn by a child text field
 * instead of the button cell. UpdateFill runs on element change, size change, every layout pass
 * and fill-related property changes; it works out usable bounds, swaps the gradient and overlay
 * sublayers in place and ends by calling UpdateText. The _currentGradient and _currentOverlay
 * fields hold the layers in use, so later passes replace them instead of stacking new ones.
 * EnsureTitleLabel creates the title field once, and UpdateText sizes it to the font's line height
 * and centres it vertically.
 */
using AppKit;
using CoreAnimation;
using CoreGraphics;
using Foundation;
using SelsaLia.Core.UI.Element;
using SelsaLia.macOS.Lib;
using SelsaLia.macOS.UI.Renderers;
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;

[assembly: Xamarin.Forms.ExportRenderer(typeof(TabItemButton), typeof(TabItemButtonRenderer))]
namespace SelsaLia.macOS.UI.Renderers
{
    public class TabItemButtonRenderer : MacButtonRenderer
    {
        // Vertical alignment does not work natively for NSButton — it's just biased downward because
        // the title cell is the same height as the button. Instead we replicate NSButtonCell title
        // drawing inside an NSTextFieldCell attached to the button: the field is sized exactly
        // to its own font/line height, so centering it in the control produces true vertical
        // centering independent from font metrics.
        private class TabTitleCell : NSTextFieldCell
        {
            public override CGRect DrawingRectForBounds(CGRect theRect)
            {
                // The cell's natural height is centred inside the given rect; for a rect
                // (0,0,100,31) and a natural height of 17, the inset is 7 and the result is
                // (0,7,100,17).
                var size = CellSizeForBounds(theRect);
                nfloat yInset = (nfloat)Math.Round((theRect.Height - size.Height) / 2d);
                return new CGRect(theRect.X, theRect.Y + yInset, theRect.Width, size.Height);
            }

            public override CGRect TitleRectForBounds(CGRect theRect)
            {
                return DrawingRectForBounds(theRect);
            }
        }

        private class TabTitleLabel : NSTextField
        {
            public TabTitleLabel()
            {
                Cell = new TabTitleCell();
            }

            public override NSView HitTest(CGPoint aPoint)
            {
                // Returning null lets mouse events fall through to the button underneath, so the
                // label never takes the button's clicks.
                return null;
            }
        }

        CAGradientLayer _currentGradient;
        CALayer _currentOverlay;
        TabTitleLabel _titleLabel;
        
        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement != null)
            {
                // Unsubscribing stops a replaced element's size changes from still driving
                // UpdateFill on this renderer.
                e.OldElement.SizeChanged -= NewElement_SizeChanged;
            }

            if (e.NewElement != null && Control != null)
            {
                e.NewElement.SizeChanged += NewElement_SizeChanged;
                Control.SetButtonType(NSButtonType.MomentaryLightButton);
                Control.BezelStyle = NSBezelStyle.RegularSquare;
                Control.Bordered = false;
                Control.ImagePosition = NSCellImagePosition.NoImage;
                Control.Alignment = NSTextAlignment.Center;
                // This keeps frame-based positioning, which UpdateFill uses when it assigns
                // Control.Frame.
                Control.TranslatesAutoresizingMaskIntoConstraints = true;
                EnsureTitleLabel();
                UpdateFill();
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (Element == null || Control == null) return;

            // These properties change colours or hover state, so the layers are rebuilt; a change
            // named "Renderer" rebuilds them as well.
            if (e.PropertyName == StandardButton.StartColorProperty.PropertyName ||
                e.PropertyName == StandardButton.EndColorProperty.PropertyName ||
                e.PropertyName == StandardButton.IsMouseOverProperty.PropertyName ||
                e.PropertyName == StandardButton.ButtonColorProperty.PropertyName ||
                e.PropertyName == VisualElement.StyleProperty.PropertyName ||
                e.PropertyName == "Renderer")
            {
                UpdateFill();
            }

            // Text and font changes only need the title label redone, not the layers.
            if (e.PropertyName == Button.TextProperty.PropertyName ||
                e.PropertyName == Button.TextColorProperty.PropertyName ||
                e.PropertyName == Button.FontProperty.PropertyName ||
                e.PropertyName == Button.FontFamilyProperty.PropertyName ||
                e.PropertyName == Button.FontSizeProperty.PropertyName ||
                e.PropertyName == StandardButton.HorizontalTextAlignmentProperty.PropertyName)
            {
                UpdateText();
            }
        }

        public override void Layout()
        {
            base.Layout();
            // Runs on every layout pass so the gradient and overlay frames follow the current
            // bounds.
            UpdateFill();
        }

        private void NewElement_SizeChanged(object sender, System.EventArgs e)
        {
            UpdateFill();
        }

        void UpdateFill()
        {
            var tabItemButton = Element as TabItemButton;
            if (tabItemButton == null || Control == null) return;

            CGRect bounds = CellBounds();
            // With no usable size yet, nothing is drawn and the layer fields stay as they were.
            if (bounds.Width < 1 || bounds.Height < 1) return;

            Control.Frame = bounds;

            Control.WantsLayer = true;
            if (Control.Layer != null)
            {
                Control.Layer.CornerRadius = 0;
                Control.Layer.MasksToBounds = true;
            }

            NativeView.WantsLayer = true;
            if (NativeView.Layer != null)
            {
                NativeView.Layer.CornerRadius = 0;
                // The hosting view is filled with StartColor, so any area the gradient does not
                // cover shows the starting colour.
                NativeView.Layer.BackgroundColor = tabItemButton.StartColor.ToCGColor();
            }

            // background fill
            var rect = new CGRect(0, 0, bounds.Width, bounds.Height);
            CAGradientLayer gradientLayer = new CAGradientLayer
            {
                NeedsDisplayOnBoundsChange = true,
                Colors = new[] { tabItemButton.StartColor.ToCGColor(), tabItemButton.EndColor.ToCGColor() },
                Frame = rect
            };

            if (_currentGradient != null)
            {
                // Only one gradient is kept: after the first pass, each call swaps the previous
                // layer for the new one instead of adding another.
                Control.Layer.ReplaceSublayer(_currentGradient, gradientLayer);
            }
            else
            {
                // Index 0 puts the gradient below every other sublayer, including the title
                // label's.
                Control.Layer.InsertSublayer(gradientLayer, 0);
            }
            _currentGradient = gradientLayer;

            // overlay
            if (tabItemButton.IsMouseOver)
            {
                // While hovering, the overlay is built only when none exists or the current one is
                // the transparent placeholder, so repeated passes keep the same overlay.
                if (_currentOverlay == null || _currentOverlay.Opacity.Equals(0f))
                {
                    var overlay = new CALayer()
                    {
                        NeedsDisplayOnBoundsChange = true,
                        BackgroundColor = NSColor.White.CGColor,
                        Opacity = 0.2f,
                        Frame = rect
                    };

                    if (_currentOverlay == null)
                    {
                        // The first overlay goes directly above the gradient so the white tint
                        // lightens it.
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
                // Leaving hover swaps in a transparent layer instead of removing the overlay, so
                // _currentOverlay stays set and the next hover takes the replace path.
                var overlay = new CALayer()
                {
                    BackgroundColor = NSColor.Clear.CGColor,
                    Opacity = 0f
                };

                Control.Layer.ReplaceSublayer(_currentOverlay, overlay);
                _currentOverlay = overlay;
            }

            UpdateText();
        }

        void EnsureTitleLabel() {
            // Creates the label at most once per renderer; calls made before the native button
            // exists do nothing.
            if (_titleLabel != null || Control == null)
                return;

            _titleLabel = new TabTitleLabel();
            _titleLabel.Bordered = false;
            _titleLabel.Bezeled = false;
            _titleLabel.Editable = false;
            _titleLabel.Selectable = false;
            _titleLabel.DrawsBackground = false;
            _titleLabel.Alignment = NSTextAlignment.Center;
            _titleLabel.RefusesFirstResponder = true;
            _titleLabel.Cell.Wraps = false;
            _titleLabel.Cell.UsesSingleLineMode = true;
            _titleLabel.Cell.LineBreakMode = NSLineBreakMode.TruncatingTail;
            _titleLabel.Cell.Scrollable = false;
            _titleLabel.AccessibilityElement = false;
            Control.AddSubview(_titleLabel);
        }

        CGRect CellBounds()
        {
            // Bounds are tried in order: the renderer's own bounds, then the element's size, then
            // the button's bounds. For example, before layout with Bounds 0 by 0 and an element of
            // 120 by 32, the result is (0,0,120,32).
            var bounds = Bounds;
            if (bounds.Width >= 1 && bounds.Height >= 1)
                return bounds;

            if (Element != null && Element.Width > 0 && Element.Height > 0)
                return new CGRect(0, 0, Element.Width, Element.Height);

            if (Control == null)
                return bounds;

            return Control.Bounds;
        }

        void UpdateText()
        {
            var tabItemButton = Element as TabItemButton;
            if (tabItemButton == null || Control == null) return;

            EnsureTitleLabel();

            // Remove the native title/attributed string so NSButtonCell doesn't draw its own
            // text on top of our custom gradient/overlay.
            Control.Title = "";
            // The text removed from Title is still passed to SetAccessibilityLabel with the
            // element.
            Control.SetAccessibilityLabel(Element, Element.Text ?? "");

            var color = Element.TextColor;
            // A text colour left at Color.Default is drawn in black.
            var nsColor = (color == Color.Default ? NSColor.Black : color.ToNSColor());
            var nsFont = MacFont.ToNSFont(Element.Font);
            CGRect bounds = Control.Bounds;
            if (bounds.Width < 1 || bounds.Height < 1)
                bounds = CellBounds();

            _titleLabel.Font = nsFont;
            _titleLabel.TextColor = nsColor;
            _titleLabel.Alignment = GetNSTextAlignment(tabItemButton.HorizontalTextAlignment);
            _titleLabel.StringValue = Element.Text ?? "";

            // Size the title field to its natural line height for the font so vertical
            // centering is precise regardless of the button height.
            nfloat lineHeight = nsFont.Ascender - nsFont.Descender;
            if (lineHeight < nsFont.PointSize)
                lineHeight = nsFont.PointSize;

            // With a bounds height of 30 and a line height of 14, the offset is 8, so the label
            // fills the width at y 8 with height 14.
            nfloat yOffset = (nfloat)Math.Round((bounds.Height - lineHeight) / 2d);
            _titleLabel.Frame = new CGRect(0, yOffset, bounds.Width, lineHeight);
        }

        NSTextAlignment GetNSTextAlignment(TextAlignment textAlignment)
        {
            // Start maps to Left and End to Right; any other value keeps the Center default.
            var alignment = NSTextAlignment.Center;

            switch (textAlignment)
            {
                case (TextAlignment.Center):
                    alignment = NSTextAlignment.Center;
                    break;
                case (TextAlignment.Start):
                    alignment = NSTextAlignment.Left;
                    break;
                case (TextAlignment.End):
                    alignment = NSTextAlignment.Right;
                    break;
            }

            return alignment;
        }
    }
}
