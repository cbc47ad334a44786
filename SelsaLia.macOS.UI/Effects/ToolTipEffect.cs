/*
 * Shows a popover tooltip while the pointer is over a control, reading message, colors, anchor
 * edge and text mode from ToolTipBehavior attached properties on the Forms element. OnAttached
 * only hooks events. The tracking area that produces enter and exit callbacks is created on the
 * first SizeChanged with a positive size and replaced on each later one. Entering shows the
 * popover unless it is already shown, exiting closes it, and one NSPopover instance is reused for
 * the effect's lifetime.
 */
using System;
using SelsaLia.Core.UI.Behaviors;
using SelsaLia.macOS.UI.Controls;
using SelsaLia.macOS.UI.Effects;
using Foundation;
using CoreGraphics;
using WelreVan.Common;
using AppKit;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;

[assembly: ExportEffect(typeof(ToolTipEffect), nameof(ToolTipEffect))]
namespace SelsaLia.macOS.UI.Effects
{
    public class ToolTipEffect : PlatformEffect
    {
        NSTrackingAreaOwner _nsTrackingAreaOwner;
        NSTrackingArea _nsTrackingArea;
        NSPopover _popover = new NSPopover();

        /// <summary>
        /// Falls back to the container view when there is no Control, so every native call in this
        /// effect targets the same view.
        /// </summary>
        NSView AControl { get => Control ?? Container; }

        protected override void OnAttached()
        {
            var xFormsElement = Element as VisualElement;
            if (AControl != null && xFormsElement != null)
            {
                _nsTrackingAreaOwner = new NSTrackingAreaOwner();
                _nsTrackingAreaOwner.RaiseMouseEntered += _nsTrackingAreaOwner_RaiseMouseEntered;
                _nsTrackingAreaOwner.RaiseMouseExited += _nsTrackingAreaOwner_RaiseMouseExited;
                xFormsElement.SizeChanged += VisualElement_SizeChanged;
            }
        }

        protected override void OnDetached()
        {
            if (_nsTrackingAreaOwner != null)
            {
                _nsTrackingAreaOwner.RaiseMouseEntered -= _nsTrackingAreaOwner_RaiseMouseEntered;
                _nsTrackingAreaOwner.RaiseMouseExited -= _nsTrackingAreaOwner_RaiseMouseExited;
            }

            if (_nsTrackingArea != null)
            {
                AControl.RemoveTrackingArea(_nsTrackingArea);
            }
        }

        private void VisualElement_SizeChanged(object sender, EventArgs e)
        {
            var xformsElement = Element as View;
            if (xformsElement.Width > 0 && xformsElement.Height > 0)
            {
                if (_nsTrackingArea != null)
                {
                    AControl.RemoveTrackingArea(_nsTrackingArea);
                }

                // The area starts at the view's bounds origin and takes the Forms element's size;
                // ActiveAlways delivers enter and exit even when the window is not key.
                _nsTrackingArea = new NSTrackingArea(new CGRect(AControl.Bounds.X, AControl.Bounds.Y, xformsElement.Width, xformsElement.Height),
                                                                   NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveAlways, _nsTrackingAreaOwner, null);

                AControl.AddTrackingArea(_nsTrackingArea);
            }
        }

        private void _nsTrackingAreaOwner_RaiseMouseEntered(object sender, EventArgs e)
        {
            var type = ToolTipBehavior.GetType(Element);
            var backgroundColor = ToolTipBehavior.GetBackgroundColor(Element).ToNSColor();
            var textColor = ToolTipBehavior.GetTextColor(Element).ToNSColor();
            var borderColor = ToolTipBehavior.GetBorderColor(Element).ToNSColor();
            var parseText = ToolTipBehavior.GetParseText(Element);
            // The "error" and "info" types replace whatever colors the behavior supplied with
            // fixed palettes; any other type keeps the behavior's colors.
            if (type == "error")
            {
                backgroundColor = NSColor.FromRgb(176, 28, 56);
                textColor = NSColor.White;
                borderColor = NSColor.FromRgb(192, 192, 192);
            }
            else if (type == "info")
            {
                backgroundColor = Color.FromRgb(230, 230, 230).ToNSColor();
                textColor = Color.FromRgb(64, 64, 64).ToNSColor();
                borderColor = NSColor.FromRgb(192, 192, 192);
            }

            // Repeated enter callbacks do not re-show a popover that is already open.
            if (!_popover.Shown)
            {
                // IsFlipped switches the anchor from MaxYEdge to MinYEdge; with text parsing on,
                // the width limit is 300, otherwise float.MaxValue.
                var mRectEdge = ToolTipBehavior.GetIsFlipped(Element) ? NSRectEdge.MinYEdge : NSRectEdge.MaxYEdge;
                _popover.Show(AControl.Bounds, this.AControl, mRectEdge, ToolTipBehavior.GetMessage(Element), backgroundColor,
                                       textColor, borderColor, NSFont.SystemFontOfSize(NSFont.SystemFontSize), parseText ? 300 : float.MaxValue, parseText);
            }
        }

        private void _nsTrackingAreaOwner_RaiseMouseExited(object sender, EventArgs e)
        {
            if (_popover.Shown)
            {
                _popover.Close();
            }
        }
    }
}
