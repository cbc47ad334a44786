/*
 * Turns native mouse enter and exit over a control into calls on the shared MouseOverEffect
 * attached to the same Forms element. OnAttached only creates the tracking-area owner and hooks
 * its events and the element's SizeChanged. The tracking area itself is built in
 * VisualElement_SizeChanged, so no hover events arrive until the element has been laid out with a
 * positive size. Each resize replaces the area, and OnDetached unhooks the handlers and removes
 * the last area.
 */
using System;
using System.Linq;
using SelsaLia.macOS.UI.Effects;
using CoreGraphics;
using Foundation;
using WelreVan.Common;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;
using AppKit;

[assembly: ExportEffect(typeof(MouseOverEffect), "MouseOverEffect")]
namespace SelsaLia.macOS.UI.Effects
{
    /// <summary>
    /// This class is to handle the mouser over effects like changing background color of the  the controls while hovering the mouse on it.
    /// </summary>
    public class MouseOverEffect : PlatformEffect
    {
        /// <summary>
        /// Receives AppKit tracking callbacks and re-raises them as RaiseMouseEntered and
        /// RaiseMouseExited; one is created per attach.
        /// </summary>
        NSTrackingAreaOwner _nsTrackingAreaOwner;
        NSTrackingArea _nsTrackingArea;

        protected override void OnAttached()
        {
            var xFormsElement = Element as VisualElement;
            // Control can be null, so the container view is the fallback target; without a native
            // view or a VisualElement the effect hooks nothing.
            if ((Control ?? Container) != null && xFormsElement != null)
            {
                _nsTrackingAreaOwner = new NSTrackingAreaOwner();
                _nsTrackingAreaOwner.RaiseMouseEntered += _nsTrackingAreaOwner_RaiseMouseEntered;
                _nsTrackingAreaOwner.RaiseMouseExited += _nsTrackingAreaOwner_RaiseMouseExited;
                xFormsElement.SizeChanged += VisualElement_SizeChanged;
            }
        }

        protected override void OnDetached()
        {
            var aControl = Control ?? Container;

            if (_nsTrackingAreaOwner != null)
            {
                _nsTrackingAreaOwner.RaiseMouseEntered -= _nsTrackingAreaOwner_RaiseMouseEntered;
                _nsTrackingAreaOwner.RaiseMouseExited -= _nsTrackingAreaOwner_RaiseMouseExited;
                _nsTrackingAreaOwner = null;
                (Element as VisualElement).SizeChanged -= VisualElement_SizeChanged;
            }

            if (_nsTrackingArea != null)
            {
                aControl.RemoveTrackingArea(_nsTrackingArea);
            }
        }

        private void VisualElement_SizeChanged(object sender, EventArgs e)
        {
            var xformsElement = Element as View;
            var aControl = Control ?? Container;
            // Sizes of zero or less are skipped. The previous area is removed before a new one
            // from 0,0 to Width×Height is added, so a resize from 100×30 to 120×30 leaves a single
            // 120×30 area.
            if (xformsElement.Width > 0 && xformsElement.Height > 0)
            {
                if (_nsTrackingArea != null)
                {
                    aControl.RemoveTrackingArea(_nsTrackingArea);
                }

                _nsTrackingArea = new NSTrackingArea(new CGRect(0, 0, xformsElement.Width, xformsElement.Height),
                                                                   NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveAlways, _nsTrackingAreaOwner, null);

                aControl.AddTrackingArea(_nsTrackingArea);
            }
        }

        private void _nsTrackingAreaOwner_RaiseMouseEntered(object sender, EventArgs e)
        {
            // Find the effect on the underlying Xamarin Forms Element
            var effect = (SelsaLia.Core.UI.Effects.MouseOverEffect)Element.Effects.FirstOrDefault(x => x is SelsaLia.Core.UI.Effects.MouseOverEffect);

            // With no shared MouseOverEffect on the element, effect is null and the event is
            // dropped.
            effect?.RaiseMouseOverEvent(true);
        }

        private void _nsTrackingAreaOwner_RaiseMouseExited(object sender, EventArgs e)
        {
            // Find the effect on the underlying Xamarin Forms Element
            var effect = (SelsaLia.Core.UI.Effects.MouseOverEffect)Element.Effects.FirstOrDefault(x => x is SelsaLia.Core.UI.Effects.MouseOverEffect);

            effect?.RaiseMouseOverEvent(false);
        }
    }
}
