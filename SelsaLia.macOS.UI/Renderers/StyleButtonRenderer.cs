/*
 * Renders a StyleButton as a borderless NSButton with an icon, a two-color gradient background, a
 * white hover tint and a drag-source subview. After the base renderer builds the button, its cell
 * is replaced with one that shifts the icon and title right. NewElement_SizeChanged rebuilds the
 * background on every resize and on changes to colors, hover, enabled state or style.
 * _currentGradient and _currentOverlay track the layers from the last rebuild so they can be
 * swapped rather than stacked. Text changes go through UpdateText, which uses an attributed title
 * whenever a text color is set.
 */
using System;
using CoreAnimation;
using CoreGraphics;
using AppKit;
using Foundation;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;
using SelsaLia.Core.UI.Element;
using SelsaLia.macOS.UI.Controls;
using System.ComponentModel;

[assembly: Xamarin.Forms.ExportRenderer(typeof(SelsaLia.Core.UI.Element.StyleButton), typeof(SelsaLia.macOS.UI.Renderers.StyleButtonRenderer))]
namespace SelsaLia.macOS.UI.Renderers
{
    public class StyleButtonRenderer : ButtonRenderer
    {
        /// <summary>
        /// Moves the icon 10 points right and the title 15 points right of where the base cell puts
        /// them. A title rect at X=30 comes back at X=45 with the same size.
        /// </summary>
        private class CustomButtonCell : NSButtonCell
        {
            public override CGRect TitleRectForBounds(CGRect theRect)
            {
                var titleRect = base.TitleRectForBounds(theRect);
                titleRect = new CGRect(titleRect.X + 15, titleRect.Y, titleRect.Width, titleRect.Height);
                return titleRect;
            }

            public override CGRect ImageRectForBounds(CoreGraphics.CGRect theRect)
            {
                var imageRect = base.ImageRectForBounds(theRect);
                imageRect = new CGRect(imageRect.X + 10, imageRect.Y, imageRect.Width, imageRect.Height);
                return imageRect;
            }
        }

        /// <summary>
        /// The gradient, hover overlay and drag view from the last rebuild, replaced on the next
        /// one.
        /// </summary>
        CAGradientLayer _currentGradient;
        CALayer _currentOverlay;
        DragSourceView _currentDragView;

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            // Base is called first so the ButtonRenderer creates the NSButton that the code below
            // restyles.
            base.OnElementChanged(e);

            if (e.OldElement != null)
            {
                // Unhook the old element so its resizes stop rebuilding this renderer's layers.
                e.OldElement.SizeChanged -= NewElement_SizeChanged;
            }

            if (e.NewElement != null && Control != null)
            {
                e.NewElement.SizeChanged += NewElement_SizeChanged;

                var styleButton = e.NewElement as StyleButton;
                // A new cell replaces the one the base renderer set up. The target, action and
                // font are saved and copied back, or clicks and the font would be lost with the
                // old cell.
                var target = Control.Target;
                var action = Control.Action;
                var font = Control.Font;
                Control.Cell = new CustomButtonCell();
                Control.Target = target;
                Control.Action = action;
                Control.Font = font;
                Control.SetButtonType(NSButtonType.MomentaryLightButton);
                Control.BezelStyle = NSBezelStyle.RegularSquare;
                Control.Bordered = false;
                // The icon is looked up by name among the app's image resources.
                Control.Image = NSImage.ImageNamed(styleButton.Icon);
                Control.ImagePosition = NSCellImagePosition.ImageLeading;
                Control.ImageHugsTitle = false;
                Control.Alignment = NSTextAlignment.Left;
                Control.ImageScaling = NSImageScale.None;
                Control.Enabled = Element.IsEnabled;
                UpdateText();
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Any of these changes rebuilds the background and drag view just as a resize does.
            if (e.PropertyName == "Renderer" || e.PropertyName == StandardButton.StartColorProperty.PropertyName
                || e.PropertyName == StandardButton.EndColorProperty.PropertyName
                || e.PropertyName == StandardButton.IsMouseOverProperty.PropertyName
                || e.PropertyName == StandardButton.ButtonColorProperty.PropertyName
                || e.PropertyName == VisualElement.IsEnabledProperty.PropertyName
                 || e.PropertyName == VisualElement.StyleProperty.PropertyName
            )
            {
                // Sender is null because the handler never reads it.
                NewElement_SizeChanged(null, EventArgs.Empty);
            }

            if (e.PropertyName == Button.TextProperty.PropertyName ||
                        e.PropertyName == Button.TextColorProperty.PropertyName ||
                        e.PropertyName == StandardButton.HorizontalTextAlignmentProperty.PropertyName)
            {
                UpdateText();
            }

        }

