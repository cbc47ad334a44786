// Stand-in for the speech engine's audio consumer (constructAudioConsumer), the receiving end of
// remote audio: a phone (the mobile app) or a remote desktop's producer reaches it through the audio
// relay server or a virtual channel. The relay server and the phone are hosts that are not rebuilt:
// the consumer keeps what the program gives it (where it connects, the pairing secret, the selected
// device) and reports its state, with no producer ever connected, so its device list is empty.
// What nothing in the program calls reports that the engine is not available.
namespace Interop.AnyModalCaptureCLR
{
    public class AudioRelayConsumer : IAudioConsumer
    {
        // The device list as ConnectedRecordingDeviceList (RemoteHidMessageData) reads it: no devices.
        private const string NoDevices = "{\"ConnectedRecordingDevices\":[],\"DevicesHidInfo\":[]}";

        private bool _connected;

        internal AudioRelayConsumer(string channel)
        {
            this.channel = channel;
        }

        public string channel { get; }

        /// <summary>Where the consumer connected: the relay server's address and port, or the virtual channel.</summary>
        public string Connection { get; private set; }

        /// <summary>The secret last sent for pairing a phone.</summary>
        public string PairingSecret { get; private set; }

        public string SelectedRecordingDevice { get; private set; }

        public event AudioAvailableFromUnselectedDeviceEventHandler audioAvailableFromUnselectedDevice;
        public event ConfigurationRequestEventHandler configurationRequest;
        public event DeviceButtonPressedEventHandler deviceButtonPressed;
        public event DeviceConnectedEventHandler deviceConnected;
        public event DeviceDisconnectedEventHandler deviceDisconnected;
        public event LogRemoteMessageEventHandler logRemoteMessage;
        public event CustomConsumerMessageReceivedEventHandler customMessageReceived;
        public event RecordingGroupChangeRequestEventHandler recordingGroupChangeRequest;
        public event RecordingTriggersRequestEventHandler recordingTriggersRequest;
        public event RegisterAudioProducerEventHandler registerAudioProducer;
        public event ResponseToConnectedDeviceListRequestEventHandler responseToConnectedDeviceListRequest;
        public event ResponseToConnectedDeviceVuDataRequestEventHandler responseToConnectedDeviceVuDataRequest;
        public event UnregisterAudioProducerEventHandler unregisterAudioProducer;
        public event RemoteVadLoadStateChangeEventHandler remoteVadLoadStateChange;
        public event MicrophoneRecordingStateChangedEventHandler microphoneRecordingStateChanged;
        public event WakeWordVadLoadErrorHandler wakeWordVadLoadError;
        public event ProducerChannelMismatchErrorHandler producerChannelMismatchError;
        public event ApplicationModeChangedHandler applicationModeChanged;

        public void connectToAudioRelayServer(string authorId, string loginName, string relayServerAddress, int relayServerPort, int localPort, string caCertificateFile)
        {
            Connect($"{relayServerAddress}:{relayServerPort}");
        }

        public void connectToVirtualChannel(string arg1, string arg2)
        {
            Connect(arg1);
        }

        private void Connect(string connection)
        {
            Connection = connection;
            _connected = true;
        }

        public void disconnect()
        {
            _connected = false;
        }

        public bool isConnected()
        {
            return _connected;
        }

        /// <summary>The answer comes at once: no producer, no devices.</summary>
        public void requestConnectedDeviceList(string arg1)
        {
            responseToConnectedDeviceListRequest?.Invoke(this, NoDevices);
        }

        public void sendSecretForInitialPairing(string arg1)
        {
            PairingSecret = arg1;
        }

        public void selectRecordingDevice(string arg1)
        {
            SelectedRecordingDevice = arg1;
        }

        public System.IntPtr GetObjectPtr() => System.IntPtr.Zero;

        public void Dispose()
        {
            _connected = false;
        }

        public string status => throw EngineStandIn.Unavailable();
        public string pairedRecordingDeviceName => throw EngineStandIn.Unavailable();
        public string[] audioRelayKeys => throw EngineStandIn.Unavailable();
        public void connectToAudioRelayServerViaUri(string authorId, string loginName, string uri, string caCertificateFile) => throw EngineStandIn.Unavailable();
        public void cancelAudioProcessing(string arg1) => throw EngineStandIn.Unavailable();
        public string getAudioRelayInfoByKey(string arg1) => throw EngineStandIn.Unavailable();
        public int isLastSentSecretUnique(string arg1) => throw EngineStandIn.Unavailable();
        public bool isRecording() => throw EngineStandIn.Unavailable();
        public void pauseRecording() => throw EngineStandIn.Unavailable();
        public void processAudioStream() => throw EngineStandIn.Unavailable();
        public void requestConnectedDeviceVuData(string arg1) => throw EngineStandIn.Unavailable();
        public void respondToConfigurationRequest(string arg1) => throw EngineStandIn.Unavailable();
        public void sendCustomMessage(string arg1) => throw EngineStandIn.Unavailable();
        public void respondToRecordingTriggersRequest(string arg1) => throw EngineStandIn.Unavailable();
        public void resume() => throw EngineStandIn.Unavailable();
        public void resumeAmbientRecording() => throw EngineStandIn.Unavailable();
        public void suspend() => throw EngineStandIn.Unavailable();
        public int getRemoteVadLoadState() => throw EngineStandIn.Unavailable();
    }
}
