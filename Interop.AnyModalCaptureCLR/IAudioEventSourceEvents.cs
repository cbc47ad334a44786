/*
 * Declares the dispatch-only sink for IAudioEventSource, with one method per event of the same
 * name, numbered by DispId 1 to 5, and each method receives the source first.
 */
namespace Interop.AnyModalCaptureCLR;

[System.Runtime.InteropServices.ComVisible(true)]
[System.Runtime.InteropServices.Guid("2F50A852-4252-4f78-9075-CFEB3283E8BF")]
[System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
public interface IAudioEventSourceEvents
{
    [System.Runtime.InteropServices.DispId(1)]
    void audioAlert(Interop.AnyModalCaptureCLR.IAudioEventSource source, int alert);
    [System.Runtime.InteropServices.DispId(2)]
    void audioAvailableFromUnselectedMicrophone(Interop.AnyModalCaptureCLR.IAudioEventSource source, string unselectedMicrophoneDeviceName);
    [System.Runtime.InteropServices.DispId(3)]
    void audioDeviceChannelChange(Interop.AnyModalCaptureCLR.IAudioEventSource source, string deviceName, string newDeviceChannelName);
    /// <summary>
    /// audioLevel carries a float and deviceStateChanged an int, the same types that getInputLevel
    /// and getDeviceState return on the source.
    /// </summary>
    [System.Runtime.InteropServices.DispId(4)]
    void audioLevel(Interop.AnyModalCaptureCLR.IAudioEventSource source, float value);
    [System.Runtime.InteropServices.DispId(5)]
    void deviceStateChanged(Interop.AnyModalCaptureCLR.IAudioEventSource source, int value);
}
