/*
 * Carries a rectangle's X, Y, Width and Height as doubles to COM callers; the constructor sets all
 * four, and the setters allow later changes.
 */
using System.Runtime.InteropServices;

namespace FDScriptingContract.Models
{
    [ComVisible(true)]
    public class BoundingRectangleWrapper
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }

        public BoundingRectangleWrapper(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }
    }
}
