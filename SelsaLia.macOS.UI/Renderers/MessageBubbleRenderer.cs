/*
 * Masks a MessageBubble view into a speech bubble whose tail tip is at the origin corner. The mask
 * is rebuilt after every element property change from the element's current Width and Height, so
 * the shape follows size changes. Unlike the page renderer, it has only one shape and no window
 * handling.
 */
using System.ComponentModel;
using SelsaLia.macOS.Lib.UI;
using SelsaLia.macOS.UI.Renderers;
using SelsaLia.Core.UI.Element;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;
using SelsaLia.Core.UI;
using CoreGraphics;
using AppKit;
using CoreAnimation;

[assembly:ExportRenderer(typeof(MessageBubble),typeof(MessageBubbleRenderer))]
namespace SelsaLia.macOS.UI.Renderers
{
	public class MessageBubbleRenderer:ViewRenderer
	{
		public MessageBubbleRenderer ()
		{

		}

		protected override void OnElementChanged (ElementChangedEventArgs<View> e)
		{
			base.OnElementChanged (e);
		}

		protected override void OnElementPropertyChanged (object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged (sender, e);
			MaskWindow ();
		}

		void MaskWindow()
		{
			NativeView.WantsLayer=true;
			CGRect bounds = NativeView.Bounds;
			NSBezierPath trayPath = new NSBezierPath ();
			var bubble = (MessageBubble)Element;

			// The radius-5 corners are centered at y 15, so the body starts at y 10, and the tip
			// at (0,0) rejoins it at (15,10).
			trayPath.AppendPathWithArc (new CGPoint ((Element.Width)-5,15), 5, 270, 360);
			trayPath.LineTo (new CGPoint (Element.Width, Element.Height));
			trayPath.LineTo (new CGPoint (0, Element.Height));
			trayPath.AppendPathWithArc (new CGPoint (5,15), 5, 180, 270);
			trayPath.LineTo (new CGPoint (0, 0));
			trayPath.LineTo (new CGPoint (15, 10));
			trayPath.ClosePath ();
			trayPath.LineCapStyle=NSLineCapStyle.Square;

			NativeView.Layer.Mask=new CAShapeLayer {
					Path = trayPath.ToCGPath (),
					BorderColor=NSColor.Gray.CGColor,
					BorderWidth=1
				};
		}
	}
}
