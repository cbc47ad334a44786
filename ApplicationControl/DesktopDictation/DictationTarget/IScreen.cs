/*
 * Gives the system DPI for each axis and maps a window point to screen coordinates.
 */
using System.Drawing;

namespace DesktopDictation.DictationTarget
{
    public interface IScreen
    {
        double SystemDpiX { get; }

        double SystemDpiY { get; }

        Point ConvertToScreenCoordinates(IAppWindow appWindow, Point pt);
    }
}
