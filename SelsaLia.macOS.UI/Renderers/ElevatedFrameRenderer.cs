/*
 * Registered for every Xamarin.Forms Frame. After the base renderer builds the view, it turns on
 * layer backing and adds 5-point rounded corners, a 1-point #c0c0c0 border and a centered,
 * half-opaque shadow with a 5-point radius.
 */
using SelsaLia.macOS.UI.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;

[assembly: ExportRenderer(typeof(Frame), typeof(ElevatedFrameRenderer))]
namespace SelsaLia.macOS.UI.Renderers
{
    public class ElevatedFrameRenderer : FrameRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Frame> e)
        {
            base.OnElementChanged(e);

            this.NativeView.WantsLayer = true;
            this.NativeView.Shadow = new AppKit.NSShadow();
            this.NativeView.Layer.CornerRadius = 5.0f;
            this.NativeView.Layer.BorderWidth = 1.0f;
            this.NativeView.Layer.BorderColor = Color.FromHex("#c0c0c0").ToCGColor();
            this.NativeView.Layer.ShadowOpacity = 0.5f;
            this.NativeView.Layer.ShadowOffset = new CoreGraphics.CGSize(0, 0);
            this.NativeView.Layer.ShadowRadius = 5.0f;

        }
    }
}
