/*
 * Declares the COM-visible producer end of an audio relay link, the counterpart of IAudioConsumer.
 * It connects by address and port, by URI or to a virtual channel, records from a local device
 * with gain control, and replies to requests with strings. Its read-only properties report
 * identity, channel, transmission lag, levels and microphone state, while recordingDevice,
 * recordingGain and currentRecordingGroup can be set. Twenty-seven delegate events cover audio
 * alerts, incoming requests and notifications, and status changes, with no on-prefixed object
 * twins.
 */
namespace Interop.AnyModalCaptureCLR;

[System.Runtime.InteropServices.ComVisible(true)]
[System.Runtime.InteropServices.Guid("F5842353-82A6-49D0-A508-49ECDA038B6F")]
public interface IAudioProducer : IRefObject, System.IDisposable
{
    /// <summary>
    /// applicationMode, microphoneRecordingState and getNtpStatus use their own types,
    /// ProducerApplicationMode, RecordingState and NtpStatus, rather than ints or strings.
    /// </summary>
    Interop.AnyModalCaptureCLR.ProducerApplicationMode applicationMode { get; }
    string authorId { get; }
    string channel { get; }
    string currentRecordingGroup { get; set; }
    int currentTransmissionLagInMs { get; }
    string loginName { get; }
    float lpower { get; }
    float conversationLpower { get; }
    Interop.AnyModalCaptureCLR.RecordingState microphoneRecordingState { get; }
    string recordingDevice { get; set; }
    int recordingGain { get; set; }
    string status { get; }
    /// <summary>
    /// Five of the nine audioAlert events repeat the names of IAudioEventSource's events after the
    /// prefix. The other four name a diagnostic audio stream, silence detected, speech detected and
    /// speech ended.
    /// </summary>
    event Interop.AnyModalCaptureCLR.AudioAlertAddDiagnosticAudioStreamEventHandler audioAlertAddDiagnosticAudioStream;
    event Interop.AnyModalCaptureCLR.AudioAlertAudioAlertEventHandler audioAlertAudioAlert;
    event Interop.AnyModalCaptureCLR.AudioAlertAudioAvailableFromUnselectedMicrophoneEventHandler audioAlertAudioAvailableFromUnselectedMicrophone;
    event Interop.AnyModalCaptureCLR.AudioAlertAudioDeviceChannelChangeEventHandler audioAlertAudioDeviceChannelChange;
    event Interop.AnyModalCaptureCLR.AudioAlertAudioLevelEventHandler audioAlertAudioLevel;
    event Interop.AnyModalCaptureCLR.AudioAlertDeviceStateChangedEventHandler audioAlertDeviceStateChanged;
    event Interop.AnyModalCaptureCLR.AudioAlertSilenceDetectedEventHandler audioAlertSilenceDetected;
    event Interop.AnyModalCaptureCLR.AudioAlertSpeechDetectedEventHandler audioAlertSpeechDetected;
    event Interop.AnyModalCaptureCLR.AudioAlertSpeechEndedEventHandler audioAlertSpeechEnded;
    event Interop.AnyModalCaptureCLR.CancelAudioProcessingEventHandler cancelAudioProcessing;
    /// <summary>
    /// connectedDeviceListRequest and connectedDeviceVuDataRequest pair by name with
    /// respondToConnectedDeviceListRequest and respondToConnectedDeviceVuDataRequest below, which
    /// carry the same names as the consumer's response events.
    /// </summary>
    event Interop.AnyModalCaptureCLR.ConnectedDeviceListRequestEventHandler connectedDeviceListRequest;
    event Interop.AnyModalCaptureCLR.ConnectedDeviceVuDataRequestEventHandler connectedDeviceVuDataRequest;
    event Interop.AnyModalCaptureCLR.CustomProducerMessageReceivedEventHandler customMessageReceived;
    event Interop.AnyModalCaptureCLR.RecordingDeviceSelectionRequestEventHandler recordingDeviceSelectionRequest;
    event Interop.AnyModalCaptureCLR.RegisterAudioConsumerEventHandler registerAudioConsumer;
    event Interop.AnyModalCaptureCLR.PairedConsumerChangedEventHandler pairedConsumerChanged;
    event Interop.AnyModalCaptureCLR.ResponseToConfigurationRequestEventHandler responseToConfigurationRequest;
    event Interop.AnyModalCaptureCLR.ResponseToRecordingTriggersRequestEventHandler responseToRecordingTriggersRequest;
    event Interop.AnyModalCaptureCLR.StartRecordingRequestNotificationEventHandler startRecordingRequestNotification;
    event Interop.AnyModalCaptureCLR.StopRecordingRequestNotificationEventHandler stopRecordingRequestNotification;
    event Interop.AnyModalCaptureCLR.TagAudioAsForegroundSpeechRequestNotificationEventHandler tagAudioAsForegroundSpeechRequestNotification;
    event Interop.AnyModalCaptureCLR.UnregisterAudioConsumerEventHandler unregisterAudioConsumer;
    event Interop.AnyModalCaptureCLR.LocalVadLoadStateChangeProducerEventHandler localVadLoadStateChange;
    event Interop.AnyModalCaptureCLR.NtpStatusChangeEventHandler ntpStatusChange;
    event Interop.AnyModalCaptureCLR.UpdateRecognizerInfoEventHandler updateRecognizerInfo;
    event Interop.AnyModalCaptureCLR.WakeWordVadLoadErrorEventHandler wakeWordVadLoadError;
    event Interop.AnyModalCaptureCLR.ApplicationModeChangedEventHandler applicationModeChanged;
    /// <summary>
    /// connect and connectViaUri share certificateFile, authorId, loginName, publishedDeviceName,
    /// localRecordingDeviceName and channel. connect takes an address and a port where
    /// connectViaUri takes a single uri.
    /// </summary>
    void connect(string address, int port, string certificateFile, string authorId, string loginName, string publishedDeviceName, string localRecordingDeviceName, string channel);
    void connectViaUri(string uri, string certificateFile, string authorId, string loginName, string publishedDeviceName, string localRecordingDeviceName, string channel);
    /// <summary>
    /// connectToVirtualChannel here takes five strings and an int, unlike the consumer version,
    /// which takes two strings.
    /// </summary>
    void connectToVirtualChannel(string arg1, string arg2, string arg3, string arg4, string arg5, int arg6);
    void disconnect();
    void endAggressiveGainAdjustment();
    long getAudioConsumerTimeMs();
    int getAudioConsumerInterfaceVersion();
    Interop.AnyModalCaptureCLR.NtpStatus getNtpStatus();
    string getRecognizerInfoJson();
    string getAudioRelayInfoByIndex(int arg1);
    bool isConnected();
    bool isPaired();
    bool isRecording();
    void setStorageManagerPath(string storageManagerPath);
    /// <summary>
    /// loadVad returns nothing, so any result has to reach the caller some other way, such as the
    /// localVadLoadStateChange or wakeWordVadLoadError events.
    /// </summary>
    void loadVad(int vadType, string parameters);
    void logRemoteMessage(string arg1);
    void ping();
    void requestAuthorIdForInitialPairing(string arg1);
    void requestConfiguration(string arg1);
    void requestRecordingTriggers(string arg1);
    void respondToConnectedDeviceListRequest(string arg1);
    void respondToConnectedDeviceVuDataRequest(string arg1);
    void resumeRecording();
    void resumeAmbientRecording();
    void sendCustomMessage(string arg1);
    /// <summary>
    /// setCompressionParameters takes quality and complexity as separate ints, and this declaration
    /// places no range on either.
    /// </summary>
    void setCompressionParameters(int quality, int complexity);
    void signalDeviceButtonPress(string arg1);
    void signalDeviceConnected(string arg1);
    void signalDeviceDisconnected(string arg1);
    void startAggressiveGainAdjustment();
    void suspendRecording();
    /// <summary>
    /// updateAudioProducerInfo takes the same loginName, publishedDeviceName and
    /// localRecordingDeviceName strings that connect and connectViaUri take.
    /// </summary>
    void updateAudioProducerInfo(string loginName, string publishedDeviceName, string localRecordingDeviceName);
}
