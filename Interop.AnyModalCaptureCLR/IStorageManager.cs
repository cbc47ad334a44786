using System;
using System.Runtime.InteropServices;

namespace Interop.AnyModalCaptureCLR
{
    /// <summary>
    /// The native client's local storage (profiles, caches); handed to factories and managers.
    /// </summary>
    [ComVisible(true)]
    public interface IStorageManager : IRefObject, IDisposable
    {
    }
}
