/*
 * Converts a CGRect to an integer System.Drawing Rectangle, moving Y down by the height; for
 * example, Y 20 with height 50 gives Y 70.
 */
using SelsaLia.macOS.Lib.UI;
using CoreGraphics;

using System.Drawing;

namespace SelsaLia.macOS.Lib.UI
{
	public static class ScreenCoordinateHelper
	{
		public static Rectangle ToWindowsRectangle(this CGRect rect)
		{
			return new Rectangle((int)rect.X, (int)rect.Y + (int)rect.Height, (int)rect.Width, (int)rect.Height);
		}
	}
}
