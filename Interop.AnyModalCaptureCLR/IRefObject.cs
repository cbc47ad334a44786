/*
 * Base of most wrappers here: it exposes the wrapped object as an IntPtr and is hidden from COM.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop.AnyModalCaptureCLR
{
    [ComVisible(false)]
    public interface IRefObject : IDisposable
    {
        [ComVisible(false)]
        IntPtr GetObjectPtr();
    }
}
