/*
 * Turns a page's window into a borderless, transparent speech bubble with a pointed tail. Once the
 * element is attached, every property change reruns MaskWindow, which rebuilds the mask from the
 * current Width, Height and IsBubbleAbove. MaskWindow does nothing until the native view is in a
 * window. After that it clears the window background and shadow, closes the window when it stops
 * being key, and masks the view's layer with the bubble outline.
 */
using System.ComponentModel;
using AppKit;
using CoreAnimation;
using CoreGraphics;
using SelsaLia.Core.UI;
using SelsaLia.Core.UI.Pages;
using SelsaLia.macOS.Lib.UI;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;
using static CoreGraphics.CGPath;

namespace SelsaLia.macOS.UI.Renderers
{
    public class MessageBubblePageRenderer : PageRenderer
    {
     
        public MessageBubblePageRenderer()
        {
            // PropertyChanged is subscribed only inside ElementChanged because Element is not set
            // before then; from that point every property change, size updates included, rebuilds
            // the mask.
            ElementChanged += delegate (object sender, VisualElementChangedEventArgs e)
            {
                Element.PropertyChanged += delegate (object sender1, PropertyChangedEventArgs e1)
                {
                    MaskWindow();
                };
            };
        }

        void MaskWindow()
        {
            if (NativeView.Window is null)
                return;
            NativeView.Window.BackgroundColor = NSColor.Clear;
            NativeView.Window.HasShadow = false;
            NativeView.Window.DidResignKey += (sender, e) =>
            {
                NativeView.Window.Close();
            };
            NativeView.WantsLayer = true;

            var circlePath = new NSBezierPath();
            var page = (MessageBubblePage)Element;
            // Arc angles are in degrees, counterclockwise. In this branch the body starts at y =
            // 10, with 5-point rounded corners centered at y = 15, and the tail runs from (0, 0)
            // to (15, 10), so its tip sits at the origin corner.
            if (page.IsBubbleAbove)
            {
                circlePath.AppendPathWithArc(new CGPoint(Element.Width - 5, 15), 5, 270, 360);
                circlePath.LineTo(new CGPoint(Element.Width, Element.Height));
                circlePath.LineTo(new CGPoint(0, Element.Height));
                circlePath.AppendPathWithArc(new CGPoint(5, 15), 5, 180, 270);
                circlePath.LineTo(new CGPoint(0, 0));
                circlePath.LineTo(new CGPoint(15, 10));
                circlePath.ClosePath();
                circlePath.LineCapStyle = NSLineCapStyle.Round;
            }
            else
            {
                // Mirror case: the body spans y = 0 to Height - 10 and the tail tip sits at (0,
                // Height); with Height 100 the body's top edge is at y = 90.
                circlePath.MoveTo(new CGPoint(0, Element.Height));
                circlePath.LineTo(new CGPoint(5, Element.Height - 10));
                circlePath.AppendPathWithArc(new CGPoint(5, Element.Height - 15), 5, 90, 180);
                circlePath.AppendPathWithArc(new CGPoint(5, 5), 5, 180, 270);
                circlePath.AppendPathWithArc(new CGPoint(Element.Width - 5, 5), 5, 270, 360);
                circlePath.AppendPathWithArc(new CGPoint(Element.Width - 5, Element.Height - 15), 5, 360, 90);
                circlePath.LineTo(new CGPoint(15, Element.Height - 10));
                circlePath.LineTo(new CGPoint(0, Element.Height));
                circlePath.ClosePath();
                circlePath.LineCapStyle = NSLineCapStyle.Round;
            }

            // Only the area inside the path stays visible, and with the cleared window background
            // everything outside the bubble shows through.
            NativeView.Layer.Mask = new CAShapeLayer
            {
                Path = circlePath.ToCGPath(),
                BorderColor = NSColor.Gray.CGColor,
                BorderWidth = 1
            };
        }
    }
}
