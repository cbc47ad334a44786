/*
 * An IAction that also exposes two read-only file path strings, esFilePath and wavFilePath.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop.AnyModalCaptureCLR
{
    [ComVisible(true)]
    [Guid("75B6A4AE-5663-4F8C-95E0-E509781E1D17")]
    public interface ILocalStorageAction : IAction, IRefObject, IDisposable
    {
        string esFilePath { get; }
        string wavFilePath { get; }
    }
}
