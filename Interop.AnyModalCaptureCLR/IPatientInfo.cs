/*
 * Read-only record of eight fields: seven strings, and gender as an int whose values this
 * interface does not define.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop.AnyModalCaptureCLR
{
    [ComVisible(true)]
    [Guid("E79910AE-2B27-4141-AF86-8CFF67742249")]
    public interface IPatientInfo : IRefObject, IDisposable
    {
        string dOB { get; }
        string firstName { get; }
        int gender { get; }
        string lastName { get; }
        string middleName { get; }
        string mRN { get; }
        string patientId { get; }
        string title { get; }
    }
}
