using System;
using ApplicationControl.Core;

namespace SelsaLia.Core.ButtonMapping.HotKey
{
    /// <summary>
    /// The mapped hot key that was released.
    /// </summary>
    public class HotKeyUpEventArgs : EventArgs
    {
        public HotKeyUpEventArgs(VirtualKey virtualKey)
        {
            VirtualKey = virtualKey;
        }

        public VirtualKey VirtualKey { get; }
    }
}
