/*
 * Declares the capture factory. construct builds an ICaptureProcessor from two ints, constructJob
 * wraps an IAction array in an ICaptureJob, and constructLocalStorageManager gives the
 * IJobStorageManager type that ICaptureProcessor.useJobStorageManager accepts. It also lists
 * playback and recording device names and opens encrypted WAV files as an IInputStream.
 */
namespace Interop.AnyModalCaptureCLR;

[System.Runtime.InteropServices.ComVisible(true)]
[System.Runtime.InteropServices.Guid("2C643CAF-EC67-4891-9B22-DEFA33022D90")]
public interface ICaptureFactory
{
    Interop.AnyModalCaptureCLR.ICaptureProcessor construct(int arg1, int arg2);
    Interop.AnyModalCaptureCLR.ICaptureJob constructJob(Interop.AnyModalCaptureCLR.IAction[] arg1);
    /// <summary>
    /// constructLocalStorageAction returns the LocalStorageAction type itself, unlike the other
    /// constructors, which return interfaces.
    /// </summary>
    Interop.AnyModalCaptureCLR.LocalStorageAction constructLocalStorageAction(string arg1, string arg2, string arg3, string arg4);
    Interop.AnyModalCaptureCLR.IJobStorageManager constructLocalStorageManager(string arg1, string arg2, string arg3);
    Interop.AnyModalCaptureCLR.IPatientInfo constructPatientInfo(string arg1, string arg2, string arg3, string arg4, string arg5, int arg6, string arg7, string arg8);
    string[] getAvailablePlaybackDevices();
    string[] getAvailableRecordingDevices();
    string getFullRecordingDeviceName(string arg1);
    Interop.AnyModalCaptureCLR.IInputStream getWavStreamForEncryptedWavFile(string arg1, string arg2, string arg3);
    bool isBluetoothDevice(string arg1);
}
