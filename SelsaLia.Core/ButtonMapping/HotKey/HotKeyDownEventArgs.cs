using System;
using ApplicationControl.Core;

namespace SelsaLia.Core.ButtonMapping.HotKey
{
    /// <summary>
    /// The mapped hot key that was pressed.
    /// </summary>
    public class HotKeyDownEventArgs : EventArgs
    {
        public HotKeyDownEventArgs(VirtualKey virtualKey)
        {
            VirtualKey = virtualKey;
        }

        public VirtualKey VirtualKey { get; }
    }
}
