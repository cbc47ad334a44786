/*
 * Borderless, status-level window with a clear background that also holds a coordinate origin and
 * a mouse point for its users to set.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using ApplicationInterfaceLib.Core.Macros;
using Xamarin.Forms;

namespace SelsaLia.macOS.UI.Controls
{
	public class DottedWindow : NSWindow
	{
		public DottedWindow()
		{
			StyleMask = NSWindowStyle.Borderless;
			IsOpaque = true;
			Level = NSWindowLevel.Status;
			BackgroundColor = NSColor.Clear;
		}

		public CoordinatesOrigin CoordinatesOrigin { get; set; }

		public Point MousePoint { get; set; }
	}
}
