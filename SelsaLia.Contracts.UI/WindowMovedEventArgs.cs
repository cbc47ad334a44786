/*
 * Event data pairing a window's position frame with the screen's dimensions.
 */
using System;

namespace SelsaLia.Contracts.UI
{
    public class WindowMovedEventArgs : EventArgs
    {
        public WindowMovedEventArgs(){        }

        public IFrame WindowPosition { get; set; }
        public IFrame ScreenDimensions { get; set; }
    }
}
