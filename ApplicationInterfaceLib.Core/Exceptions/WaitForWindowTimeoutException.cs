/*
 * Declares a COM-visible, serializable timeout exception that adds nothing to TimeoutException.
 */
using System;
using System.Runtime.InteropServices;

namespace ApplicationInterfaceLib.Core.Exceptions
{
    [ComVisible(true)]
    [Serializable]
    public class WaitForWindowTimeoutException : TimeoutException
    {
        public WaitForWindowTimeoutException() { }
    }
}
