using System;
using SelsaLia.macOS.Lib;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;
using AppKit;
using CoreGraphics;

namespace SelsaLia.macOS.Lib.UI
{
	public static class ScreenHelper
	{
		/// <summary>
		/// Flips Y from the top-left origin of the menu-bar screen to Cocoa's bottom-left origin;
		/// X, Width and Height are unchanged.
		/// </summary>
		public static Rectangle CocoaPointFromCarbonPoint(CGRect rect)
		{
			return new Rectangle((double)rect.X, MenuScreenHeight() - (double)rect.Y - (double)rect.Height, (double)rect.Width, (double)rect.Height);
		}

		static float MenuScreenHeight() {
			// Finds the screen whose frame contains the origin and returns that frame's top edge.
			NSScreen screen = ScreenWithPoint(Point.Zero);
			nfloat? maxY = screen?.Frame.GetMaxY();
			return (float)maxY.Value;
		}


		/// <summary>
		/// Returns the first screen whose frame contains the point, or null if none does.
		/// </summary>
		static NSScreen ScreenWithPoint(Point point) {
			foreach (NSScreen screen in NSScreen.Screens) {
				if (screen.Frame.ToRectangle().Contains(point)) {
					return screen;
				}
			}
			return null;
		}
	}
}
