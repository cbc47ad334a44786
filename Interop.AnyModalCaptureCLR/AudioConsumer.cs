/*
 * Wraps a native audio-consumer object from the AnyModalCaptureCLR library so that managed and COM
 * callers can subscribe to its notifications and call its operations. Each event keeps a typed
 * managed handler list and a Cdecl delegate field. The first subscriber registers that delegate
 * with the native object, the last unsubscriber unregisters it, and every add or remove runs under
 * one shared lock. Native notifications arrive as UTF-8 string pointers, which are converted to
 * managed strings and forwarded to subscribers with this object as sender. Each method and
 * property copies its string arguments into unmanaged memory that is freed once the call returns,
 * starts a zeroed error slot, and passes that slot to AmccException.CheckAndThrow before using any
 * result.
 */
using System;
using System.Runtime.InteropServices;


namespace Interop.AnyModalCaptureCLR
{
    /// <summary>
    /// The fixed GUID and ComVisible(true) expose this class to COM. ClassInterfaceType.None means
    /// no class interface is generated, so COM clients reach its members only through the
    /// interfaces it implements, such as IAudioConsumer.
    /// </summary>
    [Guid("027F9272-9A06-4208-975D-0853AF3DFCCD")]
    [ClassInterface(ClassInterfaceType.None), ComVisible(true)]
    public class AudioConsumer : RefObject, IAudioConsumer
    {
        /// <summary>
        /// Signature for native notifications that carry one string. The IntPtr points to UTF-8
        /// text, which the dispatch methods below decode with
        /// NativeStringHelper.StringFromNativeUtf8. Cdecl has to match the convention the native
        /// library uses when it calls back.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void AnyModalCaptureCLR_StringCallback(IntPtr arg1);

        /// <summary>
        /// Used only for the audioAvailableFromUnselectedDevice notification, which carries no
        /// payload at all.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void AnyModalCaptureCLR_NoArgCallback();

        /// <summary>
        /// Used only for recordingGroupChangeRequest. It takes a UTF-8 string pointer plus a 64-bit
        /// value, which the dispatcher forwards unchanged as audioSegmentStartTime.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void AnyModalCaptureCLR_StringLongCallback(IntPtr arg1, Int64 arg2);

        /// <summary>
        /// Managed subscriber list for deviceButtonPressed. Inside the accessors, null means there
        /// are no subscribers and no native callback is currently registered for this event.
        /// </summary>
        DeviceButtonPressedEventHandler? _deviceButtonPressed;
        /// <summary>
        /// Holds the delegate whose function pointer was handed to native code. A marshalled
        /// delegate can be garbage-collected once nothing managed references it, so this field
        /// keeps it reachable while native code may call it. It is set on the first subscribe and
        /// cleared on the last unsubscribe.
        /// </summary>
        AnyModalCaptureCLR_StringCallback? _deviceButtonPressedCallback;
        /// <summary>
        /// Every entry point takes the native object pointer first and an error slot by reference
        /// last. The wrapper always starts that slot at IntPtr.Zero and inspects it right after the
        /// call.
        /// </summary>
        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AudioConsumerCLR_AddDeviceButtonPressedCallback(
            IntPtr self, [MarshalAs(UnmanagedType.FunctionPtr)] AnyModalCaptureCLR_StringCallback pCallback, ref IntPtr pEx);
        /// <summary>
        /// Removal passes no callback, so the native side identifies the registration by object and
        /// event alone. The accessors only register while the handler list is null, which keeps one
        /// delegate per event at a time.
        /// </summary>
        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AudioConsumerCLR_RemoveDeviceButtonPressedCallback(
            IntPtr self, ref IntPtr pEx);

        /// <summary>
        /// Each remaining event repeats this same shape: a typed handler field, a field that keeps
        /// the marshalled callback alive, and a pair of add and remove entry points.
        /// </summary>
        RecordingTriggersRequestEventHandler? _recordingTriggersRequest;
        AnyModalCaptureCLR_StringCallback? _recordingTriggersRequestCallback;
        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AudioConsumerCLR_AddRecordingTriggersRequestCallback(
            IntPtr self, [MarshalAs(UnmanagedType.FunctionPtr)] AnyModalCaptureCLR_StringCallback pCallback, ref IntPtr pEx);
        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AudioConsumerCLR_RemoveRecordingTriggersRequestCallback(
            IntPtr self, ref IntPtr pEx);

        DeviceConnectedEventHandler? _deviceConnected;
        AnyModalCaptureCLR_StringCallback? _deviceConnectedCallback;
        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AudioConsumerCLR_AddDeviceConnectedCallback(
            IntPtr self, [MarshalAs(UnmanagedType.FunctionPtr)] AnyModalCaptureCLR_StringCallback pCallback, ref IntPtr pEx);
        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AudioConsumerCLR_RemoveDeviceConnectedCallback(
            IntPtr self, ref IntPtr pEx);

        DeviceDisconnectedEventHandler? _deviceDisconnected;
        AnyModalCaptureCLR_StringCallback? _deviceDisconnectedCallback;
        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AudioConsumerCLR_AddDeviceDisconnectedCallback(
            IntPtr self, [MarshalAs(UnmanagedType.FunctionPtr)] AnyModalCaptureCLR_StringCallback pCallback, ref IntPtr pEx);
        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AudioConsumerCLR_RemoveDeviceDisconnectedCallback(
            IntPtr self, ref IntPtr pEx);

        ResponseToConnectedDeviceListRequestEventHandler? _responseToConnectedDeviceListRequest;
        AnyModalCaptureCLR_StringCallback? _responseToConnectedDeviceListRequestCallback;
        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AudioConsumerCLR_AddResponseToConnectedDeviceListRequestCallback(
            IntPtr self, [MarshalAs(UnmanagedType.FunctionPtr)] AnyModalCaptureCLR_StringCallback pCallback, ref IntPtr pEx);
        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AudioConsumerCLR_RemoveResponseToConnectedDeviceListRequestCallback(
            IntPtr self, ref IntPtr pEx);

        ResponseToConnectedDeviceVuDataRequestEventHandler? _responseToConnectedDeviceVuDataRequest;
        AnyModalCaptureCLR_StringCallback? _responseToConnectedDeviceVuDataRequestCallback;
        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AudioConsumerCLR_AddResponseToConnectedDeviceVuDataRequestCallback(
            IntPtr self, [MarshalAs(UnmanagedType.FunctionPtr)] AnyModalCaptureCLR_StringCallback pCallback, ref IntPtr pEx);
        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AudioConsumerCLR_RemoveResponseToConnectedDeviceVuDataRequestCallback(
            IntPtr self, ref IntPtr pEx);

        RegisterAudioProducerEventHandler? _registerAudioProducer;
        AnyModalCaptureCLR_StringCallback? _registerAudioProducerCallback;
        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AudioConsumerCLR_AddRegisterAudioProducerCallback(
            IntPtr self, [MarshalAs(UnmanagedType.FunctionPtr)] AnyModalCaptureCLR_StringCallback pCallback, ref IntPtr pEx);
        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AudioConsumerCLR_RemoveRegisterAudioProducerCallback(
            IntPtr self, ref IntPtr pEx);

        UnregisterAudioProducerEventHandler? _unregisterAudioProducer;
        AnyModalCaptureCLR_StringCallback? _unregisterAudioProducerCallback;
        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AudioConsumerCLR_AddUnregisterAudioProducerCallback(
            IntPtr self, [MarshalAs(UnmanagedType.FunctionPtr)] AnyModalCaptureCLR_StringCallback pCallback, ref IntPtr pEx);
        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AudioConsumerCLR_RemoveUnregisterAudioProducerCallback(
            IntPtr self, ref IntPtr pEx);

        /// <summary>
        /// The handler type here takes no text, matching the parameterless native callback.
        /// </summary>
        AudioAvailableFromUnselectedDeviceEventHandler? _audioAvailableFromUnselectedDevice;
        /// <summary>
        /// Typed as the no-argument delegate, unlike the string-carrying callback fields around it.
        /// </summary>
        AnyModalCaptureCLR_NoArgCallback? _audioAvailableFromUnselectedDeviceCallback;
        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AudioConsumerCLR_AddAudioAvailableFromUnselectedDeviceCallback(
            IntPtr self, [MarshalAs(UnmanagedType.FunctionPtr)] AnyModalCaptureCLR_NoArgCallback pCallback, ref IntPtr pEx);
        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AudioConsumerCLR_RemoveAudioAvailableFromUnselectedDeviceCallback(
            IntPtr self, ref IntPtr pEx);

        /// <summary>
        /// The handler for this event receives both the decoded string and the 64-bit value.
        /// </summary>
        RecordingGroupChangeRequestEventHandler? _recordingGroupChangeRequest;
        /// <summary>
        /// Must be the string-plus-Int64 delegate so its shape matches the registration entry point
        /// declared just below.
        /// </summary>
        AnyModalCaptureCLR_StringLongCallback? _recordingGroupChangeRequestCallback;
        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AudioConsumerCLR_AddRecordingGroupChangeRequestCallback(
            IntPtr self, [MarshalAs(UnmanagedType.FunctionPtr)] AnyModalCaptureCLR_StringLongCallback pCallback, ref IntPtr pEx);
        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AudioConsumerCLR_RemoveRecordingGroupChangeRequestCallback(
            IntPtr self, ref IntPtr pEx);

