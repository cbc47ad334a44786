using System.Drawing;
using DesktopDictation.DictationTarget;

namespace SelsaLia.macOS.Lib
{
    /// <summary>
    /// Macro coordinates are stored in points, and macOS posts events in points on every display,
    /// so no DPI scaling applies (1.0). Window-relative points are turned into screen points
    /// through the window's accessibility frame.
    /// </summary>
    public class MacScreen : IScreen
    {
        public double SystemDpiX => 1.0;

        public double SystemDpiY => 1.0;

        public Point ConvertToScreenCoordinates(IAppWindow appWindow, Point pt)
        {
            Rectangle frame = appWindow.GetDimensions();
            return new Point(frame.X + pt.X, frame.Y + pt.Y);
        }
    }
}
