/*
 * Plays a 16-frame spinner by cutting 24x24 frames from a horizontal strip in spinner.png and
 * showing one every 100 ms in an image view. OnElementChanged builds the native view and starts
 * the loop. The loop ends when the renderer is disposed or the element is cleared, and _spinning
 * keeps a later element change from starting a second loop.
 */
using AppKit;
using CoreGraphics;
using SelsaLia.Core.UI.Element;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;

namespace SelsaLia.macOS.UI.Renderers
{
    public class SpinnerImageRenderer : ViewRenderer<View, NSView>
    {
        const int MaxNumSpinnerSprites = 16;
        const int SpinnerWidth = 24;
        const int SpinnerHeight = 24;
        
        int _currSpriteIndex;
        NSImageView _nsImageView;
        bool _spinning;
        bool _disposed;

        /// <summary>
        /// async void: the awaited loop keeps running after the handler first returns to its
        /// caller.
        /// </summary>
        protected override async void OnElementChanged(ElementChangedEventArgs<View> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement == null)
                return;

            var view = new NSView(new CGRect(new CGPoint(0, 0), new CGSize(SpinnerWidth, SpinnerHeight)));

            _nsImageView = new NSImageView(new CoreGraphics.CGRect(0, 0, SpinnerWidth, SpinnerHeight)
            );

            view.AddSubview(_nsImageView);
            SetNativeControl(view);

            // The loop below runs until the element is cleared or the renderer is disposed.
            if (_spinning)
                return;
            await SpinImage();
        }

        protected override void Dispose(bool disposing)
        {
            // Only sets the flag; the running loop sees it at its next check, within about 100 ms,
            // and exits.
            _disposed = true;
            base.Dispose(disposing);
        }


        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
        }

        async Task SpinImage()
        {
            _spinning = true;
            while (!_disposed && Element != null)
            {
                SpinImage(_currSpriteIndex);
                // Wraps after the last frame: index 15 goes back to 0.
                _currSpriteIndex = (_currSpriteIndex + 1) % MaxNumSpinnerSprites;
                await Task.Delay(100);
            }
            _spinning = false;
        }

        void SpinImage(int spriteIndex)
        {
            // The strip image is loaded again for every frame.
            var img = new NSImage("spinner.png").CGImage;
            // Frame n starts at x = n * 24; frame 3 covers x 72 to 96 of the strip.
            var rect = new CGRect(spriteIndex * SpinnerWidth, 0, SpinnerWidth, SpinnerHeight);
            var img2 = img.WithImageInRect(rect);
            _nsImageView.Image = new NSImage(img2, new CoreGraphics.CGSize(SpinnerWidth, SpinnerHeight));
        }
    }
}
