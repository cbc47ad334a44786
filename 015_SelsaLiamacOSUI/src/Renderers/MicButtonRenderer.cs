/*
 * Hosts the microphone button as a plain NSView that forwards mouse events to the MicButton's
 * delegates and its tap command. The renderer creates that view once. As soon as the element has a
 * real size, it adds a single tracking area so hover enter and exit reach the view. Around a click
 * it works with ActiveApplicationMonitor: mouse down bars this app from becoming active, and mouse
 * up, on a logged-in main page, hands focus back to the previous app or window.
 */
using System;
using AppKit;
using Foundation;
using log4net;
using SelsaLia.Core.UI;
using SelsaLia.Core.UI.Element;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;

namespace SelsaLia.macOS.UI.Renderers
{
    public class MicButtonRenderer : ViewRenderer<MicButton, NSView>
    {
        class MicNSView : NSView
        {
            MicButton _micButton;

            public MicNSView(MicButton micButton)
            {
                _micButton = micButton;
            }

            ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

            /// <summary>
            /// Returning true lets a click on an inactive window act on the button at once instead
            /// of only activating the window.
            /// </summary>
            public override bool AcceptsFirstMouse(NSEvent theEvent)
            {
                return true;
            }

            public override void MouseDown(NSEvent theEvent)
            {
                // Set before the base call and the MouseDown delegate, so the flag is already in
                // place while the press is handled.
                SelsaLia.macOS.Lib.ActiveApplicationMonitor.CanBecomeActiveApplication = false;
                base.MouseDown(theEvent);
                _micButton.MouseDown?.Invoke(this, EventArgs.Empty);
            }

            public override void MouseUp(NSEvent theEvent)
            {
                base.MouseUp(theEvent);
                _micButton.MouseUp?.Invoke(this, EventArgs.Empty);
                // Runs after the MouseUp delegate, so the tap is reported on release; the command
                // gets no parameter.
                _micButton.SingleTapCommand?.Execute(null);

                var currentPage = Xamarin.Forms.Application.Current.MainPage as SelsaLia_Core_UIPage;
                // A main page of another type, or no page, yields null here and compares unequal
                // to true, so focus restoring is skipped.
                if (currentPage?.IsLoggedIn == true)
                {
                    // When another app is active, that previous app is reactivated; otherwise only
                    // this app's previous window is brought forward.
                    if (!SelsaLia.macOS.Lib.ActiveApplicationMonitor.IsActiveApplication)
                    {
                        SelsaLia.macOS.Lib.ActiveApplicationMonitor.PreviousApp?.Activate(NSApplicationActivationOptions.ActivateIgnoringOtherApps);
                    }
                    else
                    {
                        try
                        {
                            SelsaLia.macOS.Lib.ActiveApplicationMonitor.PreviousWindow?.MakeKeyAndOrderFront(null);
                        }
                        catch (ObjectDisposedException ex)
                        {
                            _log.Warn("Fd.mac attempted to make the previous window key and frontmost, but the NSWindow was disposed.", ex);
                        }
                    }
                }
            }

            public override void MouseEntered(NSEvent theEvent)
            {
                NSCursor.PointingHandCursor.Set();
                _micButton.MouseEntered?.Invoke(this, EventArgs.Empty);
            }

            public override void MouseExited(NSEvent theEvent)
            {
                NSCursor.ArrowCursor.Set();
                _micButton.MouseLeaved?.Invoke(this, EventArgs.Empty);
            }

            public override void MouseDragged(NSEvent theEvent)
            {

            }
        }

        protected override void OnElementChanged(Xamarin.Forms.Platform.MacOS.ElementChangedEventArgs<MicButton> e)
        {
            base.OnElementChanged(e);

            // Created only once; later element changes keep the first MicNSView, which still holds
            // the MicButton it was built with.
            if (Control is null)
                SetNativeControl(new MicNSView(Element));
        }

        protected override void OnElementPropertyChanged(object sender,
                                                         System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // Waits until layout gives the element a size above 1x1, and adds an area only while
            // none exists, so repeated property changes register it once.
            if (
                Element.Width > 1 &&
                Element.Height > 1 &&
                NativeView.TrackingAreas().Length == 0)
            {
                var rect = new CoreGraphics.CGRect(
                    NativeView.Frame.X,
                    NativeView.Frame.Y,
                    Element.WidthRequest,
                    Element.HeightRequest);
                // The MicNSView is the owner and receives MouseEntered and MouseExited;
                // ActiveAlways keeps hover working while the app is inactive. The area uses the
                // requested size, not the laid-out size.
                var trackingArea = new NSTrackingArea(
                    rect,
                    NSTrackingAreaOptions.MouseEnteredAndExited |
                    NSTrackingAreaOptions.ActiveAlways,
                    Control,
                    null);
                NativeView.AddTrackingArea(trackingArea);
            }
        }
    }
}
