/*
 * Key and mouse event delegates, plus mouse-button flags that can be combined.
 */
using System;

namespace DesktopDictation
{
    public delegate void FdKeyPressEventHandler(object sender, FdKeyPressEventArgs e);

    [Flags]
    public enum FdMouseButtons
    {
        None = 0,
        /// <summary>
        /// Each button is a single bit, from 1&lt;&lt;20 through 1&lt;&lt;24, so buttons combine
        /// with bitwise OR.
        /// </summary>
        Left = 1048576,
        Right = 2097152,
        Middle = 4194304,
        XButton1 = 8388608,
        XButton2 = 16777216
    }

    public delegate void FdMouseEventHandler(object sender, FdMouseEventArgs e);
}
