/*
 * Renders a Forms Switch as a borderless NSButton whose custom cell draws a checkbox. The state is
 * kept in sync both ways. Clicks on the button write IsToggled back through the element
 * controller, and Toggled events or changes to IsToggled, IsEnabled or Renderer push the element
 * state onto the button through UpdateState. Unset width and height requests default to 18pt, and
 * Dispose removes both event subscriptions once.
 */
using System;
using System.ComponentModel;
using AppKit;
using CoreGraphics;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.Switch), typeof(SelsaLia.macOS.UI.Renderers.MacSwitchRenderer))]
namespace SelsaLia.macOS.UI.Renderers
{
    /// <summary>
    /// Renders a Xamarin.Forms.Switch as an NSButton with a hand-drawn
    /// checkbox cell (blue fill + white check when on, white fill + gray
    /// border when off).
    /// </summary>
    public class MacSwitchRenderer : ViewRenderer<Switch, NSButton>
    {
        /// <summary>
        /// This is used both as the default width and height request and as the size the cell
        /// reports.
        /// </summary>
        private const double CheckSize = 18;

        /// <summary>
        /// This flag makes the unsubscription in Dispose run at most once.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// The Switch is cast to IElementController so the renderer can use SetValueFromRenderer.
        /// </summary>
        private IElementController ElementController => Element;

        protected override void OnElementChanged(ElementChangedEventArgs<Switch> e)
        {
            if (e.OldElement != null)
            {
                e.OldElement.Toggled -= OnElementToggled;
            }

            if (e.NewElement != null)
            {
                // The native button is created only once. When the element is replaced, the
                // existing control is reused and only its state is refreshed.
                if (Control == null)
                {
                    var button = new NSButton
                    {
                        AllowsMixedState = false,
                        Title = string.Empty,
                    };
                    button.Cell = new SwitchCheckBoxCell();
                    button.SetButtonType(NSButtonType.Switch);
                    button.BezelStyle = NSBezelStyle.RegularSquare;
                    button.Bordered = false;
                    button.ImagePosition = NSCellImagePosition.ImageOnly;
                    button.Activated += OnControlActivated;
                    SetNativeControl(button);
                }

                // Negative requests mean unset, which is -1 by default in Xamarin.Forms. Explicit
                // sizes are left alone.
                if (e.NewElement.WidthRequest < 0)
                {
                    e.NewElement.WidthRequest = CheckSize;
                }
                if (e.NewElement.HeightRequest < 0)
                {
                    e.NewElement.HeightRequest = CheckSize;
                }

                // The state is applied before subscribing, so the initial sync does not depend on
                // a Toggled event.
                UpdateState();
                e.NewElement.Toggled += OnElementToggled;
            }

            base.OnElementChanged(e);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (Element == null || Control == null)
            {
                return;
            }

            // "Renderer" is raised as a string name on attachment and triggers a resync once the
            // renderer is attached.
            if (e.PropertyName == "Renderer" ||
                e.PropertyName == Switch.IsToggledProperty.PropertyName ||
                e.PropertyName == VisualElement.IsEnabledProperty.PropertyName)
            {
                UpdateState();
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Control.Activated and Element.Toggled are released only when disposing managed
            // resources.
            if (disposing && !_disposed)
            {
                _disposed = true;
                if (Control != null)
                {
                    Control.Activated -= OnControlActivated;
                }
                if (Element != null)
                {
                    Element.Toggled -= OnElementToggled;
                }
            }

            base.Dispose(disposing);
        }

        private void OnControlActivated(object sender, EventArgs e)
        {
            // A user click writes the button's new state back to IsToggled. The resulting Toggled
            // event then calls UpdateState, which reapplies the same state.
            ElementController?.SetValueFromRenderer(Switch.IsToggledProperty, Control.State == NSCellStateValue.On);
        }

        private void OnElementToggled(object sender, EventArgs e)
        {
            UpdateState();
        }

        private void UpdateState()
        {
            if (Element == null || Control == null)
            {
                return;
            }

            Control.Enabled = Element.IsEnabled;
            Control.State = Element.IsToggled ? NSCellStateValue.On : NSCellStateValue.Off;
            Control.NeedsDisplay = true;
            // DisplayIfNeeded redraws immediately instead of waiting for the next display pass.
            Control.DisplayIfNeeded();
        }

        /// <summary>
        /// Hand-drawn checkbox cell: a 14x14 rounded square centered in the
        /// cell frame, with a white check when on. Disabled cells are drawn
        /// dimmed.
        /// </summary>
        private class SwitchCheckBoxCell : NSButtonCell
        {
            /// <summary>
            /// The 14pt square is inset by half the 1.5pt stroke on each side, so the stroke stays
            /// inside it.
            /// </summary>
            private const float Diameter = 14f;
            private const float StrokeWidth = 1.5f;
            private const float CornerRadius = 3f;

            public override void DrawWithFrame(CGRect cellFrame, NSView inView)
            {
                var diameter = Diameter;
                // Example: an 18x18 frame at the origin gives dx = dy = 2. After a 0.75 inset the
                // rect is 2.75, 2.75, 12.5, 12.5.
                var dx = cellFrame.X + (cellFrame.Width - diameter) / 2f;
                var dy = cellFrame.Y + (cellFrame.Height - diameter) / 2f;
                var rect = new CGRect(dx, dy, diameter, diameter).Inset(0.75f, 0.75f);
                var rounded = NSBezierPath.FromRoundedRect(rect, CornerRadius, CornerRadius);
                rounded.LineWidth = StrokeWidth;

                // The same 40% alpha dims every fill and stroke when the cell is disabled.
                var alpha = Enabled ? 1f : 0.4f;

                if (State == NSCellStateValue.On)
                {
                    NSColor.FromRgb(0, 122, 255).ColorWithAlphaComponent(alpha).SetFill();
                    rounded.Fill();

                    var path = new NSBezierPath { LineWidth = 1.8f, LineCapStyle = NSLineCapStyle.Round, LineJoinStyle = NSLineJoinStyle.Round };
                    // The check mark's points are offsets from the inset rect. For a 12.5pt rect
                    // they are (2.6, 6.45), (5.4, 9.3) and (9.9, 3), relative to the rect origin.
                    path.MoveTo(new CGPoint(rect.X + 2.6f, rect.Y + rect.Height / 2f + 0.2f));
                    path.LineTo(new CGPoint(rect.X + 5.4f, rect.Y + rect.Height - 3.2f));
                    path.LineTo(new CGPoint(rect.X + rect.Width - 2.6f, rect.Y + 3));
                    NSColor.White.ColorWithAlphaComponent(alpha).SetStroke();
                    path.Stroke();
                }
                else
                {
                    NSColor.White.ColorWithAlphaComponent(alpha).SetFill();
                    rounded.Fill();
                    NSColor.FromRgb(192, 192, 192).ColorWithAlphaComponent(alpha).SetStroke();
                    rounded.Stroke();
                }
            }

            /// <summary>
            /// The bounds argument is ignored.
            /// </summary>
            public override CGSize CellSizeForBounds(CGRect bounds)
            {
                // Always advertise a fixed CheckSize x CheckSize cell.
                return new CGSize(CheckSize, CheckSize);
            }
        }
    }
}
