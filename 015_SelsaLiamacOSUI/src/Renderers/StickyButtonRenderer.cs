/*
 * Shows the sticky button as a push-on/push-off NSButton, so it stays pressed after a click. Each
 * activation sends Clicked to the element, and the StickyButton's Deactivated event sets the
 * control back to Off.
 */
using AppKit;
using SelsaLia.Core.UI.Element;
using Xamarin.Forms.Platform.MacOS;

namespace SelsaLia.macOS.UI.Renderers
{
    public class StickyButtonRenderer : MacButtonRenderer
    {
        public StickyButtonRenderer() : base()
        {
        }

        protected override void OnElementChanged(Xamarin.Forms.Platform.MacOS.ElementChangedEventArgs<Xamarin.Forms.Button> e)
        {
            if (e.NewElement != null)
            {
                // The button and both handlers are only set up when the control is first created.
                if (Control == null)
                {
                    var button = new NSButton();
                    button.BezelStyle = NSBezelStyle.ShadowlessSquare;
                    // PushOnPushOff flips the state on each click instead of springing back.
                    button.SetButtonType(NSButtonType.PushOnPushOff);

                    SetNativeControl(button);

                    Control.Activated += OnButtonActivated;
                    (Element as StickyButton).Deactivated += OnButtonDeactivated;
                }
            }
            base.OnElementChanged(e);
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
        }

        void OnButtonActivated(object sender, System.EventArgs eventArgs)
        {
            (Element as Xamarin.Forms.IButtonController)?.SendClicked();
        }

        private void OnButtonDeactivated(object sender, System.EventArgs eventArgs)
        {
            // Only the native state is reset; no Clicked is sent for this.
            Control.State = NSCellStateValue.Off;
        }
    }
}
