using System;

namespace WelreVan.Common.WindowsApi
{
    /// <summary>
    /// The active, focused and capturing windows of a GUI thread and its caret, in the layout the
    /// Windows API uses.
    /// </summary>
    public struct GUITHREADINFO
    {
        public int cbSize;
        public int flags;
        public IntPtr hwndActive;
        public IntPtr hwndFocus;
        public IntPtr hwndCapture;
        public IntPtr hwndMenuOwner;
        public IntPtr hwndMoveSize;
        public IntPtr hwndCaret;
        public RECT rcCaret;
    }
}
