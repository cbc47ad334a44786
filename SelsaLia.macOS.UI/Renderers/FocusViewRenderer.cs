/*
 * Puts a transparent native subview over a FocusView and passes each mouse press on it to the
 * view's OnMouseDown. The subview is built only once, on the first property change after which the
 * element is wider and taller than one point, and it is given a tracking area for mouse enter and
 * exit.
 */
using System.ComponentModel;
using AppKit;
using CoreGraphics;
using Foundation;
using SelsaLia.Core.UI.Element;
using SelsaLia.macOS.UI.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;

[assembly: Xamarin.Forms.ExportRenderer(typeof(SelsaLia.Core.UI.Element.FocusView), typeof(SelsaLia.macOS.UI.Renderers.FocusViewRenderer))]
namespace SelsaLia.macOS.UI.Renderers
{
    public class FocusViewRenderer : ViewRenderer<FocusView, NSView>
    {
        private FocusNSView _nsFocusView;

        protected override void OnElementChanged(ElementChangedEventArgs<FocusView> e)
        {
            base.OnElementChanged(e);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // These if statements prevent this method from being invoked more than necessary
            if (Element.Width > 1 && Element.Height > 1 && _nsFocusView == null)
            {
                // The frame and the tracking area below both take the element's size at that first
                // moment; after that only the autoresizing mask follows size changes.
                _nsFocusView = new FocusNSView(Element, new CGRect(0, 0, Element.Width, Element.Height));
                // Made once, so it follows the later size changes of the element's view.
                _nsFocusView.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;

                NativeView.AddSubview(_nsFocusView);

                // The tracking area is given _nsFocusView as its owner, so enter and exit events
                // go to that subview, and ActiveAlways keeps it working when the window is not
                // key.
                var trackingArea = new NSTrackingArea(new CGRect(0, 0, Element.Width, Element.Height), NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.MouseEnteredAndExited, _nsFocusView, null);
                _nsFocusView.AddTrackingArea(trackingArea);
            }
        }

        class FocusNSView : NSView
        {
            private FocusView _focusView;

            public FocusNSView(FocusView focusView, CGRect frame)
            {
                _focusView = focusView;
                Frame = frame;
            }

            /// <summary>
            /// Base handling runs first, and then the press is handed to the element.
            /// </summary>
            public override void MouseDown(NSEvent theEvent)
            {
                base.MouseDown(theEvent);
                _focusView.OnMouseDown();
            }
        }
    }
}
