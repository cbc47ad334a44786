/*
 * Carries a virtual key through a key event, with Handled and SuppressKeyPress left for handlers
 * to set; the FdKey constructor wraps the key in a VirtualKey.
 */
using System;
using ApplicationInterfaceLib.Core;

namespace ApplicationControl.Core
{
    public class FdKeyEventArgs : EventArgs
    {
        public VirtualKey VirtualKey { get; set; }
        public bool Handled { get; set; }
        public bool SuppressKeyPress { get; set; }

        public FdKeyEventArgs(FdKey key)
            : this(new VirtualKey(key))
        {
            
        }

        public FdKeyEventArgs(VirtualKey virtualKey)
        {
            VirtualKey = virtualKey;
        }
    }
}
