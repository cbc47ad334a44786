// Stand-in for SkiaSharp.Views (SkiaSharp.Views.Forms on the macOS host): the Xamarin.Forms canvas
// view and its renderer, written from their callers.
using System;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;

[assembly: ExportRenderer(typeof(SKCanvasView), typeof(SKCanvasViewRenderer))]

namespace SkiaSharp.Views.Forms
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }
        public SKImageInfo Info { get; }
    }

    /// <summary>What the renderer of a canvas view talks to: the view asks to be drawn again, the renderer hands it the surface.</summary>
    public interface ISKCanvasViewController : IViewController
    {
        event EventHandler SurfaceInvalidated;
        void OnPaintSurface(SKPaintSurfaceEventArgs e);
    }

    /// <summary>A Xamarin.Forms view drawn with Skia: its renderer raises PaintSurface with a surface of the view's size.</summary>
    public class SKCanvasView : View, ISKCanvasViewController
    {
        EventHandler surfaceInvalidated;

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        event EventHandler ISKCanvasViewController.SurfaceInvalidated
        {
            add => surfaceInvalidated += value;
            remove => surfaceInvalidated -= value;
        }

        /// <summary>Asks for the view to be drawn again.</summary>
        public void InvalidateSurface() => surfaceInvalidated?.Invoke(this, EventArgs.Empty);

        protected virtual void OnPaintSurface(SKPaintSurfaceEventArgs e) => PaintSurface?.Invoke(this, e);

        void ISKCanvasViewController.OnPaintSurface(SKPaintSurfaceEventArgs e) => OnPaintSurface(e);
    }

    /// <summary>
    /// Shows an SKCanvasView as a Mac SKCanvasView (made here unless a subclass set its own first):
    /// the element's InvalidateSurface makes the native view display, and its paint goes to the element.
    /// </summary>
    public class SKCanvasViewRenderer : ViewRenderer<SKCanvasView, SkiaSharp.Views.Mac.SKCanvasView>
    {
        protected override void OnElementChanged(ElementChangedEventArgs<SKCanvasView> e)
        {
            if (e.OldElement != null)
                ((ISKCanvasViewController)e.OldElement).SurfaceInvalidated -= OnSurfaceInvalidated;

            if (e.NewElement != null)
            {
                if (Control == null)
                {
                    var view = new SkiaSharp.Views.Mac.SKCanvasView();
                    view.PaintSurface += OnPaintSurface;
                    SetNativeControl(view);
                }
                ((ISKCanvasViewController)e.NewElement).SurfaceInvalidated += OnSurfaceInvalidated;
                Control.NeedsDisplay = true;
            }

            base.OnElementChanged(e);
        }

        void OnSurfaceInvalidated(object sender, EventArgs e) => Control?.SetNeedsDisplay();

        void OnPaintSurface(object sender, SkiaSharp.Views.Mac.SKPaintSurfaceEventArgs e) =>
            ((ISKCanvasViewController)Element)?.OnPaintSurface(new SKPaintSurfaceEventArgs(e.Surface, e.Info));

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (Element != null)
                    ((ISKCanvasViewController)Element).SurfaceInvalidated -= OnSurfaceInvalidated;
                if (Control != null)
                    Control.PaintSurface -= OnPaintSurface;
            }
            base.Dispose(disposing);
        }
    }

    public static class Extensions
    {
        public static SKColor ToSKColor(this Color color) =>
            new SKColor((byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255), (byte)(color.A * 255));
    }
}
