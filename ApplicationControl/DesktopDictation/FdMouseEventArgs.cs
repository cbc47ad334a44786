using System;

namespace DesktopDictation
{
    /// <summary>
    /// A mouse event seen by the input hook.
    /// </summary>
    public class FdMouseEventArgs : EventArgs
    {
    }
}
