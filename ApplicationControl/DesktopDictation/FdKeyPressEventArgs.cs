/*
 * Carries one typed character to key-press handlers, which may set Handled after construction.
 */
namespace DesktopDictation
{
    using System;
    using System.Runtime.CompilerServices;

    public class FdKeyPressEventArgs : EventArgs
    {
        // Methods
        public FdKeyPressEventArgs(char keyChar)
        {
            this.KeyChar = keyChar;
        }

        // Properties
        public bool Handled { get; set; }

        public char KeyChar { get; set; }
    }
}
