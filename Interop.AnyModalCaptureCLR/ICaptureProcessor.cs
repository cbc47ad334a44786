/*
 * Declares the processor that drives capture jobs. currentJob can be read or replaced, and jobs
 * are continued, interrupted, abandoned, recovered, or loaded from a file or stream.
 * saveJobEditPoint and both interrupt methods return an ICaptureJob. A storage manager is attached
 * through useJobStorageManager, either alone or with an extra bool in the second overload.
 */
namespace Interop.AnyModalCaptureCLR;

[System.Runtime.InteropServices.ComVisible(true)]
[System.Runtime.InteropServices.Guid("E7B08ED0-060E-40D2-BF21-3F8FFBC1B6CB")]
public interface ICaptureProcessor : IRefObject, System.IDisposable
{
    Interop.AnyModalCaptureCLR.ICaptureJob currentJob { get; set; }
    Interop.AnyModalCaptureCLR.ICaptureRecorder recorder { get; }
    void abandonJob();
    void abort();
    void continueJob(Interop.AnyModalCaptureCLR.ICaptureJob arg1);
    Interop.AnyModalCaptureCLR.ICaptureJob interruptJob();
    Interop.AnyModalCaptureCLR.ICaptureJob interruptJobWithEdits(bool arg1);
    /// <summary>
    /// loadJobFromFile takes two bools and loadJobFromStream takes one, and both return an int.
    /// </summary>
    int loadJobFromFile(Interop.AnyModalCaptureCLR.ICaptureJob arg1, string arg2, bool arg3, bool arg4);
    int loadJobFromStream(Interop.AnyModalCaptureCLR.ICaptureJob arg1, Interop.AnyModalCaptureCLR.IInputStream arg2, bool arg3);
    void recoverJob(Interop.AnyModalCaptureCLR.ICaptureJob arg1);
    Interop.AnyModalCaptureCLR.ICaptureJob saveJobEditPoint();
    void useJobStorageManager(Interop.AnyModalCaptureCLR.IJobStorageManager arg1);
    void useJobStorageManager(Interop.AnyModalCaptureCLR.IJobStorageManager arg1, bool arg2);
}
