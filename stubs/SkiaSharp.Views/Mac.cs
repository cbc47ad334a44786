// Stand-in for SkiaSharp.Views (SkiaSharp.Views.Mac on the macOS host): a view that Skia draws into,
// written from its callers.
using System;
using AppKit;
using CoreGraphics;

namespace SkiaSharp.Views.Mac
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

    /// <summary>
    /// A view with a Skia surface of its size (one pixel a point). When it is asked to display
    /// (NeedsDisplay, a new size, DrawRect), it clears the surface on the main loop and raises
    /// PaintSurface for the drawing.
    /// </summary>
    public class SKCanvasView : NSView
    {
        SKSurface surface;
        SKImageInfo surfaceInfo;
        bool paintQueued;

        public SKCanvasView()
        {
        }

        public SKCanvasView(CGRect frame) : base(frame)
        {
        }

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        /// <summary>The size of the surface drawn on, in pixels.</summary>
        public SKSize CanvasSize => new SKSize(surfaceInfo.Width, surfaceInfo.Height);

        public override bool NeedsDisplay
        {
            get => base.NeedsDisplay;
            set
            {
                base.NeedsDisplay = value;
                if (value && !paintQueued)
                {
                    paintQueued = true;
                    BeginInvokeOnMainThread(() =>
                    {
                        paintQueued = false;
                        if (base.NeedsDisplay)
                            DrawRect(Bounds);
                    });
                }
            }
        }

        public override void SetFrameSize(CGSize newSize)
        {
            var resized = newSize != Frame.Size;
            base.SetFrameSize(newSize);
            if (resized)
                NeedsDisplay = true;
        }

        public override void DrawRect(CGRect dirtyRect)
        {
            base.NeedsDisplay = false;
            var width = (int)Math.Ceiling((double)Bounds.Width);
            var height = (int)Math.Ceiling((double)Bounds.Height);
            if (width <= 0 || height <= 0)
                return;

            var info = new SKImageInfo(width, height, SKImageInfo.PlatformColorType, SKAlphaType.Premul);
            if (surface == null || surfaceInfo.Width != width || surfaceInfo.Height != height)
            {
                surface?.Dispose();
                surface = SKSurface.Create(info);
                surfaceInfo = info;
            }

            surface.Canvas.Clear(SKColors.Transparent);
            OnPaintSurface(new SKPaintSurfaceEventArgs(surface, info));
            surface.Canvas.Flush();
        }

        protected virtual void OnPaintSurface(SKPaintSurfaceEventArgs e) => PaintSurface?.Invoke(this, e);

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                surface?.Dispose();
                surface = null;
            }
            base.Dispose(disposing);
        }
    }
}
