using System;
using ApplicationControl.Core;

namespace SelsaLia.Core.ButtonMapping.HotKey
{
    /// <summary>
    /// The mapped hot key that was pressed, raised before HotKeyDownEventArgs for the same press.
    /// </summary>
    public class PreviewHotKeyDownEventArgs : EventArgs
    {
        public PreviewHotKeyDownEventArgs(VirtualKey virtualKey)
        {
            VirtualKey = virtualKey;
        }

        public VirtualKey VirtualKey { get; }
    }
}
