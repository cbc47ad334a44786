using System.Drawing;

namespace WelreVan.Common.WindowsApi
{
    /// <summary>
    /// A rectangle as its edges, in the layout the Windows API uses, so it can be handed across
    /// process boundaries.
    /// </summary>
    public struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        public RECT(Rectangle rectangle)
        {
            Left = rectangle.Left;
            Top = rectangle.Top;
            Right = rectangle.Right;
            Bottom = rectangle.Bottom;
        }
    }
}