        ConfigurationRequestEventHandler? _configurationRequest;
        AnyModalCaptureCLR_StringCallback? _configurationRequestCallback;
        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AudioConsumerCLR_AddConfigurationRequestCallback(
            IntPtr self, [MarshalAs(UnmanagedType.FunctionPtr)] AnyModalCaptureCLR_StringCallback pCallback, ref IntPtr pEx);
        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AudioConsumerCLR_RemoveConfigurationRequestCallback(
            IntPtr self, ref IntPtr pEx);

        LogRemoteMessageEventHandler? _logRemoteMessage;
        AnyModalCaptureCLR_StringCallback? _logRemoteMessageCallback;
        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AudioConsumerCLR_AddLogRemoteMessageCallback(
            IntPtr self, [MarshalAs(UnmanagedType.FunctionPtr)] AnyModalCaptureCLR_StringCallback pCallback, ref IntPtr pEx);
        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AudioConsumerCLR_RemoveLogRemoteMessageCallback(
            IntPtr self, ref IntPtr pEx);

        /// <summary>
        /// The event exposed for this field is customMessageReceived, with the handler type
        /// CustomConsumerMessageReceivedEventHandler. The native entry points use the shorter
        /// CustomMessageReceived name.
        /// </summary>
        CustomConsumerMessageReceivedEventHandler? _customMessageReceived;
        AnyModalCaptureCLR_StringCallback? _customMessageReceivedCallback;
        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AudioConsumerCLR_AddCustomMessageReceivedCallback(
            IntPtr self, [MarshalAs(UnmanagedType.FunctionPtr)] AnyModalCaptureCLR_StringCallback pCallback, ref IntPtr pEx);
        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AudioConsumerCLR_RemoveCustomMessageReceivedCallback(
            IntPtr self, ref IntPtr pEx);

        RemoteVadLoadStateChangeEventHandler? _remoteVadLoadStateChange;
        AnyModalCaptureCLR_StringCallback? _remoteVadLoadStateChangeCallback;
        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AudioConsumerCLR_AddRemoteVadLoadStateChangeCallback(
            IntPtr self, [MarshalAs(UnmanagedType.FunctionPtr)] AnyModalCaptureCLR_StringCallback pCallback, ref IntPtr pEx);
        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AudioConsumerCLR_RemoveRemoteVadLoadStateChangeCallback(
            IntPtr self, ref IntPtr pEx);

        MicrophoneRecordingStateChangedEventHandler? _microphoneRecordingStateChanged;
        AnyModalCaptureCLR_StringCallback? _microphoneRecordingStateChangedCallback;
        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AudioConsumerCLR_AddMicrophoneRecordingStateChangedCallback(
            IntPtr self, [MarshalAs(UnmanagedType.FunctionPtr)] AnyModalCaptureCLR_StringCallback pCallback, ref IntPtr pEx);
        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AudioConsumerCLR_RemoveMicrophoneRecordingStateChangedCallback(
            IntPtr self, ref IntPtr pEx);

        WakeWordVadLoadErrorHandler? _wakeWordVadLoadError;
        AnyModalCaptureCLR_StringCallback? _wakeWordVadLoadErrorCallback;
        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AudioConsumerCLR_AddWakeWordVadLoadErrorCallback(
            IntPtr self, [MarshalAs(UnmanagedType.FunctionPtr)] AnyModalCaptureCLR_StringCallback pCallback, ref IntPtr pEx);
        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AudioConsumerCLR_RemoveWakeWordVadLoadErrorCallback(
            IntPtr self, ref IntPtr pEx);

        ApplicationModeChangedHandler? _applicationModeChanged;
        AnyModalCaptureCLR_StringCallback? _applicationModeChangedCallback;
        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AudioConsumerCLR_AddApplicationModeChangedCallback(
            IntPtr self, [MarshalAs(UnmanagedType.FunctionPtr)] AnyModalCaptureCLR_StringCallback pCallback, ref IntPtr pEx);
        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AudioConsumerCLR_RemoveApplicationModeChangedCallback(
            IntPtr self, ref IntPtr pEx);

        ProducerChannelMismatchErrorHandler? _producerChannelMismatchError;
        AnyModalCaptureCLR_StringCallback? _producerChannelMismatchErrorCallback;
        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AudioConsumerCLR_AddProducerChannelMismatchErrorCallback(
            IntPtr self, [MarshalAs(UnmanagedType.FunctionPtr)] AnyModalCaptureCLR_StringCallback pCallback, ref IntPtr pEx);
        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AudioConsumerCLR_RemoveProducerChannelMismatchErrorCallback(
            IntPtr self, ref IntPtr pEx);


        /// <summary>
        /// Getter entry points write their result into a caller-allocated block at pValue instead
        /// of returning it. The property getters below size that block as a SingleStringStruct.
        /// </summary>
        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AudioConsumerCLR_GetChannel(
            IntPtr self, IntPtr pValue , ref IntPtr pEx);

        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AudioConsumerCLR_GetStatus(
            IntPtr self, IntPtr pValue , ref IntPtr pEx);

        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AudioConsumerCLR_GetPairedRecordingDeviceName(
            IntPtr self, IntPtr pValue , ref IntPtr pEx);

        /// <summary>
        /// Fills the block at pValueInfo with an OutgoingArrayStruct. That struct holds an element
        /// count, a pointer to an array of string pointers, and a pRefObject that the
        /// audioRelayKeys getter wraps afterwards.
        /// </summary>
        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AudioConsumerCLR_GetAudioRelayKeys(
            IntPtr self, IntPtr pValueInfo , ref IntPtr pEx);

        /// <summary>
        /// Parameterless commands take only the object pointer and the error slot, and return
        /// nothing.
        /// </summary>
        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AudioConsumerCLR_Resume(
            IntPtr self, ref IntPtr pEx);

        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AudioConsumerCLR_ResumeAmbientRecording(
            IntPtr self, ref IntPtr pEx);

        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AudioConsumerCLR_Suspend(
            IntPtr self, ref IntPtr pEx);

        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AudioConsumerCLR_Disconnect(
            IntPtr self, ref IntPtr pEx);

        /// <summary>
        /// Returns its answer as an Int32 flag. isConnected turns it into a bool with
        /// Convert.ToBoolean, so any non-zero value reads as true and only 0 reads as false.
        /// </summary>
        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 AudioConsumerCLR_IsConnected(
            IntPtr self, ref IntPtr pEx);

        /// <summary>
        /// Single-string operations take arg1 as a pointer to a UTF-8 buffer that the wrapper
        /// allocates. That buffer is freed as soon as the call returns, so native code can read it
        /// only during the call.
        /// </summary>
        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AudioConsumerCLR_RequestConnectedDeviceList(
            IntPtr self, IntPtr arg1, ref IntPtr pEx);

        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AudioConsumerCLR_RequestConnectedDeviceVuData(
            IntPtr self, IntPtr arg1, ref IntPtr pEx);

        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AudioConsumerCLR_RespondToConfigurationRequest(
            IntPtr self, IntPtr arg1, ref IntPtr pEx);

        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AudioConsumerCLR_SendCustomMessage(
            IntPtr self, IntPtr arg1, ref IntPtr pEx);

        /// <summary>
        /// Takes two separately allocated UTF-8 buffers; both are released after the call.
        /// </summary>
        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AudioConsumerCLR_ConnectToVirtualChannel(
            IntPtr self, IntPtr arg1, IntPtr arg2, ref IntPtr pEx);

        /// <summary>
        /// Combines both conventions: a UTF-8 input string in arg1 and a caller-allocated
        /// SingleStringStruct result block in pValue.
        /// </summary>
        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AudioConsumerCLR_GetAudioRelayInfoByKey(
            IntPtr self, IntPtr arg1, IntPtr pValue , ref IntPtr pEx);

        /// <summary>
        /// Returns a raw Int32 that isLastSentSecretUnique passes through unconverted, unlike the
        /// flags that are turned into bool.
        /// </summary>
        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 AudioConsumerCLR_IsLastSentSecretUnique(
            IntPtr self, IntPtr arg1, ref IntPtr pEx);

        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AudioConsumerCLR_SendSecretForInitialPairing(
            IntPtr self, IntPtr arg1, ref IntPtr pEx);

        /// <summary>
        /// The ports travel as plain Int32 values. Only the four string arguments need UTF-8
        /// buffers.
        /// </summary>
        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AudioConsumerCLR_ConnectToAudioRelayServer(
            IntPtr self,
            IntPtr authorId,
            IntPtr loginName,
            IntPtr relayServerAddress,
            Int32 relayServerPort,
            Int32 localPort,
            IntPtr caCertificateFile,
            ref IntPtr pEx);

        /// <summary>
        /// Backs connectToAudioRelayServerViaUri. The managed method name and this entry-point name
        /// differ, so search for Connect when tracing that method.
        /// </summary>
        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AudioConsumerCLR_Connect(
            IntPtr self,
            IntPtr authorId,
            IntPtr loginName,
            IntPtr uri,
            IntPtr caCertificateFile,
            ref IntPtr pEx);

