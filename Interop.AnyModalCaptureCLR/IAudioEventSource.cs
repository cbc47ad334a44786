/*
 * Declares the audio device side of a recognizer, which IAsyncRecognizer.getAudioEventSource
 * returns. It covers device choice, recording gain, playback, input level and SNR queries, and
 * selecting an IAudioConsumer, which audioRelay also exposes as a property. Its five events each
 * have an on-prefixed object twin.
 */
namespace Interop.AnyModalCaptureCLR;

[System.Runtime.InteropServices.ComVisible(true)]
[System.Runtime.InteropServices.Guid("CF4EFC25-0D23-46D3-824A-CF679CEE047E")]
public interface IAudioEventSource : IRefObject, System.IDisposable
{
    Interop.AnyModalCaptureCLR.IAudioConsumer audioRelay { get; }
    /// <summary>
    /// initialRecordingGain and restoreGain are read-only ints, while
    /// setRestoreGainWhenNotRecording takes a bool, so that setter and the restoreGain property do
    /// not carry the same value type.
    /// </summary>
    int initialRecordingGain { get; }
    string playbackDevice { get; set; }
    int restoreGain { get; }
    event Interop.AnyModalCaptureCLR.AudioAlertEventHandler audioAlert;
    object onAudioAlert { get; set; }
    event Interop.AnyModalCaptureCLR.AudioAvailableFromUnselectedMicrophoneEventHandler audioAvailableFromUnselectedMicrophone;
    object onAudioAvailableFromUnselectedMicrophone { get; set; }
    event Interop.AnyModalCaptureCLR.AudioDeviceChannelChangeEventHandler audioDeviceChannelChange;
    object onAudioDeviceChannelChange { get; set; }
    event Interop.AnyModalCaptureCLR.AudioLevelEventHandler audioLevel;
    object onAudioLevel { get; set; }
    event Interop.AnyModalCaptureCLR.DeviceStateChangedEventHandler deviceStateChanged;
    object onDeviceStateChanged { get; set; }
    /// <summary>
    /// arg1 is optional, so a call to deselectAudioConsumer() with no argument passes null.
    /// </summary>
    void deselectAudioConsumer(Interop.AnyModalCaptureCLR.IAudioConsumer arg1 = null);
    void endAggressiveGainAdjustment();
    float getCurrentSnr(string arg1);
    string getDeviceName();
    int getDeviceState();
    float getInputLevel();
    int getRecordingGain();
    /// <summary>
    /// requireAudioLevelEvents takes an int period and sits beside the audioLevel event and its
    /// onAudioLevel twin.
    /// </summary>
    void requireAudioLevelEvents(int period);
    void selectAudioConsumer(Interop.AnyModalCaptureCLR.IAudioConsumer arg1);
    void setRecordingDevice(string devName);
    void setRecordingGain(int gain);
    void setRestoreGainWhenNotRecording(bool restoreGain);
    void startAggressiveGainAdjustment();
    void startPlayback(Interop.AnyModalCaptureCLR.ISampleStream arg1);
    void stopMonitoringSnrsForAllDevices();
    void stopPlayback();
    /// <summary>
    /// setState and signalEvent share one argument shape: a name, a long time, the calling
    /// function's name and an int resultId.
    /// </summary>
    void setState(string stateName, long stateStartTime, string callingFuncName, int resultId);
    void signalEvent(string eventName, long eventTime, string callingFuncName, int resultId);
}