        private void NewElement_SizeChanged(object sender, EventArgs e)
        {

            // Nothing is rebuilt unless the element is a StandardButton.
            var newStyle = Element as StandardButton;
            if (newStyle != null)
            {
                // The earlier DragSourceView is removed first, so a disabled button keeps none.
                _currentDragView?.RemoveFromSuperview();
                _currentDragView = null;
                if (Element.IsEnabled)
                {
                    // A new DragSourceView is added on every call while enabled.
                    var dragView = new DragSourceView(Element);
                    _currentDragView = dragView;
                    // The drag view covers the whole button and is clipped to the element's corner
                    // radius.
                    dragView.Frame = new CoreGraphics.CGRect(0, 0, Element.Width, Element.Height);
                    dragView.WantsLayer = true;
                    dragView.Layer.CornerRadius = (nfloat)Element.CornerRadius;
                    dragView.Layer.MasksToBounds = true;
                    // All four corners are listed so the rounding applies on every side.
                    dragView.Layer.MaskedCorners = CACornerMask.MaxXMinYCorner |
            CACornerMask.MaxXMaxYCorner |
            CACornerMask.MinXMaxYCorner |
            CACornerMask.MinXMinYCorner;
                    
                    NativeView.AddSubview(dragView);
                }
                var startColor = newStyle.StartColor;
                var endColor = newStyle.EndColor;
                // The native button's enabled state is synced here as well as at creation.
                Control.Enabled = newStyle.IsEnabled;

                // The gradient's origin is taken from the control's own frame and its size from
                // the element.
                var newGradient = new CAGradientLayer
                {
                    NeedsDisplayOnBoundsChange = true,
                    Colors = new CGColor[] { startColor.ToCGColor(), endColor.ToCGColor() },

                    Frame = new CoreGraphics.CGRect(Control.Frame.X, Control.Frame.Y, Element.Width, Element.Height)
                };

                Control.WantsLayer = true;
                // Replace the previous gradient in place, or insert it at the back on the first
                // rebuild.
                if (_currentGradient != null)
                {
                   
                    Control.Layer.ReplaceSublayer(_currentGradient, newGradient);
                }
                else
                {
                    Control.Layer.InsertSublayer(newGradient, 0);
                }

                _currentGradient = newGradient;


                // A new overlay is built only when none exists or the current one is the
                // transparent placeholder. Repeated rebuilds while hovering therefore keep the
                // same 20% white tint.
                if (newStyle.IsMouseOver)
                {

                    if (_currentOverlay is null || _currentOverlay.Opacity.Equals(0f))
                    {

                        var newOverlay = new CALayer
                        {
                            NeedsDisplayOnBoundsChange = true,
                            BackgroundColor = AppKit.NSColor.White.CGColor,
                            Opacity = 0.2f,
                            Frame = new CoreGraphics.CGRect(Control.Frame.X, Control.Frame.Y, Element.Width, Element.Height)
                        };

                        if (_currentOverlay == null)
                        {

                            // Placed just above the gradient, so the tint lightens the gradient.
                            Control.Layer.InsertSublayerAbove(newOverlay, _currentGradient);
                        }
                        else
                        {
                            Control.Layer.ReplaceSublayer(_currentOverlay, newOverlay);
                        }

                        _currentOverlay = newOverlay;
                    }
                }
                else if (_currentOverlay is not null)
                {
                    // The overlay is swapped for a zero-opacity layer rather than removed. Its
                    // zero opacity lets the hover branch recognise it and replace it next time.
                    var clearLayer = new CALayer
                    {
                        BackgroundColor = AppKit.NSColor.Clear.CGColor,
                        Opacity = 0
                    };

                    Control.Layer.ReplaceSublayer(_currentOverlay, clearLayer);
                    _currentOverlay = clearLayer;
                }
            }
        }

        private void UpdateText()
        {
            var button = Element as StandardButton;
            if (button is not null)
            {
                var color = Element.TextColor;
                // With no text color set, a plain title is used, so the system's default text
                // color and alignment apply.
                if (color == Color.Default)
                {
                    Control.Title = Element.Text ?? "";
                    return;
                }
                var text = Element.Text ?? "";



                // Alignment, font and color are carried in the attributed string, because setting
                // AttributedTitle overrides the plain title's styling.
                var textAlignment = GetNSTextAlignment(button.HorizontalTextAlignment);
                var font = Element.Font.ToNSFont();
                var foregroundColor = color.ToNSColor();
                NSShadow shadow = null;
                NSTextAttachment attachment = null;
                NSCursor cursor = null;
                NSGlyphInfo myGlyphInfo = null;
                NSArray strings = null;
                NSUnderlineStyle underlineStyle = NSUnderlineStyle.None;
                NSUnderlineStyle strikethroughStyle = NSUnderlineStyle.None;
                NSMutableParagraphStyle align = new NSMutableParagraphStyle
                {
                    Alignment = textAlignment
                };
                // Only font, color and paragraph alignment are set here; the other attributes are
                // none, null or zero.
                NSAttributedString newTitle = new NSAttributedString(
                        text, font, foregroundColor, null, null, null, null, underlineStyle, strikethroughStyle, align, 0f, shadow, null, false, attachment, NSLigatureType.Default, 0, 0, 0, 0, cursor, null, 0, myGlyphInfo, strings, false, NSTextLayoutOrientation.Horizontal, null, NSSpellingState.None);

                Control.AttributedTitle = newTitle;

            }
        }

        NSTextAlignment GetNSTextAlignment(TextAlignment textAlignment)
        {
            // Center is the fallback for any TextAlignment the switch does not list.
            var nsAlignment = NSTextAlignment.Center;

            switch (textAlignment)
            {
                case TextAlignment.Center:
                    nsAlignment = NSTextAlignment.Center;
                    break;
                case TextAlignment.Start:
                    nsAlignment = NSTextAlignment.Left;
                    break;
                case TextAlignment.End:
                    nsAlignment = NSTextAlignment.Right;
                    break;
            }

            return nsAlignment;
        }
    }
}
