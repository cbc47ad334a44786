/*
 * Renders a StickyButton as a shadowless-square NSButton of PushOnPushOff type, which stays down
 * after a click until clicked again. Each activation of the native button raises the element's
 * Clicked through IButtonController. The element's Deactivated event forces the native button back
 * to Off, so shared code can release it without a click.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;
using SelsaLia.Core.UI.Element;
using AppKit;
using System.ComponentModel;
using System;

[assembly: Xamarin.Forms.ExportRenderer(typeof(SelsaLia.Core.UI.Element.StickyButton), typeof(SelsaLia.macOS.UI.Renderers.StickyButtonRenderer))]
namespace SelsaLia.macOS.UI.Renderers
{
    public class StickyButtonRenderer : ButtonRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            // The native button is set before the base call, so the base renderer finds a Control
            // already in place.
            if (e.NewElement != null && Control == null)
            {
                NSButton button = new NSButton()
                {
                    BezelStyle = NSBezelStyle.ShadowlessSquare
                };

                // PushOnPushOff toggles between On and Off on each click.
                button.SetButtonType(NSButtonType.PushOnPushOff);
                SetNativeControl(button);
                Control.Activated += OnButtonActivated;
                (Element as StickyButton).Deactivated += OnButtonDeactivated;
            }
            base.OnElementChanged(e);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
        }

        private void OnButtonActivated(object sender, EventArgs eventArgs)
        {
            (this.Element as IButtonController)?.SendClicked();
        }

        private void OnButtonDeactivated(object sender, EventArgs eventArgs)
        {
            // Only the native state is reset; no Clicked is sent for this change.
            Control.State = NSCellStateValue.Off;
        }
    }
}
