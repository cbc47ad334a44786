using System;
using ApplicationInterfaceLib.Core.Macros;
using SelsaLia.Core.UI.Pages.MacroEditor;
using Xamarin.Forms;

namespace SelsaLia.Core.UI
{
    /// <summary>
    /// Captures a mouse position for a mouse macro step over an overlay page.
    /// </summary>
    public interface IMouseCapture
    {
        event EventHandler<CoordinatesWindowPage> CoordinatesCaptured;

        void Start(CoordinatesWindowPage page, CoordinatesOrigin origin);

        /// <summary>
        /// Converts a point to coordinates relative to the given origin of a window of the given size.
        /// </summary>
        Point TranslateToRelativeCoords(CoordinatesOrigin origin, Size size, Point point);
    }
}
