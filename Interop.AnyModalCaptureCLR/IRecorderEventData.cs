/*
 * Carries up to two input streams, with hasEditStream and hasWavStream reporting whether each one
 * is present.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop.AnyModalCaptureCLR
{
    [ComVisible(true)]
    [Guid("E0845C9A-2A4A-4AE1-AAE0-316012328D62")]
    public interface IRecorderEventData : IRefObject, IDisposable
    {
        IInputStream editStream { get; }
        IInputStream wavStream { get; }
        bool hasEditStream();
        bool hasWavStream();
    }
}