        /// <summary>
        /// Another Int32 flag, turned into a bool by isRecording in the same way as isConnected.
        /// </summary>
        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 AudioConsumerCLR_IsRecording(
            IntPtr self, ref IntPtr pEx);

        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AudioConsumerCLR_ProcessAudioStream(
            IntPtr self, ref IntPtr pEx);

        /// <summary>
        /// Takes one UTF-8 string argument like the other single-string commands.
        /// </summary>
        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AudioConsumerCLR_CancelAudioProcessing(
            IntPtr self, IntPtr arg1, ref IntPtr pEx);

        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AudioConsumerCLR_SelectRecordingDevice(
            IntPtr self, IntPtr arg1, ref IntPtr pEx);

        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AudioConsumerCLR_RespondToRecordingTriggersRequest(
            IntPtr self, IntPtr arg1, ref IntPtr pEx);

        /// <summary>
        /// Returns an Int32 that getRemoteVadLoadState hands back to callers without conversion.
        /// </summary>
        [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 AudioConsumerCLR_GetRemoteVadLoadState(
            IntPtr self, ref IntPtr pEx);


        /// <summary>
        /// Creates a new instance of AudioConsumer
        /// </summary>
        /// <param name='objP'>A native pointer to a C++ AudioConsumer object</param>
        public AudioConsumer(IntPtr objP) : base(objP)
        {
        }

        /// <summary>
        /// Finalizer for AudioConsumer to make sure that everything is released properly.
        /// </summary>
        ~AudioConsumer()
        {
            // Passes false, which under the standard dispose pattern marks the finalizer path, to
            // the Dispose overload inherited from RefObject. What gets released on that path is
            // decided there.
            Dispose(false);
        }

        /// <summary>
        /// Dispatcher that native code calls through _deviceButtonPressedCallback. It decodes the
        /// UTF-8 payload into a managed string, then invokes the current subscribers with this
        /// object as sender.
        /// </summary>
        private void AudioConsumer_DeviceButtonPressed(IntPtr pJson)
        {
            // Any exception from decoding or from a subscriber is discarded here, so nothing
            // unwinds back into the native caller. A throwing subscriber also stops later
            // subscribers in the same multicast list from running.
            try
            {
                var text = NativeStringHelper.StringFromNativeUtf8(pJson);
                // Reads the field once through ?. without taking _lockObject. If a concurrent
                // unsubscribe empties the list, the call is simply skipped and no null dereference
                // occurs.
                _deviceButtonPressed?.Invoke(this, text);
            }
            catch { }
        }

        /// <summary>
        /// One lock shared by the add and remove accessors of every event. Registrations and
        /// unregistrations against the native object therefore never interleave, even across
        /// different events.
        /// </summary>
        private readonly object _lockObject = new object();
        public event DeviceButtonPressedEventHandler? deviceButtonPressed
        {            
            add {
                // The null test and the native registration must happen under the same lock.
                // Otherwise two first subscribers on different threads could both see null and
                // register twice.
                lock (_lockObject)
                {
                    if (_deviceButtonPressed == null)
                    {
                        // Error slot for the native call. It starts at zero and is handed to
                        // AmccException.CheckAndThrow right after the call.
                        IntPtr pEx = IntPtr.Zero;
                        // Stored in the field before its pointer is handed over, so the delegate
                        // is already reachable for the whole native registration.
                        _deviceButtonPressedCallback = new AnyModalCaptureCLR_StringCallback(AudioConsumer_DeviceButtonPressed);
                        AudioConsumerCLR_AddDeviceButtonPressedCallback(
                            this.GetObjectPtr(), _deviceButtonPressedCallback, ref pEx);
                        // If this throws, the += below never runs and the list stays null. The
                        // next add therefore attempts native registration again.
                        AmccException.CheckAndThrow(pEx);
                    }
                    // Adding a null handler leaves the list null, so a later add goes through
                    // native registration again and replaces the callback field.
                    _deviceButtonPressed += value;
                }
            }
            remove
            {
                lock (_lockObject)
                {
                    // Removing when nothing is subscribed returns at once without touching the
                    // native object.
                    if (_deviceButtonPressed == null)
                    {
                        return;
                    }
                    // Delegate subtraction drops the last matching occurrence. Removing a handler
                    // that was never added leaves the list unchanged and non-null, so no native
                    // call follows.
                    _deviceButtonPressed -= value;
                    // The native callback is unregistered only when the last subscriber goes,
                    // mirroring the first-subscriber test in add.
                    if (_deviceButtonPressed == null)
                    {
                        IntPtr pEx = IntPtr.Zero;
                        AudioConsumerCLR_RemoveDeviceButtonPressedCallback(
                            this.GetObjectPtr(), ref pEx);
                        // The keep-alive field is cleared after native unregistration and before
                        // the error check, so it ends up null even when CheckAndThrow throws.
                        _deviceButtonPressedCallback = null;
                        AmccException.CheckAndThrow(pEx);
                    }
                }
            }
        }


        /// <summary>
        /// Native-facing handler for recordingTriggersRequest. Like each string dispatcher here, it
        /// takes no lock and does no filtering; it only decodes and forwards.
        /// </summary>
        private void AudioConsumer_RecordingTriggersRequest(IntPtr pJson)
        {
            try
            {
                var text = NativeStringHelper.StringFromNativeUtf8(pJson);
                _recordingTriggersRequest?.Invoke(this, text);
            }
            catch { }
        }

        public event RecordingTriggersRequestEventHandler? recordingTriggersRequest
        {            
            add {
                lock (_lockObject)
                {
                    // Trace with handlers A then B. A finds the list null and registers the
                    // callback once; B finds it non-null and is only appended, so native code
                    // still holds a single callback.
                    if (_recordingTriggersRequest == null)
                    {
                        IntPtr pEx = IntPtr.Zero;
                        _recordingTriggersRequestCallback = new AnyModalCaptureCLR_StringCallback(AudioConsumer_RecordingTriggersRequest);
                        AudioConsumerCLR_AddRecordingTriggersRequestCallback(
                            this.GetObjectPtr(), _recordingTriggersRequestCallback, ref pEx);
                        AmccException.CheckAndThrow(pEx);
                    }
                    _recordingTriggersRequest += value;
                }
            }
            remove
            {
                lock (_lockObject)
                {
                    if (_recordingTriggersRequest == null)
                    {
                        return;
                    }
                    // Continuing that trace, removing A leaves B subscribed and skips the native
                    // call. Removing B then empties the list and triggers unregistration.
                    _recordingTriggersRequest -= value;
                    if (_recordingTriggersRequest == null)
                    {
                        IntPtr pEx = IntPtr.Zero;
                        AudioConsumerCLR_RemoveRecordingTriggersRequestCallback(
                            this.GetObjectPtr(), ref pEx);
                        // After this, a new subscriber creates a fresh delegate in add rather than
                        // reusing the old one.
                        _recordingTriggersRequestCallback = null;
                        AmccException.CheckAndThrow(pEx);
                    }
                }
            }
        }


        /// <summary>
        /// Forwards connection notifications. The decoded string goes to subscribers exactly as
        /// converted, without any parsing.
        /// </summary>
        private void AudioConsumer_DeviceConnected(IntPtr pJson)
        {
            try
            {
                var text = NativeStringHelper.StringFromNativeUtf8(pJson);
                _deviceConnected?.Invoke(this, text);
            }
            catch { }
        }

        public event DeviceConnectedEventHandler? deviceConnected
        {            
            add {
                // Holding _lockObject here also makes accessors of other events on other threads
                // wait until this registration finishes.
                lock (_lockObject)
                {
                    if (_deviceConnected == null)
                    {
                        IntPtr pEx = IntPtr.Zero;
                        _deviceConnectedCallback = new AnyModalCaptureCLR_StringCallback(AudioConsumer_DeviceConnected);
                        // The callback is registered against the native object returned by
                        // GetObjectPtr, the pointer this wrapper was constructed with.
                        AudioConsumerCLR_AddDeviceConnectedCallback(
                            this.GetObjectPtr(), _deviceConnectedCallback, ref pEx);
                        AmccException.CheckAndThrow(pEx);
                    }
                    _deviceConnected += value;
                }
            }
            remove
            {
                lock (_lockObject)
                {
                    if (_deviceConnected == null)
                    {
                        return;
                    }
                    // Once this subtraction leaves subscribers in place, the native registration
                    // made by the first add stays active.
                    _deviceConnected -= value;
                    if (_deviceConnected == null)
                    {
                        IntPtr pEx = IntPtr.Zero;
                        AudioConsumerCLR_RemoveDeviceConnectedCallback(
                            this.GetObjectPtr(), ref pEx);
                        _deviceConnectedCallback = null;
                        AmccException.CheckAndThrow(pEx);
                    }
                }
            }
        }


        /// <summary>
        /// Counterpart to AudioConsumer_DeviceConnected, with the same decoding and exception
        /// handling.
        /// </summary>
        private void AudioConsumer_DeviceDisconnected(IntPtr pJson)
        {
            try
            {
                var text = NativeStringHelper.StringFromNativeUtf8(pJson);
                _deviceDisconnected?.Invoke(this, text);
            }
            catch { }
        }

        public event DeviceDisconnectedEventHandler? deviceDisconnected
        {            
            add {
                lock (_lockObject)
                {
                    if (_deviceDisconnected == null)
                    {
                        IntPtr pEx = IntPtr.Zero;
                        // A new delegate is built on every first subscription after a full
                        // unsubscribe, because remove cleared the previous one.
                        _deviceDisconnectedCallback = new AnyModalCaptureCLR_StringCallback(AudioConsumer_DeviceDisconnected);
                        AudioConsumerCLR_AddDeviceDisconnectedCallback(
                            this.GetObjectPtr(), _deviceDisconnectedCallback, ref pEx);
                        AmccException.CheckAndThrow(pEx);
                    }
                    _deviceDisconnected += value;
                }
            }
            remove
            {
                lock (_lockObject)
                {
                    if (_deviceDisconnected == null)
                    {
                        return;
                    }
                    _deviceDisconnected -= value;
                    if (_deviceDisconnected == null)
                    {
                        IntPtr pEx = IntPtr.Zero;
                        AudioConsumerCLR_RemoveDeviceDisconnectedCallback(
                            this.GetObjectPtr(), ref pEx);
                        // Cleared only once the list is empty; while any subscriber remains, this
                        // field keeps the registered delegate alive.
                        _deviceDisconnectedCallback = null;
                        AmccException.CheckAndThrow(pEx);
                    }
                }
            }
        }


        /// <summary>
        /// Receives native payloads for responseToConnectedDeviceListRequest and decodes them like
        /// the other single-string dispatchers.
        /// </summary>
        private void AudioConsumer_ResponseToConnectedDeviceListRequest(IntPtr pJson)
        {
            try
            {
                var text = NativeStringHelper.StringFromNativeUtf8(pJson);
                _responseToConnectedDeviceListRequest?.Invoke(this, text);
            }
            catch { }
        }

        public event ResponseToConnectedDeviceListRequestEventHandler? responseToConnectedDeviceListRequest
        {            
            add {
                lock (_lockObject)
                {
                    // Registration with the native object is deferred until the first handler
                    // arrives, so a wrapper with no subscribers installs no native callback for
                    // this event.
                    if (_responseToConnectedDeviceListRequest == null)
                    {
                        IntPtr pEx = IntPtr.Zero;
                        _responseToConnectedDeviceListRequestCallback = new AnyModalCaptureCLR_StringCallback(AudioConsumer_ResponseToConnectedDeviceListRequest);
                        AudioConsumerCLR_AddResponseToConnectedDeviceListRequestCallback(
                            this.GetObjectPtr(), _responseToConnectedDeviceListRequestCallback, ref pEx);
                        AmccException.CheckAndThrow(pEx);
                    }
                    _responseToConnectedDeviceListRequest += value;
                }
            }
            remove
            {
                lock (_lockObject)
                {
                    if (_responseToConnectedDeviceListRequest == null)
                    {
                        return;
                    }
                    _responseToConnectedDeviceListRequest -= value;
                    if (_responseToConnectedDeviceListRequest == null)
                    {
                        IntPtr pEx = IntPtr.Zero;
                        AudioConsumerCLR_RemoveResponseToConnectedDeviceListRequestCallback(
                            this.GetObjectPtr(), ref pEx);
                        _responseToConnectedDeviceListRequestCallback = null;
                        AmccException.CheckAndThrow(pEx);
                    }
                }
            }
        }


        /// <summary>
        /// Decodes the UTF-8 text of the VU-data response and forwards it unparsed.
        /// </summary>
        private void AudioConsumer_ResponseToConnectedDeviceVuDataRequest(IntPtr pJson)
        {
            try
            {
                var text = NativeStringHelper.StringFromNativeUtf8(pJson);
                _responseToConnectedDeviceVuDataRequest?.Invoke(this, text);
            }
            catch { }
        }

        public event ResponseToConnectedDeviceVuDataRequestEventHandler? responseToConnectedDeviceVuDataRequest
        {            
            add {
                lock (_lockObject)
                {
                    if (_responseToConnectedDeviceVuDataRequest == null)
                    {
                        IntPtr pEx = IntPtr.Zero;
                        _responseToConnectedDeviceVuDataRequestCallback = new AnyModalCaptureCLR_StringCallback(AudioConsumer_ResponseToConnectedDeviceVuDataRequest);
                        AudioConsumerCLR_AddResponseToConnectedDeviceVuDataRequestCallback(
                            this.GetObjectPtr(), _responseToConnectedDeviceVuDataRequestCallback, ref pEx);
                        AmccException.CheckAndThrow(pEx);
                    }
                    _responseToConnectedDeviceVuDataRequest += value;
                }
            }
            remove
            {
                lock (_lockObject)
                {
                    if (_responseToConnectedDeviceVuDataRequest == null)
                    {
                        return;
                    }
                    _responseToConnectedDeviceVuDataRequest -= value;
                    // The empty-list test drives unregistration; merely removing a duplicate copy
                    // of a handler keeps the registration.
                    if (_responseToConnectedDeviceVuDataRequest == null)
                    {
                        IntPtr pEx = IntPtr.Zero;
                        AudioConsumerCLR_RemoveResponseToConnectedDeviceVuDataRequestCallback(
                            this.GetObjectPtr(), ref pEx);
                        _responseToConnectedDeviceVuDataRequestCallback = null;
                        AmccException.CheckAndThrow(pEx);
                    }
                }
            }
        }


        /// <summary>
        /// Forwards producer-registration notifications as decoded text.
        /// </summary>
        private void AudioConsumer_RegisterAudioProducer(IntPtr pJson)
        {
            try
            {
                var text = NativeStringHelper.StringFromNativeUtf8(pJson);
                _registerAudioProducer?.Invoke(this, text);
            }
            catch { }
        }

        public event RegisterAudioProducerEventHandler? registerAudioProducer
        {            
            add {
                lock (_lockObject)
                {
                    if (_registerAudioProducer == null)
                    {
                        IntPtr pEx = IntPtr.Zero;
                        // The delegate binds to this instance's dispatcher, so notifications reach
                        // only this wrapper's subscribers.
                        _registerAudioProducerCallback = new AnyModalCaptureCLR_StringCallback(AudioConsumer_RegisterAudioProducer);
                        AudioConsumerCLR_AddRegisterAudioProducerCallback(
                            this.GetObjectPtr(), _registerAudioProducerCallback, ref pEx);
                        AmccException.CheckAndThrow(pEx);
                    }
                    _registerAudioProducer += value;
                }
            }
            remove
            {
                lock (_lockObject)
                {
                    if (_registerAudioProducer == null)
                    {
                        return;
                    }
                    _registerAudioProducer -= value;
                    if (_registerAudioProducer == null)
                    {
                        IntPtr pEx = IntPtr.Zero;
                        AudioConsumerCLR_RemoveRegisterAudioProducerCallback(
                            this.GetObjectPtr(), ref pEx);
                        _registerAudioProducerCallback = null;
                        AmccException.CheckAndThrow(pEx);
                    }
                }
            }
        }


        /// <summary>
        /// Forwards producer-unregistration notifications in the same way as the registration
        /// dispatcher.
        /// </summary>
        private void AudioConsumer_UnregisterAudioProducer(IntPtr pJson)
        {
            try
            {
                var text = NativeStringHelper.StringFromNativeUtf8(pJson);
                _unregisterAudioProducer?.Invoke(this, text);
            }
            catch { }
        }

        public event UnregisterAudioProducerEventHandler? unregisterAudioProducer
        {            
            add {
                lock (_lockObject)
                {
                    if (_unregisterAudioProducer == null)
                    {
                        IntPtr pEx = IntPtr.Zero;
                        _unregisterAudioProducerCallback = new AnyModalCaptureCLR_StringCallback(AudioConsumer_UnregisterAudioProducer);
                        AudioConsumerCLR_AddUnregisterAudioProducerCallback(
                            this.GetObjectPtr(), _unregisterAudioProducerCallback, ref pEx);
                        AmccException.CheckAndThrow(pEx);
                    }
                    _unregisterAudioProducer += value;
                }
            }
            remove
            {
                lock (_lockObject)
                {
                    if (_unregisterAudioProducer == null)
                    {
                        return;
                    }
                    _unregisterAudioProducer -= value;
                    // The native unregister call runs inside the lock, so a concurrent add cannot
                    // register again until it completes.
                    if (_unregisterAudioProducer == null)
                    {
                        IntPtr pEx = IntPtr.Zero;
                        AudioConsumerCLR_RemoveUnregisterAudioProducerCallback(
                            this.GetObjectPtr(), ref pEx);
                        _unregisterAudioProducerCallback = null;
                        AmccException.CheckAndThrow(pEx);
                    }
                }
            }
        }


        /// <summary>
        /// The only dispatcher with no payload. There is nothing to decode, so it just invokes
        /// subscribers with the sender.
        /// </summary>
        private void AudioConsumer_AudioAvailableFromUnselectedDevice()
        {
            // The try/catch still matters here, because a subscriber exception must not cross back
            // into native code.
            try
            {
                _audioAvailableFromUnselectedDevice?.Invoke(this);
            }
            catch { }
        }

        public event AudioAvailableFromUnselectedDeviceEventHandler? audioAvailableFromUnselectedDevice
        {            
            add {
                lock (_lockObject)
                {
                    if (_audioAvailableFromUnselectedDevice == null)
                    {
                        IntPtr pEx = IntPtr.Zero;
                        // Uses AnyModalCaptureCLR_NoArgCallback, matching the parameterless
                        // signature of this event's add entry point.
                        _audioAvailableFromUnselectedDeviceCallback = new AnyModalCaptureCLR_NoArgCallback(AudioConsumer_AudioAvailableFromUnselectedDevice);
                        AudioConsumerCLR_AddAudioAvailableFromUnselectedDeviceCallback(
                            this.GetObjectPtr(), _audioAvailableFromUnselectedDeviceCallback, ref pEx);
                        AmccException.CheckAndThrow(pEx);
                    }
                    _audioAvailableFromUnselectedDevice += value;
                }
            }
            remove
            {
                lock (_lockObject)
                {
                    if (_audioAvailableFromUnselectedDevice == null)
                    {
                        return;
                    }
                    _audioAvailableFromUnselectedDevice -= value;
                    if (_audioAvailableFromUnselectedDevice == null)
                    {
                        IntPtr pEx = IntPtr.Zero;
                        AudioConsumerCLR_RemoveAudioAvailableFromUnselectedDeviceCallback(
                            this.GetObjectPtr(), ref pEx);
                        _audioAvailableFromUnselectedDeviceCallback = null;
                        AmccException.CheckAndThrow(pEx);
                    }
                }
            }
        }


        /// <summary>
        /// Receives a UTF-8 group string and a 64-bit value. The string is decoded and the Int64 is
        /// passed to subscribers as is; for example, a native 1500 arrives as audioSegmentStartTime
        /// 1500.
        /// </summary>
        private void AudioConsumer_RecordingGroupChangeRequest(IntPtr pGroup, Int64 audioSegmentStartTime)
        {
            try
            {
                var text = NativeStringHelper.StringFromNativeUtf8(pGroup);
                _recordingGroupChangeRequest?.Invoke(this, text, audioSegmentStartTime);
            }
            catch { }
        }

        public event RecordingGroupChangeRequestEventHandler? recordingGroupChangeRequest
        {            
            add {
                lock (_lockObject)
                {
                    if (_recordingGroupChangeRequest == null)
                    {
                        IntPtr pEx = IntPtr.Zero;
                        // Built on AnyModalCaptureCLR_StringLongCallback so that its two-argument
                        // shape matches the native registration signature.
                        _recordingGroupChangeRequestCallback = new AnyModalCaptureCLR_StringLongCallback(AudioConsumer_RecordingGroupChangeRequest);
                        AudioConsumerCLR_AddRecordingGroupChangeRequestCallback(
                            this.GetObjectPtr(), _recordingGroupChangeRequestCallback, ref pEx);
                        AmccException.CheckAndThrow(pEx);
                    }
                    _recordingGroupChangeRequest += value;
                }
            }
            remove
            {
                lock (_lockObject)
                {
                    if (_recordingGroupChangeRequest == null)
                    {
                        return;
                    }
                    _recordingGroupChangeRequest -= value;
                    if (_recordingGroupChangeRequest == null)
                    {
                        IntPtr pEx = IntPtr.Zero;
                        AudioConsumerCLR_RemoveRecordingGroupChangeRequestCallback(
                            this.GetObjectPtr(), ref pEx);
                        _recordingGroupChangeRequestCallback = null;
                        AmccException.CheckAndThrow(pEx);
                    }
                }
            }
        }


        /// <summary>
        /// Decodes the configuration-request text and passes it to subscribers.
        /// </summary>
        private void AudioConsumer_ConfigurationRequest(IntPtr pJson)
        {
            try
            {
                var text = NativeStringHelper.StringFromNativeUtf8(pJson);
                _configurationRequest?.Invoke(this, text);
            }
            catch { }
        }

        public event ConfigurationRequestEventHandler? configurationRequest
        {            
            add {
                lock (_lockObject)
                {
                    // Like every event here, the native side learns about this event only on the
                    // first add.
                    if (_configurationRequest == null)
                    {
                        IntPtr pEx = IntPtr.Zero;
                        _configurationRequestCallback = new AnyModalCaptureCLR_StringCallback(AudioConsumer_ConfigurationRequest);
                        AudioConsumerCLR_AddConfigurationRequestCallback(
                            this.GetObjectPtr(), _configurationRequestCallback, ref pEx);
                        AmccException.CheckAndThrow(pEx);
                    }
                    _configurationRequest += value;
                }
            }
            remove
            {
                lock (_lockObject)
                {
                    if (_configurationRequest == null)
                    {
                        return;
                    }
                    _configurationRequest -= value;
                    if (_configurationRequest == null)
                    {
                        IntPtr pEx = IntPtr.Zero;
                        AudioConsumerCLR_RemoveConfigurationRequestCallback(
                            this.GetObjectPtr(), ref pEx);
                        _configurationRequestCallback = null;
                        AmccException.CheckAndThrow(pEx);
                    }
                }
            }
        }


        /// <summary>
        /// Forwards remotely originated log text as decoded strings. An exception from a logging
        /// subscriber is discarded like any other.
        /// </summary>
        private void AudioConsumer_LogRemoteMessage(IntPtr pMessage)
        {
            try
            {
                var text = NativeStringHelper.StringFromNativeUtf8(pMessage);
                _logRemoteMessage?.Invoke(this, text);
            }
            catch { }
        }

        public event LogRemoteMessageEventHandler? logRemoteMessage
        {            
            add {
                lock (_lockObject)
                {
                    if (_logRemoteMessage == null)
                    {
                        IntPtr pEx = IntPtr.Zero;
                        _logRemoteMessageCallback = new AnyModalCaptureCLR_StringCallback(AudioConsumer_LogRemoteMessage);
                        AudioConsumerCLR_AddLogRemoteMessageCallback(
                            this.GetObjectPtr(), _logRemoteMessageCallback, ref pEx);
                        AmccException.CheckAndThrow(pEx);
                    }
                    _logRemoteMessage += value;
                }
            }
            remove
            {
                lock (_lockObject)
                {
                    if (_logRemoteMessage == null)
                    {
                        return;
                    }
                    _logRemoteMessage -= value;
                    if (_logRemoteMessage == null)
                    {
                        IntPtr pEx = IntPtr.Zero;
                        AudioConsumerCLR_RemoveLogRemoteMessageCallback(
                            this.GetObjectPtr(), ref pEx);
                        _logRemoteMessageCallback = null;
                        AmccException.CheckAndThrow(pEx);
                    }
                }
            }
        }


        /// <summary>
        /// Dispatcher behind customMessageReceived, which is also the field's event name.
        /// </summary>
        private void AudioConsumer_CustomMessageReceived(IntPtr pMessage)
        {
            try
            {
                var text = NativeStringHelper.StringFromNativeUtf8(pMessage);
                _customMessageReceived?.Invoke(this, text);
            }
            catch { }
        }

        public event CustomConsumerMessageReceivedEventHandler? customMessageReceived
        {            
            add {
                lock (_lockObject)
                {
                    if (_customMessageReceived == null)
                    {
                        IntPtr pEx = IntPtr.Zero;
                        // The kept delegate targets AudioConsumer_CustomMessageReceived, so its
                        // reachability also keeps this wrapper reachable while the callback is
                        // registered.
                        _customMessageReceivedCallback = new AnyModalCaptureCLR_StringCallback(AudioConsumer_CustomMessageReceived);
                        AudioConsumerCLR_AddCustomMessageReceivedCallback(
                            this.GetObjectPtr(), _customMessageReceivedCallback, ref pEx);
                        AmccException.CheckAndThrow(pEx);
                    }
                    _customMessageReceived += value;
                }
            }
            remove
            {
                lock (_lockObject)
                {
                    if (_customMessageReceived == null)
                    {
                        return;
                    }
                    _customMessageReceived -= value;
                    if (_customMessageReceived == null)
                    {
                        IntPtr pEx = IntPtr.Zero;
                        AudioConsumerCLR_RemoveCustomMessageReceivedCallback(
                            this.GetObjectPtr(), ref pEx);
                        _customMessageReceivedCallback = null;
                        AmccException.CheckAndThrow(pEx);
                    }
                }
            }
        }


        /// <summary>
        /// Delivers state changes as text, whereas getRemoteVadLoadState below reads the current
        /// state as an Int32.
        /// </summary>
        private void AudioConsumer_RemoteVadLoadStateChange(IntPtr pJson)
        {
            try
            {
                var text = NativeStringHelper.StringFromNativeUtf8(pJson);
                _remoteVadLoadStateChange?.Invoke(this, text);
            }
            catch { }
        }

        public event RemoteVadLoadStateChangeEventHandler? remoteVadLoadStateChange
        {            
            add {
                lock (_lockObject)
                {
                    if (_remoteVadLoadStateChange == null)
                    {
                        IntPtr pEx = IntPtr.Zero;
                        _remoteVadLoadStateChangeCallback = new AnyModalCaptureCLR_StringCallback(AudioConsumer_RemoteVadLoadStateChange);
                        AudioConsumerCLR_AddRemoteVadLoadStateChangeCallback(
                            this.GetObjectPtr(), _remoteVadLoadStateChangeCallback, ref pEx);
                        AmccException.CheckAndThrow(pEx);
                    }
                    _remoteVadLoadStateChange += value;
                }
            }
            remove
            {
                lock (_lockObject)
                {
                    if (_remoteVadLoadStateChange == null)
                    {
                        return;
                    }
                    _remoteVadLoadStateChange -= value;
                    if (_remoteVadLoadStateChange == null)
                    {
                        IntPtr pEx = IntPtr.Zero;
                        AudioConsumerCLR_RemoveRemoteVadLoadStateChangeCallback(
                            this.GetObjectPtr(), ref pEx);
                        _remoteVadLoadStateChangeCallback = null;
                        AmccException.CheckAndThrow(pEx);
                    }
                }
            }
        }


        /// <summary>
        /// Forwards load-error text to subscribers of wakeWordVadLoadError.
        /// </summary>
        private void AudioConsumer_WakeWordVadLoadError(IntPtr pJson)
        {
            try
            {
                var text = NativeStringHelper.StringFromNativeUtf8(pJson);
                _wakeWordVadLoadError?.Invoke(this, text);
            }
            catch { }
        }

        public event WakeWordVadLoadErrorHandler? wakeWordVadLoadError
        {            
            add {
                lock (_lockObject)
                {
                    if (_wakeWordVadLoadError == null)
                    {
                        IntPtr pEx = IntPtr.Zero;
                        _wakeWordVadLoadErrorCallback = new AnyModalCaptureCLR_StringCallback(AudioConsumer_WakeWordVadLoadError);
                        AudioConsumerCLR_AddWakeWordVadLoadErrorCallback(
                            this.GetObjectPtr(), _wakeWordVadLoadErrorCallback, ref pEx);
                        AmccException.CheckAndThrow(pEx);
                    }
                    _wakeWordVadLoadError += value;
                }
            }
            remove
            {
                lock (_lockObject)
                {
                    if (_wakeWordVadLoadError == null)
                    {
                        return;
                    }
                    _wakeWordVadLoadError -= value;
                    if (_wakeWordVadLoadError == null)
                    {
                        IntPtr pEx = IntPtr.Zero;
                        AudioConsumerCLR_RemoveWakeWordVadLoadErrorCallback(
                            this.GetObjectPtr(), ref pEx);
                        _wakeWordVadLoadErrorCallback = null;
                        AmccException.CheckAndThrow(pEx);
                    }
                }
            }
        }


        /// <summary>
        /// Delivers recording-state changes as text. isRecording below is the polling alternative
        /// and returns a bool.
        /// </summary>
        private void AudioConsumer_MicrophoneRecordingStateChanged(IntPtr pJson)
        {
            try
            {
                var text = NativeStringHelper.StringFromNativeUtf8(pJson);
                _microphoneRecordingStateChanged?.Invoke(this, text);
            }
            catch { }
        }

        public event MicrophoneRecordingStateChangedEventHandler? microphoneRecordingStateChanged
        {            
            add {
                lock (_lockObject)
                {
                    if (_microphoneRecordingStateChanged == null)
                    {
                        IntPtr pEx = IntPtr.Zero;
                        _microphoneRecordingStateChangedCallback = new AnyModalCaptureCLR_StringCallback(AudioConsumer_MicrophoneRecordingStateChanged);
                        AudioConsumerCLR_AddMicrophoneRecordingStateChangedCallback(
                            this.GetObjectPtr(), _microphoneRecordingStateChangedCallback, ref pEx);
                        AmccException.CheckAndThrow(pEx);
                    }
                    _microphoneRecordingStateChanged += value;
                }
            }
            remove
            {
                lock (_lockObject)
                {
                    if (_microphoneRecordingStateChanged == null)
                    {
                        return;
                    }
                    _microphoneRecordingStateChanged -= value;
                    if (_microphoneRecordingStateChanged == null)
                    {
                        IntPtr pEx = IntPtr.Zero;
                        AudioConsumerCLR_RemoveMicrophoneRecordingStateChangedCallback(
                            this.GetObjectPtr(), ref pEx);
                        _microphoneRecordingStateChangedCallback = null;
                        AmccException.CheckAndThrow(pEx);
                    }
                }
            }
        }


        /// <summary>
        /// Forwards mode-change text through the same decode-then-invoke path.
        /// </summary>
        private void AudioConsumer_ApplicationModeChanged(IntPtr pJson)
        {
            try
            {
                var text = NativeStringHelper.StringFromNativeUtf8(pJson);
                _applicationModeChanged?.Invoke(this, text);
            }
            catch { }
        }

        public event ApplicationModeChangedHandler? applicationModeChanged
        {            
            add {
                lock (_lockObject)
                {
                    if (_applicationModeChanged == null)
                    {
                        IntPtr pEx = IntPtr.Zero;
                        _applicationModeChangedCallback = new AnyModalCaptureCLR_StringCallback(AudioConsumer_ApplicationModeChanged);
                        AudioConsumerCLR_AddApplicationModeChangedCallback(
                            this.GetObjectPtr(), _applicationModeChangedCallback, ref pEx);
                        AmccException.CheckAndThrow(pEx);
                    }
                    _applicationModeChanged += value;
                }
            }
            remove
            {
                lock (_lockObject)
                {
                    if (_applicationModeChanged == null)
                    {
                        return;
                    }
                    _applicationModeChanged -= value;
                    if (_applicationModeChanged == null)
                    {
                        IntPtr pEx = IntPtr.Zero;
                        AudioConsumerCLR_RemoveApplicationModeChangedCallback(
                            this.GetObjectPtr(), ref pEx);
                        _applicationModeChangedCallback = null;
                        AmccException.CheckAndThrow(pEx);
                    }
                }
            }
        }


        /// <summary>
        /// Forwards channel-mismatch error text to subscribers.
        /// </summary>
        private void AudioConsumer_ProducerChannelMismatchError(IntPtr pJson)
        {
            try
            {
                var text = NativeStringHelper.StringFromNativeUtf8(pJson);
                _producerChannelMismatchError?.Invoke(this, text);
            }
            catch { }
        }

        public event ProducerChannelMismatchErrorHandler? producerChannelMismatchError
        {            
            add {
                lock (_lockObject)
                {
                    if (_producerChannelMismatchError == null)
                    {
                        IntPtr pEx = IntPtr.Zero;
                        _producerChannelMismatchErrorCallback = new AnyModalCaptureCLR_StringCallback(AudioConsumer_ProducerChannelMismatchError);
                        AudioConsumerCLR_AddProducerChannelMismatchErrorCallback(
                            this.GetObjectPtr(), _producerChannelMismatchErrorCallback, ref pEx);
                        AmccException.CheckAndThrow(pEx);
                    }
                    _producerChannelMismatchError += value;
                }
            }
            remove
            {
                lock (_lockObject)
                {
                    if (_producerChannelMismatchError == null)
                    {
                        return;
                    }
                    // Shares _lockObject with all other accessors, like the rest of the events.
                    _producerChannelMismatchError -= value;
                    if (_producerChannelMismatchError == null)
                    {
                        IntPtr pEx = IntPtr.Zero;
                        AudioConsumerCLR_RemoveProducerChannelMismatchErrorCallback(
                            this.GetObjectPtr(), ref pEx);
                        _producerChannelMismatchErrorCallback = null;
                        AmccException.CheckAndThrow(pEx);
                    }
                }
            }
        }

        /// <summary>
        /// 'Channel' property
        /// </summary>
        public string channel
        {
            // Each read makes a fresh native call. Nothing is cached, so two reads can return
            // different values.
            get
            {
                IntPtr pEx = IntPtr.Zero;
                // Default returned when the native result carries no pRefObject.
                string value = "";
                IntPtr pValue = IntPtr.Zero;
                try
                {
                    // Unmanaged block sized to SingleStringStruct for the native side to write
                    // into. It is freed in finally whether or not the call throws.
                    pValue = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SingleStringStruct)));
                    AudioConsumerCLR_GetChannel(
                        this.GetObjectPtr(), pValue, ref pEx);
                    // Checked before the block is read, so a failing call never has its possibly
                    // unwritten contents interpreted.
                    AmccException.CheckAndThrow(pEx);
                    // Copies the fields that native code wrote into unmanaged memory over to a
                    // managed struct.
                    SingleStringStruct retValue = Marshal.PtrToStructure<SingleStringStruct>(pValue);
                    // A zero pRefObject counts as no result. pData is then ignored and the
                    // property returns the empty string.
                    if (retValue.pRefObject != IntPtr.Zero)
                    {
                        // The text is converted into a managed string before the GenericRefObject
                        // is constructed, so the copy is made first.
                        value = NativeStringHelper.StringFromNativeUtf8(retValue.pData);
                        // The wrapper is created and discarded at once. What happens to pRefObject
                        // after that is left to GenericRefObject and its base.
                        _ = new GenericRefObject(retValue.pRefObject);
                    }
                }
                finally
                {
                    // Covers the case where AllocHGlobal itself threw and left pValue at zero.
                    if (pValue != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(pValue);
                    }
                }
                return value;
            }
        }

        /// <summary>
        /// 'Status' property
        /// </summary>
        public string status
        {
            // Same allocate, call, check, read and free sequence as channel, through the GetStatus
            // entry point.
            get
            {
                IntPtr pEx = IntPtr.Zero;
                string value = "";
                IntPtr pValue = IntPtr.Zero;
                try
                {
                    pValue = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SingleStringStruct)));
                    AudioConsumerCLR_GetStatus(
                        this.GetObjectPtr(), pValue, ref pEx);
                    AmccException.CheckAndThrow(pEx);
                    SingleStringStruct retValue = Marshal.PtrToStructure<SingleStringStruct>(pValue);
                    // A zero pRefObject again yields the empty string rather than null.
                    if (retValue.pRefObject != IntPtr.Zero)
                    {
                        value = NativeStringHelper.StringFromNativeUtf8(retValue.pData);
                        _ = new GenericRefObject(retValue.pRefObject);
                    }
                }
                finally
                {
                    if (pValue != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(pValue);
                    }
                }
                return value;
            }
        }

        /// <summary>
        /// 'PairedRecordingDeviceName' property
        /// </summary>
        public string pairedRecordingDeviceName
        {
            // Same sequence again, reading the paired recording device name.
            get
            {
                IntPtr pEx = IntPtr.Zero;
                string value = "";
                IntPtr pValue = IntPtr.Zero;
                try
                {
                    pValue = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SingleStringStruct)));
                    AudioConsumerCLR_GetPairedRecordingDeviceName(
                        this.GetObjectPtr(), pValue, ref pEx);
                    AmccException.CheckAndThrow(pEx);
                    SingleStringStruct retValue = Marshal.PtrToStructure<SingleStringStruct>(pValue);
                    if (retValue.pRefObject != IntPtr.Zero)
                    {
                        value = NativeStringHelper.StringFromNativeUtf8(retValue.pData);
                        _ = new GenericRefObject(retValue.pRefObject);
                    }
                }
                finally
                {
                    if (pValue != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(pValue);
                    }
                }
                return value;
            }
        }

        /// <summary>
        /// 'AudioRelayKeys' property
        /// </summary>
        public string[] audioRelayKeys
        {
            // Returns a managed array of decoded keys, rebuilt on every read.
            get
            {
                IntPtr pEx = IntPtr.Zero;
                // Empty-array default, returned when the native count is zero or less.
                string[]? value = new string[0];
                IntPtr pValueInfo = IntPtr.Zero;
                // Zeroed so the struct has defined contents, but PtrToStructure below overwrites
                // every field.
                OutgoingArrayStruct aValueInfo = new OutgoingArrayStruct();
                aValueInfo.size = 0;
                aValueInfo.pData = IntPtr.Zero;
                try
                {
                    pValueInfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(OutgoingArrayStruct)));
                    AudioConsumerCLR_GetAudioRelayKeys(
                        this.GetObjectPtr(), pValueInfo, ref pEx);
                    AmccException.CheckAndThrow(pEx);
                    aValueInfo = Marshal.PtrToStructure<OutgoingArrayStruct>(pValueInfo);
                    // A count of zero skips the copy entirely. Negative counts fall through here
                    // too and leave the empty array.
                    if (aValueInfo.size > 0)
                    {
                        // The native array holds one pointer per key, and Marshal.Copy moves
                        // exactly size of them. With size 3, three IntPtrs are copied and three
                        // strings are produced.
                        IntPtr[] refValue = new IntPtr[aValueInfo.size];
                        Marshal.Copy(aValueInfo.pData, refValue, 0, aValueInfo.size);
                        value = new string[aValueInfo.size];
                        for (int i = 0; i < aValueInfo.size; i++)
                        {
                            // Each pointer is decoded as a separate UTF-8 string.
                            value[i] = NativeStringHelper.StringFromNativeUtf8(refValue[i]);
                        }
                    }
                    // Unlike the single-string getters, this wrapper is created whether or not any
                    // keys came back, even when pRefObject is zero.
                    _ = new GenericRefObject(aValueInfo.pRefObject);
                }
                finally
                {
                    if (pValueInfo != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(pValueInfo);
                    }
                }
                return value;
            }
        }

        /// <summary>
        /// Parameterless commands share one shape: call with the object pointer and a zeroed error
        /// slot, then check it.
        /// </summary>
        public void resume()
        {
            IntPtr pEx = IntPtr.Zero;
            AudioConsumerCLR_Resume(this.GetObjectPtr(), ref pEx);
            AmccException.CheckAndThrow(pEx);
        }

        /// <summary>
        /// Same shape as resume, using the ambient-recording entry point.
        /// </summary>
        public void resumeAmbientRecording()
        {
            IntPtr pEx = IntPtr.Zero;
            AudioConsumerCLR_ResumeAmbientRecording(this.GetObjectPtr(), ref pEx);
            AmccException.CheckAndThrow(pEx);
        }

        /// <summary>
        /// Alias that performs exactly the native Suspend call through suspend.
        /// </summary>
        public void pauseRecording()
        {
            suspend();
        }
        public void suspend()
        {
            IntPtr pEx = IntPtr.Zero;
            AudioConsumerCLR_Suspend(this.GetObjectPtr(), ref pEx);
            AmccException.CheckAndThrow(pEx);
        }

        /// <summary>
        /// Follows the same call-then-check shape; it does not clear any event subscriptions.
        /// </summary>
        public void disconnect()
        {
            IntPtr pEx = IntPtr.Zero;
            AudioConsumerCLR_Disconnect(this.GetObjectPtr(), ref pEx);
            AmccException.CheckAndThrow(pEx);
        }

        public bool isConnected()
        {
            IntPtr pEx = IntPtr.Zero;
            // The conversion happens before the error check. If CheckAndThrow throws, the
            // converted value is discarded.
            bool ret = Convert.ToBoolean(AudioConsumerCLR_IsConnected(this.GetObjectPtr(), ref pEx));
            AmccException.CheckAndThrow(pEx);
            return ret;
        }

        /// <summary>
        /// One-string commands convert arg1 to an unmanaged UTF-8 buffer, call native code, and
        /// free the buffer in finally.
        /// </summary>
        public void requestConnectedDeviceList(string arg1)
        {
            IntPtr pEx = IntPtr.Zero;
            // Starting at zero lets finally skip freeing when the conversion threw before
            // assigning a value.
            IntPtr pArg1 = IntPtr.Zero;
            try
            {
                pArg1 = NativeStringHelper.NativeUtf8FromString(arg1);
                AudioConsumerCLR_RequestConnectedDeviceList(this.GetObjectPtr(), pArg1, ref pEx);
                AmccException.CheckAndThrow(pEx);
            }
            finally
            {
                if (pArg1 != IntPtr.Zero)
                {
                    // Freed with Marshal.FreeHGlobal, which pairs with the allocation done by
                    // NativeUtf8FromString.
                    Marshal.FreeHGlobal(pArg1);
                }
            }
        }

        /// <summary>
        /// Same single-buffer handling as requestConnectedDeviceList, through the VU-data entry
        /// point.
        /// </summary>
        public void requestConnectedDeviceVuData(string arg1)
        {
            IntPtr pEx = IntPtr.Zero;
            IntPtr pArg1 = IntPtr.Zero;
            try
            {
                pArg1 = NativeStringHelper.NativeUtf8FromString(arg1);
                AudioConsumerCLR_RequestConnectedDeviceVuData(this.GetObjectPtr(), pArg1, ref pEx);
                AmccException.CheckAndThrow(pEx);
            }
            finally
            {
                if (pArg1 != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pArg1);
                }
            }
        }

        /// <summary>
        /// Sends arg1 as UTF-8 and frees it once the call has returned.
        /// </summary>
        public void respondToConfigurationRequest(string arg1)
        {
            IntPtr pEx = IntPtr.Zero;
            IntPtr pArg1 = IntPtr.Zero;
            try
            {
                pArg1 = NativeStringHelper.NativeUtf8FromString(arg1);
                AudioConsumerCLR_RespondToConfigurationRequest(this.GetObjectPtr(), pArg1, ref pEx);
                AmccException.CheckAndThrow(pEx);
            }
            finally
            {
                if (pArg1 != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pArg1);
                }
            }
        }

        /// <summary>
        /// Same one-buffer lifecycle; the text is not retained on the managed side.
        /// </summary>
        public void sendCustomMessage(string arg1)
        {
            IntPtr pEx = IntPtr.Zero;
            IntPtr pArg1 = IntPtr.Zero;
            try
            {
                pArg1 = NativeStringHelper.NativeUtf8FromString(arg1);
                AudioConsumerCLR_SendCustomMessage(this.GetObjectPtr(), pArg1, ref pEx);
                AmccException.CheckAndThrow(pEx);
            }
            finally
            {
                if (pArg1 != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pArg1);
                }
            }
        }

        /// <summary>
        /// Uses two buffers. If converting arg2 throws, pArg1 is already set and is still freed.
        /// </summary>
        public void connectToVirtualChannel(string arg1, string arg2)
        {
            IntPtr pEx = IntPtr.Zero;
            IntPtr pArg1 = IntPtr.Zero;
            IntPtr pArg2 = IntPtr.Zero;
            try
            {
                pArg1 = NativeStringHelper.NativeUtf8FromString(arg1);
                pArg2 = NativeStringHelper.NativeUtf8FromString(arg2);
                AudioConsumerCLR_ConnectToVirtualChannel(this.GetObjectPtr(), pArg1, pArg2, ref pEx);
                AmccException.CheckAndThrow(pEx);
            }
            finally
            {
                // Each buffer is checked separately, so a partial conversion releases only what
                // was allocated.
                if (pArg1 != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pArg1);
                }
                if (pArg2 != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pArg2);
                }
            }
        }

        /// <summary>
        /// Sends a UTF-8 key and reads back one string the same way the channel property does. An
        /// absent pRefObject yields the empty string.
        /// </summary>
        public string getAudioRelayInfoByKey(string arg1)
        {
            IntPtr pEx = IntPtr.Zero;
            IntPtr pArg1 = IntPtr.Zero;
            string value = "";
            IntPtr pValue = IntPtr.Zero;
            try
            {
                pArg1 = NativeStringHelper.NativeUtf8FromString(arg1);
                pValue = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SingleStringStruct)));
                AudioConsumerCLR_GetAudioRelayInfoByKey(this.GetObjectPtr(), pArg1, pValue, ref pEx);
                AmccException.CheckAndThrow(pEx);
                SingleStringStruct retValue = Marshal.PtrToStructure<SingleStringStruct>(pValue);
                if (retValue.pRefObject != IntPtr.Zero)
                {
                    value = NativeStringHelper.StringFromNativeUtf8(retValue.pData);
                    _ = new GenericRefObject(retValue.pRefObject);
                }
            }
            finally
            {
                // Releases both the input buffer and the result block.
                if (pArg1 != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pArg1);
                }
                if (pValue != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pValue);
                }
            }
            return value;
        }

        /// <summary>
        /// Returns the native Int32 as is rather than a bool. ret starts at 0 but is returned only
        /// after a successful check.
        /// </summary>
        public Int32 isLastSentSecretUnique(string arg1)
        {
            IntPtr pEx = IntPtr.Zero;
            IntPtr pArg1 = IntPtr.Zero;
            Int32 ret = 0;
            try
            {
                pArg1 = NativeStringHelper.NativeUtf8FromString(arg1);
                ret = AudioConsumerCLR_IsLastSentSecretUnique(this.GetObjectPtr(), pArg1, ref pEx);
                AmccException.CheckAndThrow(pEx);
            }
            finally
            {
                if (pArg1 != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pArg1);
                }
            }
            return ret;
        }

        /// <summary>
        /// Same single-buffer lifecycle; the buffer is released as soon as the call returns.
        /// </summary>
        public void sendSecretForInitialPairing(string arg1)
        {
            IntPtr pEx = IntPtr.Zero;
            IntPtr pArg1 = IntPtr.Zero;
            try
            {
                pArg1 = NativeStringHelper.NativeUtf8FromString(arg1);
                AudioConsumerCLR_SendSecretForInitialPairing(this.GetObjectPtr(), pArg1, ref pEx);
                AmccException.CheckAndThrow(pEx);
            }
            finally
            {
                if (pArg1 != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pArg1);
                }
            }
        }

        /// <summary>
        /// Converts four strings in order. If one conversion throws, the buffers already made are
        /// freed in finally, and the later pointers are still zero and skipped.
        /// </summary>
        public void connectToAudioRelayServer(string authorId, string loginName, string relayServerAddress, Int32 relayServerPort, Int32 localPort, string caCertificateFile)
        {
            IntPtr pEx = IntPtr.Zero;
            IntPtr pAuthorId = IntPtr.Zero;
            IntPtr pLoginName = IntPtr.Zero;
            IntPtr pRelayServerAddress = IntPtr.Zero;
            IntPtr pCaCertificateFile = IntPtr.Zero;
            try
            {
                pAuthorId = NativeStringHelper.NativeUtf8FromString(authorId);
                pLoginName = NativeStringHelper.NativeUtf8FromString(loginName);
                pRelayServerAddress = NativeStringHelper.NativeUtf8FromString(relayServerAddress);
                pCaCertificateFile = NativeStringHelper.NativeUtf8FromString(caCertificateFile);
                // The ports pass straight through as Int32; for example, a relayServerPort of 443
                // reaches native code as 443.
                AudioConsumerCLR_ConnectToAudioRelayServer(this.GetObjectPtr(), pAuthorId, pLoginName, pRelayServerAddress, relayServerPort, localPort, pCaCertificateFile, ref pEx);
                AmccException.CheckAndThrow(pEx);
            }
            finally
            {
                if (pAuthorId != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pAuthorId);
                }
                if (pLoginName != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pLoginName);
                }
                if (pRelayServerAddress != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pRelayServerAddress);
                }
                if (pCaCertificateFile != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pCaCertificateFile);
                }
            }
        }

        /// <summary>
        /// Same four-buffer handling as connectToAudioRelayServer, but the address and ports are
        /// replaced by one uri string and the call goes to the AudioConsumerCLR_Connect entry
        /// point.
        /// </summary>
        public void connectToAudioRelayServerViaUri(string authorId, string loginName, string uri, string caCertificateFile)
        {
            IntPtr pEx = IntPtr.Zero;
            IntPtr pAuthorId = IntPtr.Zero;
            IntPtr pLoginName = IntPtr.Zero;
            IntPtr pUri = IntPtr.Zero;
            IntPtr pCaCertificateFile = IntPtr.Zero;
            try
            {
                pAuthorId = NativeStringHelper.NativeUtf8FromString(authorId);
                pLoginName = NativeStringHelper.NativeUtf8FromString(loginName);
                pUri = NativeStringHelper.NativeUtf8FromString(uri);
                pCaCertificateFile = NativeStringHelper.NativeUtf8FromString(caCertificateFile);
                AudioConsumerCLR_Connect(this.GetObjectPtr(), pAuthorId, pLoginName, pUri, pCaCertificateFile, ref pEx);
                AmccException.CheckAndThrow(pEx);
            }
            finally
            {
                if (pAuthorId != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pAuthorId);
                }
                if (pLoginName != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pLoginName);
                }
                if (pUri != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pUri);
                }
                if (pCaCertificateFile != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pCaCertificateFile);
                }
            }
        }

        public bool isRecording()
        {
            IntPtr pEx = IntPtr.Zero;
            // Non-zero means true, as in isConnected, and the value is used only if the check
            // passes.
            bool ret = Convert.ToBoolean(AudioConsumerCLR_IsRecording(this.GetObjectPtr(), ref pEx));
            AmccException.CheckAndThrow(pEx);
            return ret;
        }

        /// <summary>
        /// Parameterless command with the usual call-then-check shape.
        /// </summary>
        public void processAudioStream()
        {
            IntPtr pEx = IntPtr.Zero;
            AudioConsumerCLR_ProcessAudioStream(this.GetObjectPtr(), ref pEx);
            AmccException.CheckAndThrow(pEx);
        }

        /// <summary>
        /// Sends arg1 as UTF-8 and frees it after the call.
        /// </summary>
        public void cancelAudioProcessing(string arg1)
        {
            IntPtr pEx = IntPtr.Zero;
            IntPtr pArg1 = IntPtr.Zero;
            try
            {
                pArg1 = NativeStringHelper.NativeUtf8FromString(arg1);
                AudioConsumerCLR_CancelAudioProcessing(this.GetObjectPtr(), pArg1, ref pEx);
                AmccException.CheckAndThrow(pEx);
            }
            finally
            {
                if (pArg1 != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pArg1);
                }
            }
        }

        /// <summary>
        /// Same lifecycle, passing the device string to SelectRecordingDevice.
        /// </summary>
        public void selectRecordingDevice(string arg1)
        {
            IntPtr pEx = IntPtr.Zero;
            IntPtr pArg1 = IntPtr.Zero;
            try
            {
                pArg1 = NativeStringHelper.NativeUtf8FromString(arg1);
                AudioConsumerCLR_SelectRecordingDevice(this.GetObjectPtr(), pArg1, ref pEx);
                AmccException.CheckAndThrow(pEx);
            }
            finally
            {
                if (pArg1 != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pArg1);
                }
            }
        }

        /// <summary>
        /// Same one-buffer lifecycle, using the RespondToRecordingTriggersRequest entry point.
        /// </summary>
        public void respondToRecordingTriggersRequest(string arg1)
        {
            IntPtr pEx = IntPtr.Zero;
            IntPtr pArg1 = IntPtr.Zero;
            try
            {
                pArg1 = NativeStringHelper.NativeUtf8FromString(arg1);
                AudioConsumerCLR_RespondToRecordingTriggersRequest(this.GetObjectPtr(), pArg1, ref pEx);
                AmccException.CheckAndThrow(pEx);
            }
            finally
            {
                if (pArg1 != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pArg1);
                }
            }
        }

        public Int32 getRemoteVadLoadState()
        {
            IntPtr pEx = IntPtr.Zero;
            // The raw Int32 is returned unchanged once the error check passes.
            Int32 ret = AudioConsumerCLR_GetRemoteVadLoadState(this.GetObjectPtr(), ref pEx);
            AmccException.CheckAndThrow(pEx);
            return ret;
        }

    }
}
