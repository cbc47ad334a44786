/*
 * Declares the COM-visible consumer end of an audio relay link. It connects to a relay server by
 * address and port, by URI, or to a virtual channel. It then selects devices, suspends, pauses or
 * resumes recording, and exchanges string messages. Replies and notifications arrive through
 * eighteen delegate events, none of which has an on-prefixed object twin as the recognizer events
 * do. IAsyncRecognizer.addAudioConsumer and IAudioEventSource.selectAudioConsumer both accept this
 * type.
 */
namespace Interop.AnyModalCaptureCLR;

[System.Runtime.InteropServices.ComVisible(true)]
[System.Runtime.InteropServices.Guid("86C9EFC8-33EE-4303-9A05-14E5EE57F881")]
public interface IAudioConsumer : IRefObject, System.IDisposable
{
    string[] audioRelayKeys { get; }
    string channel { get; }
    string pairedRecordingDeviceName { get; }
    string status { get; }
    event Interop.AnyModalCaptureCLR.AudioAvailableFromUnselectedDeviceEventHandler audioAvailableFromUnselectedDevice;
    event Interop.AnyModalCaptureCLR.ConfigurationRequestEventHandler configurationRequest;
    event Interop.AnyModalCaptureCLR.DeviceButtonPressedEventHandler deviceButtonPressed;
    event Interop.AnyModalCaptureCLR.DeviceConnectedEventHandler deviceConnected;
    event Interop.AnyModalCaptureCLR.DeviceDisconnectedEventHandler deviceDisconnected;
    event Interop.AnyModalCaptureCLR.LogRemoteMessageEventHandler logRemoteMessage;
    event Interop.AnyModalCaptureCLR.CustomConsumerMessageReceivedEventHandler customMessageReceived;
    event Interop.AnyModalCaptureCLR.RecordingGroupChangeRequestEventHandler recordingGroupChangeRequest;
    event Interop.AnyModalCaptureCLR.RecordingTriggersRequestEventHandler recordingTriggersRequest;
    event Interop.AnyModalCaptureCLR.RegisterAudioProducerEventHandler registerAudioProducer;
    event Interop.AnyModalCaptureCLR.ResponseToConnectedDeviceListRequestEventHandler responseToConnectedDeviceListRequest;
    event Interop.AnyModalCaptureCLR.ResponseToConnectedDeviceVuDataRequestEventHandler responseToConnectedDeviceVuDataRequest;
    event Interop.AnyModalCaptureCLR.UnregisterAudioProducerEventHandler unregisterAudioProducer;
    event Interop.AnyModalCaptureCLR.RemoteVadLoadStateChangeEventHandler remoteVadLoadStateChange;
    event Interop.AnyModalCaptureCLR.MicrophoneRecordingStateChangedEventHandler microphoneRecordingStateChanged;
    event Interop.AnyModalCaptureCLR.WakeWordVadLoadErrorHandler wakeWordVadLoadError;
    event Interop.AnyModalCaptureCLR.ProducerChannelMismatchErrorHandler producerChannelMismatchError;
    event Interop.AnyModalCaptureCLR.ApplicationModeChangedHandler applicationModeChanged;
    void cancelAudioProcessing(string arg1);
    /// <summary>
    /// The two relay connection methods share authorId, loginName and caCertificateFile. The first
    /// spells out a server address, a server port and a localPort, while the second packs the
    /// endpoint into one uri string.
    /// </summary>
    void connectToAudioRelayServer(string authorId, string loginName, string relayServerAddress, int relayServerPort, int localPort, string caCertificateFile);
    void connectToAudioRelayServerViaUri(string authorId, string loginName, string uri, string caCertificateFile);
    void connectToVirtualChannel(string arg1, string arg2);
    void disconnect();
    string getAudioRelayInfoByKey(string arg1);
    bool isConnected();
    /// <summary>
    /// isLastSentSecretUnique returns an int rather than a bool.
    /// </summary>
    int isLastSentSecretUnique(string arg1);
    bool isRecording();
    void pauseRecording();
    void processAudioStream();
    /// <summary>
    /// requestConnectedDeviceList and requestConnectedDeviceVuData return nothing. The
    /// responseToConnectedDeviceListRequest and responseToConnectedDeviceVuDataRequest events above
    /// share their names, as do the producer's respondTo methods.
    /// </summary>
    void requestConnectedDeviceList(string arg1);
    void requestConnectedDeviceVuData(string arg1);
    /// <summary>
    /// respondToConfigurationRequest and respondToRecordingTriggersRequest take string replies
    /// whose names match the configurationRequest and recordingTriggersRequest events above.
    /// </summary>
    void respondToConfigurationRequest(string arg1);
    void sendCustomMessage(string arg1);
    void respondToRecordingTriggersRequest(string arg1);
    /// <summary>
    /// resume, resumeAmbientRecording, suspend and pauseRecording are separate calls with no
    /// arguments, and isRecording and isConnected are the only bool state queries here.
    /// </summary>
    void resume();
    void resumeAmbientRecording();
    void selectRecordingDevice(string arg1);
    void sendSecretForInitialPairing(string arg1);
    void suspend();
    /// <summary>
    /// getRemoteVadLoadState returns an int, and remoteVadLoadStateChange is the event with the
    /// matching name.
    /// </summary>
    int getRemoteVadLoadState();
}
