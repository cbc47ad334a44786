// Stand-in for Xamarin.Forms.Platform.macOS (macOS host): the base of the platform effects, written from its callers.
using AppKit;

namespace Xamarin.Forms.Platform.MacOS
{
    /// <summary>
    /// An effect on the macOS host: Container is the view of the element's renderer, Control the
    /// native control it shows (the same view when it has none). Renderers set both before OnAttached.
    /// </summary>
    public abstract class PlatformEffect : PlatformEffect<NSView, NSView>
    {
    }
}
