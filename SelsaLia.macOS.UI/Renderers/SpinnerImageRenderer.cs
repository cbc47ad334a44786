using System;
using System.ComponentModel;
using System.Threading.Tasks;
using SelsaLia.Core.UI.Element;
using SelsaLia.macOS.UI.Renderers;
using AppKit;
using CoreGraphics;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;

[assembly: ExportRenderer (typeof(SpinnerImage), typeof(SpinnerImageRenderer))]

namespace SelsaLia.macOS.UI.Renderers
{
	public class SpinnerImageRenderer : ViewRenderer<View, NSView>
	{
		private const int MaxNumSpinnerSprites = 12;
		private const int SpinnerWidth = 22;
		private const int SpinnerHeight = 27;
		private int _currSpriteIndex;
		private NSImageView _nsImageView;
		private int _spinGeneration;

		/// <summary>
		/// The async void handler awaits the spin loop. A later element change starts a new loop
		/// and ends the previous one; disposing the renderer ends it too.
		/// </summary>
		protected override async void OnElementChanged (ElementChangedEventArgs<View> e)
		{
			base.OnElementChanged (e);

			var nsView = new NSView (new CGRect (0, 0, SpinnerWidth, SpinnerHeight));
			_nsImageView = new NSImageView (new CGRect (0, 0, SpinnerWidth, SpinnerHeight));
			nsView.AddSubview (_nsImageView);
			SetNativeControl (nsView); 

			await SpinImage ();
		}

		protected override void OnElementPropertyChanged (object sender, PropertyChangedEventArgs e)
		{
			base.OnElementPropertyChanged (sender, e);
		}

		protected override void Dispose (bool disposing)
		{
			base.Dispose (disposing);
			// Counted after the base call, because its SetElement (null) runs OnElementChanged, which starts a loop.
			_spinGeneration++;
		}

		async Task SpinImage()
		{
			var generation = ++_spinGeneration;
			while (generation == _spinGeneration)
			{
				SpinImage (_currSpriteIndex);
				// Loops through sprite indexes 0 to 11 and changes frame every 100 ms.
				_currSpriteIndex = (_currSpriteIndex + 1) % MaxNumSpinnerSprites;
				await Task.Delay (100);
			}
		}

		void SpinImage(int spriteIndex)
		{
			var nsSpinnerImage = Element;
			// The sheet is loaded again for every frame. Sprites sit side by side, so frame 3
			// starts at x = 66.
			var spriteImage = new NSImage("spinner.png");
			var rectangle = new CGRect (spriteIndex * SpinnerWidth, 0, SpinnerWidth, SpinnerHeight);
			CGImage spriteFrame = spriteImage.CGImage.WithImageInRect (rectangle);
			_nsImageView.Image = new NSImage (spriteFrame, new CGSize (SpinnerWidth, SpinnerHeight));
		}
	}
}
