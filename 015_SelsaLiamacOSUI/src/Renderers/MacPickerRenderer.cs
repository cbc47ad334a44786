/*
 * Renders a Xamarin.Forms Picker as the stock popup button and restyles it in three steps:
 * ApplyLightBezel, HookMenu and ApplyButtonTitleColor. These run again on element change, on
 * selected property changes and on item collection changes. Whether the picker counts as being on
 * a dark background comes from the luminance of its ancestors' background colors. On a dark
 * background the control's cell is swapped for one that paints a white bezel. With an explicit
 * TextColor on a light background, a click-through overlay paints the arrows instead. A menu
 * delegate recolors the items when the menu opens and the button title when it closes, and Dispose
 * unhooks the delegate, the overlay and the element events.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using AppKit;
using CoreGraphics;
using Foundation;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.Picker), typeof(SelsaLia.macOS.UI.Renderers.MacPickerRenderer))]
namespace SelsaLia.macOS.UI.Renderers
{
    /// <summary>
    /// Custom picker renderer for macOS. It draws a light bezel on dark
    /// backgrounds, applies the title color to the closed button and the popup
    /// items, and paints its own arrows when a non-default TextColor is set.
    /// </summary>
    public class MacPickerRenderer : PickerRenderer
    {
        /// <summary>
        /// Holds a back reference to the renderer and forwards menu open and close callbacks to it.
        /// One instance per renderer is reused across menu replacements.
        /// </summary>
        private class PickerMenuDelegate : NSMenuDelegate
        {
            private readonly MacPickerRenderer _renderer;

            public PickerMenuDelegate(MacPickerRenderer renderer)
            {
                _renderer = renderer;
            }

            public override void MenuWillOpen(NSMenu menu)
            {
                _renderer.ApplyMenuItemColors(menu);
            }

            public override void MenuDidClose(NSMenu menu)
            {
                // The title recolor touches the control, so a callback arriving off the main
                // thread is queued onto it instead of running directly.
                if (NSThread.Current.IsMainThread)
                {
                    _renderer.ApplyButtonTitleColor();
                }
                else
                {
                    NSApplication.SharedApplication.BeginInvokeOnMainThread(_renderer.ApplyButtonTitleColor);
                }
            }

            public override void MenuWillHighlightItem(NSMenu menu, NSMenuItem item)
            {
            }
        }

        /// <summary>
        /// Cell that draws a white rounded bezel with a gray border, the title
        /// and two chevrons. Activated only when <see cref="DrawLightBezel"/> is
        /// true (the picker sits on a dark background); otherwise the stock
        /// drawing is used.
        /// </summary>
        private class LightPopUpButtonCell : NSPopUpButtonCell
        {
            /// <summary>
            /// ApplyLightBezel sets this flag. Once installed, the cell stays on the control, and
            /// clearing the flag falls back to stock drawing.
            /// </summary>
            public bool DrawLightBezel { get; set; }

            public override void DrawWithFrame(CGRect cellFrame, NSView inView)
            {
                if (!DrawLightBezel)
                {
                    base.DrawWithFrame(cellFrame, inView);
                    return;
                }

                // Inset 1pt at top and bottom from the view height, capped at
                // 22pt.
                nfloat idealHeight = cellFrame.Height - 2;
                // Example: a 30pt frame gives 28, which is capped to 22, so the body is inset (30
                // - 22) / 2 = 4pt from the top. A 20pt frame gives 18 with a 1pt inset.
                if (idealHeight > 22)
                {
                    idealHeight = 22;
                }

                // The half-point x offset and the 1pt width reduction keep the 1pt stroke, which
                // is centered on the path, inside the cell frame horizontally.
                var bodyRect = new CGRect(
                    cellFrame.X + 0.5f,
                    cellFrame.Y + (cellFrame.Height - idealHeight) / 2f,
                    cellFrame.Width - 1f,
                    idealHeight);

                var bezel = NSBezierPath.FromRoundedRect(bodyRect, 5, 5);
                NSColor.White.SetFill();
                bezel.Fill();
                NSColor.FromRgb(180, 180, 180).SetStroke();
                bezel.LineWidth = 1;
                bezel.Stroke();

                // The selected menu item's title is preferred, then the cell's Title, then an
                // empty string.
                var title = MenuItem?.Title ?? Title ?? string.Empty;

                // A disabled cell draws its title and chevrons at 40% alpha.
                var titleColor = Enabled
                    ? NSColor.ControlText
                    : NSColor.ControlText.ColorWithAlphaComponent(0.4f);

                var titleAttr = new NSAttributedString(title, null, titleColor);
                titleAttr.DrawAtPoint(new CGPoint(
                    bodyRect.X + 8,
                    bodyRect.Y + (bodyRect.Height - titleAttr.Size.Height) / 2));

                DrawChevrons(bodyRect, titleColor);
            }

            private static void DrawChevrons(CGRect rect, NSColor color)
            {
                color.SetFill();

                // The chevrons are centered 10pt in from the body's right edge and vertically on
                // its middle.
                var chevronCenterX = rect.GetMaxX() - 10;
                var chevronCenterY = rect.GetMidY();

                const float chevronHalfWidth = 5.5f;
                const float chevronHalfHeight = 3.2f;
                const float chevronStroke = 1.4f;

                // Each triangle's base sits half the stroke away from the center line, and its tip
                // lies 3.2pt further out toward smaller y. With a center y of 11, the base is at
                // 10.3 and the tip at 7.1. The x extent is center ±2.75, so each triangle is 5.5pt
                // wide.
                var upperBase = chevronCenterY - chevronStroke / 2f;
                var upperTip = upperBase - chevronHalfHeight;
                var upperRight = chevronCenterX + chevronHalfWidth / 2f;
                var upperLeft = chevronCenterX - chevronHalfWidth / 2f;

                var upper = new NSBezierPath();
                upper.MoveTo(new CGPoint(chevronCenterX, upperTip));
                upper.LineTo(new CGPoint(upperLeft, upperBase));
                upper.LineTo(new CGPoint(upperRight, upperBase));
                upper.ClosePath();
                upper.Fill();

                // The lower triangle mirrors the upper one across the center line. With a center y
                // of 11, its base is at 11.7 and its tip at 14.9, and it reuses the upper x
                // values.
                var lowerBase = chevronCenterY + chevronStroke / 2f;
                var lowerTip = lowerBase + chevronHalfHeight;

                var lower = new NSBezierPath();
                lower.MoveTo(new CGPoint(chevronCenterX, lowerTip));
                lower.LineTo(new CGPoint(upperLeft, lowerBase));
                lower.LineTo(new CGPoint(upperRight, lowerBase));
                lower.ClosePath();
                lower.Fill();
            }
        }

        /// <summary>
        /// Transparent overlay drawn on top of the picker's closed button to render
        /// the two chevrons in the picker's TextColor.
        /// </summary>
        private class PickerArrowOverlay : NSView
        {
            /// <summary>
            /// When this is null, DrawRect falls back to a fixed gray.
            /// </summary>
            public NSColor ArrowColor { get; set; }

            /// <summary>
            /// Returning null makes the overlay invisible to hit testing, so clicks on the arrows
            /// reach the popup button.
            /// </summary>
            public override NSView HitTest(CGPoint aPoint)
            {
                // Mouse clicks must pass through to the underlying picker.
                return null;
            }

            public override void DrawRect(CGRect dirtyRect)
            {
                var color = ArrowColor ?? NSColor.FromRgb(192, 192, 192);
                color.SetFill();

                // The geometry matches the cell's chevrons but is centered in the overlay bounds.
                // For the 10x12 frame that LayoutArrowOverlay sets, centerX is 5, the upper
                // triangle spans y 2.1 to 5.3 and the lower spans 6.7 to 9.9, with x running from
                // 2.25 to 7.75, all inside the bounds.
                nfloat centerX = Bounds.Width / 2f;
                const float chevronHalfWidth = 5.5f;
                const float chevronHalfHeight = 3.2f;
                const float chevronStroke = 1.4f;

                var upperBase = Bounds.Height / 2f - chevronStroke / 2f;
                var upperTip = upperBase - chevronHalfHeight;
                var upperRight = centerX + chevronHalfWidth / 2f;
                var upperLeft = centerX - chevronHalfWidth / 2f;

                var up = new NSBezierPath();
                up.MoveTo(new CGPoint(centerX, upperTip));
                up.LineTo(new CGPoint(upperLeft, upperBase));
                up.LineTo(new CGPoint(upperRight, upperBase));
                up.ClosePath();
                up.Fill();

                var lowerBase = Bounds.Height / 2f + chevronStroke / 2f;
                var lowerTip = lowerBase + chevronHalfHeight;

                var down = new NSBezierPath();
                down.MoveTo(new CGPoint(centerX, lowerTip));
                down.LineTo(new CGPoint(upperLeft, lowerBase));
                down.LineTo(new CGPoint(upperRight, lowerBase));
                down.ClosePath();
                down.Fill();
            }
        }

        /// <summary>
        /// The delegate is created lazily and kept for the renderer's lifetime. The overlay exists
        /// only while an explicit TextColor is shown on a light background.
        /// </summary>
        private PickerMenuDelegate _menuDelegate;
        private PickerArrowOverlay _arrowOverlay;

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Picker> e)
        {
            // The old element is unsubscribed before the base swaps elements, so its items and
            // size events stop reaching this renderer.
            if (e.OldElement != null)
            {
                ((INotifyCollectionChanged)e.OldElement.Items).CollectionChanged -= OnItemsChanged;
                e.OldElement.SizeChanged -= OnElementSizeChanged;
            }

            // The base creates or updates the native Control that the steps below operate on.
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                ((INotifyCollectionChanged)e.NewElement.Items).CollectionChanged += OnItemsChanged;
                e.NewElement.SizeChanged += OnElementSizeChanged;
            }

            // The cell swap in ApplyLightBezel comes first so that HookMenu sees the menu restored
            // onto the control and ApplyArrowColor sets the arrow position on the cell actually
            // installed.
            ApplyLightBezel();
            HookMenu();
            ApplyButtonTitleColor();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // "Renderer" is raised as a string name when the renderer is attached, which re-runs
            // the styling once the native view exists.
            if (e.PropertyName == "Renderer" ||
                e.PropertyName == Xamarin.Forms.Picker.TextColorProperty.PropertyName ||
                e.PropertyName == Xamarin.Forms.Picker.SelectedIndexProperty.PropertyName ||
                e.PropertyName == Xamarin.Forms.Picker.ItemsSourceProperty.PropertyName ||
                e.PropertyName == VisualElement.IsEnabledProperty.PropertyName ||
                e.PropertyName == VisualElement.BackgroundColorProperty.PropertyName)
            {
                ApplyLightBezel();
                HookMenu();
                ApplyButtonTitleColor();
            }
        }

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ApplyLightBezel();
            HookMenu();
            ApplyButtonTitleColor();
        }

        /// <summary>
        /// A size change can move the picker within its layout, so the bezel choice is re-evaluated
        /// and the overlay is repositioned against the new bounds.
        /// </summary>
        private void OnElementSizeChanged(object sender, EventArgs e)
        {
            ApplyLightBezel();
            LayoutArrowOverlay();
        }

        private void HookMenu()
        {
            if (Control?.Menu == null)
            {
                return;
            }

            // The delegate is reassigned on every call because the control's Menu can be replaced,
            // for example by the cell swap or by item changes.
            if (_menuDelegate == null)
            {
                _menuDelegate = new PickerMenuDelegate(this);
            }

            Control.Menu.Delegate = _menuDelegate;
        }

        /// <summary>
        /// Walks the ancestors upward, starting at the parent, so the picker's own background is
        /// ignored. Each non-default background is tested with Rec. 709 luminance weights on 0 to 1
        /// components, and alpha is ignored. A light ancestor does not stop the walk, so any dark
        /// ancestor returns true. Examples: gray (0.2, 0.2, 0.2) gives 0.2, which is dark; pure red
        /// gives 0.2126, which is dark; pure green gives 0.7152, which is light.
        /// </summary>
        private bool OnDarkBackground()
        {
            for (var el = Element?.Parent; el != null; el = el.Parent)
            {
                var ve = el as VisualElement;
                if (ve == null || ve.BackgroundColor == Color.Default)
                {
                    continue;
                }

                var c = ve.BackgroundColor;
                var lum = 0.2126 * c.R + 0.7152 * c.G + 0.0722 * c.B;
                if (lum < 0.5)
                {
                    return true;
                }
            }
            return false;
        }

        private void ApplyLightBezel()
        {
            if (Control == null || Element == null)
            {
                return;
            }

            var onDarkBg = OnDarkBackground();
            // This is null while the stock cell is still installed.
            var lcell = Control.Cell as LightPopUpButtonCell;

            if (onDarkBg)
            {
                if (lcell == null)
                {
                    // A popup button keeps its menu, selection, target and action in its cell.
                    // These are read from the old cell before the new cell replaces it, then
                    // written back.
                    var savedMenu = Control.Menu;
                    var savedIdx = Control.IndexOfSelectedItem;
                    var savedTarget = Control.Target;
                    var savedAction = Control.Action;

                    lcell = new LightPopUpButtonCell();
                    Control.Cell = lcell;
                    Control.Target = savedTarget;
                    Control.Action = savedAction;

                    if (savedMenu != null)
                    {
                        Control.Menu = savedMenu;
                    }
                    // An index of -1 means nothing was selected, so the selection is not restored.
                    if (savedIdx >= 0)
                    {
                        Control.SelectItem(savedIdx);
                    }
                }
                lcell.DrawLightBezel = true;
                Control.Bordered = true;
            }
            else if (lcell != null)
            {
                // On a light background the swapped cell is kept but told to use stock drawing.
                lcell.DrawLightBezel = false;
            }

            // The control is marked for redraw so the bezel change shows even when no other
            // property changed.
            Control.NeedsDisplay = true;
        }

        /// <summary>
        /// Render every non-separator item in the popup menu with its title in
        /// the system control text color.
        /// </summary>
        internal void ApplyMenuItemColors(NSMenu menu)
        {
            // Calls off the main thread are ignored rather than queued.
            if (menu == null || !NSThread.Current.IsMainThread)
            {
                return;
            }

            foreach (var item in menu.Items)
            {
                if (item == null || item.IsSeparatorItem)
                {
                    continue;
                }

                // Every item's attributed title is rebuilt in ControlText, replacing any color an
                // earlier call or the closed-button recolor left on it.
                var title = item.Title ?? string.Empty;
                item.AttributedTitle = new NSAttributedString(title, null, NSColor.ControlText);
            }
        }

        /// <summary>
        /// Push the title color onto the closed-button's selected item title
        /// and update the arrows to match.
        /// </summary>
        internal void ApplyButtonTitleColor()
        {
            if (Control == null || Element == null)
            {
                return;
            }

            var titleColor = TitleColor();

            // SelectedItem is null when the picker has no items or no selection. In that case only
            // the arrows are updated.
            if (Control.SelectedItem != null)
            {
                Control.SelectedItem.AttributedTitle = new NSAttributedString(
                    Control.SelectedItem.Title ?? string.Empty,
                    null,
                    titleColor);
            }

            ApplyArrowColor(titleColor);
        }

        /// <summary>
        /// This dereferences Element without a check. Its only caller, ApplyButtonTitleColor,
        /// returns early when Element is null.
        /// </summary>
        private NSColor TitleColor()
        {
            // On a dark background, or with a default TextColor, the system
            // control text color is used; otherwise the picker's TextColor.
            var color = OnDarkBackground() || Element.TextColor == Xamarin.Forms.Color.Default
                ? NSColor.ControlText
                : Element.TextColor.ToNSColor();

            // Mirror the disabled-state dimming for the title text only.
            if (!Element.IsEnabled)
            {
                color = color.ColorWithAlphaComponent(0.4f);
            }

            return color;
        }

        /// <summary>
        /// On a dark background or with a default TextColor the cell's arrow
        /// setting is used and any overlay is removed. Otherwise the cell's
        /// arrow is hidden and the chevrons are painted in the requested color
        /// via an overlay view.
        /// </summary>
        private void ApplyArrowColor(NSColor nsColor)
        {
            // OnDarkBackground is computed again here rather than passed in, so it is re-evaluated
            // on every call.
            var nsControl = Control.Cell;
            var onDark = OnDarkBackground();

            if (onDark || Element.TextColor == Xamarin.Forms.Color.Default)
            {
                if (nsControl != null)
                {
                    // On a dark background the light cell already paints its own chevrons, so the
                    // stock arrow is turned off. With a default TextColor, the centered stock
                    // arrow is restored.
                    nsControl.ArrowPosition = onDark
                        ? NSPopUpArrowPosition.None
                        : NSPopUpArrowPosition.Center;
                }
                if (_arrowOverlay != null)
                {
                    _arrowOverlay.RemoveFromSuperview();
                    _arrowOverlay = null;
                }
                return;
            }

            if (nsControl != null)
            {
                nsControl.ArrowPosition = NSPopUpArrowPosition.None;
            }

            // The overlay is added to the control once. Later calls only change its color,
            // position and redraw flag.
            if (_arrowOverlay == null)
            {
                _arrowOverlay = new PickerArrowOverlay();
                Control.AddSubview(_arrowOverlay);
            }

            _arrowOverlay.ArrowColor = nsColor;
            LayoutArrowOverlay();
            _arrowOverlay.NeedsDisplay = true;
        }

        private void LayoutArrowOverlay()
        {
            if (_arrowOverlay == null || Control == null)
            {
                return;
            }

            // Example: a 100x22 control gives x = 100 - 10 - 7 = 83 and y = (22 - 12) / 2 = 5. The
            // flexible left, top and bottom margins keep the overlay pinned to the right edge and
            // vertically centered as the control resizes.
            const float overlayWidth = 10f;
            const float overlayHeight = 12f;
            const float rightEdgeOffset = 7f;

            var bounds = Control.Bounds;
            var x = bounds.Width - overlayWidth - rightEdgeOffset;
            var y = (bounds.Height - overlayHeight) / 2f;
            _arrowOverlay.Frame = new CGRect(x, y, overlayWidth, overlayHeight);
            _arrowOverlay.AutoresizingMask =
                NSViewResizingMask.MinXMargin | NSViewResizingMask.MinYMargin | NSViewResizingMask.MaxYMargin;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The menu delegate is cleared only when it is still this renderer's instance, so
                // a delegate set by someone else is left in place.
                if (Control?.Menu != null && Control.Menu.Delegate == _menuDelegate)
                {
                    Control.Menu.Delegate = null;
                }
                _menuDelegate = null;

                if (_arrowOverlay != null)
                {
                    _arrowOverlay.RemoveFromSuperview();
                    _arrowOverlay = null;
                }

                // These are the same two subscriptions that OnElementChanged adds for the current
                // element.
                if (Element != null)
                {
                    ((INotifyCollectionChanged)Element.Items).CollectionChanged -= OnItemsChanged;
                    Element.SizeChanged -= OnElementSizeChanged;
                }
            }

            base.Dispose(disposing);
        }
    }
}
