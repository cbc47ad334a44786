/*
 * Shapes the window that hosts a MessageBubblePage into a speech bubble with a small tail. Once
 * the element is set, every property change on the page reruns MaskWindow. MaskWindow does nothing
 * until the native view has a window. After that it makes the window background clear, removes the
 * shadow, closes the window when it stops being key, and masks the view's layer with a path built
 * from the element's Width and Height.
 */
using SelsaLia.macOS.Lib.UI;
using SelsaLia.macOS.UI.Renderers;
using SelsaLia.Core.UI.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;
using SelsaLia.Core.UI;
using CoreGraphics;
using AppKit;
using CoreAnimation;

[assembly:ExportRenderer(typeof(MessageBubblePage),typeof(MessageBubblePageRenderer))]
namespace SelsaLia.macOS.UI.Renderers
{
	public class MessageBubblePageRenderer:PageRenderer
	{
		public MessageBubblePageRenderer ()
		{
			ElementChanged += (s, e) => {
				Element.PropertyChanged += (sender, e1) => MaskWindow ();
			};

		}

		void MaskWindow()
		{
			if (NativeView.Window!=null) {

				NativeView.Window.BackgroundColor=NSColor.Clear;
				NativeView.Window.HasShadow = false;
				// When the window loses key status, for example after a click into another window,
				// the bubble window closes.
				NativeView.Window.DidResignKey += (s, e) => NativeView.Window.Close();
				NativeView.WantsLayer=true;
				CGRect bounds = NativeView.Bounds;
				NSBezierPath trayPath = new NSBezierPath ();

				// The tail tip is at the origin corner, and the body spans y 10 to Height with
				// radius-5 corners at y 10. With Width 100 the path arcs from (95,10) to (100,15),
				// runs up the far side and back across, arcs from (0,15) to (5,10), goes out to
				// the tip (0,0) and returns to (15,10).
				if(((MessageBubblePage)Element).IsBubbleAbove){
					trayPath.AppendPathWithArc (new CGPoint (Element.Width-5,15), 5, 270, 360);
					trayPath.LineTo (new CGPoint (Element.Width, Element.Height));
					trayPath.LineTo (new CGPoint (0, Element.Height));
					trayPath.AppendPathWithArc (new CGPoint (5,15), 5, 180, 270);
					trayPath.LineTo (new CGPoint (0, 0));
					trayPath.LineTo (new CGPoint (15, 10));
					trayPath.ClosePath ();
					trayPath.LineCapStyle=NSLineCapStyle.Square;
				}else{
					trayPath.MoveTo (new CGPoint (0, Element.Height));
					trayPath.LineTo (new CGPoint (5, Element.Height-10));
					trayPath.AppendPathWithArc (new CGPoint (5,Element.Height-15), 5, 90, 180);
					trayPath.AppendPathWithArc (new CGPoint (5,5), 5, 180, 270);
					trayPath.AppendPathWithArc (new CGPoint (Element.Width-5,5), 5, 270, 360);
					trayPath.AppendPathWithArc (new CGPoint (Element.Width-5,Element.Height-15), 5, 360, 90);
					trayPath.LineTo (new CGPoint (15, Element.Height-10));
					trayPath.LineTo (new CGPoint (0, Element.Height));
					trayPath.ClosePath ();
					trayPath.LineCapStyle=NSLineCapStyle.Square;
				}


				NativeView.Layer.Mask=new CAShapeLayer {
					Path = trayPath.ToCGPath (),
					BorderColor=NSColor.Gray.CGColor,
					BorderWidth=1
				};
			}

		}


	}
}
