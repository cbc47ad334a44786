/*
 * Wraps a native audio producer object from the AnyModalCaptureCLR library as a .NET class that
 * COM clients can also use, and every property, method and event forwards to functions that
 * library exports. Each call passes the native handle from GetObjectPtr() and an error slot pEx
 * that starts at IntPtr.Zero. AmccException.CheckAndThrow inspects that slot right after the
 * native call returns. Strings go in as UTF-8 buffers on the unmanaged heap, which are freed in
 * finally blocks, and come back through a caller-allocated SingleStringStruct. Each event
 * registers its native callback only when its first managed handler arrives and unregisters it
 * when the last one leaves, under one lock shared by all events.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop.AnyModalCaptureCLR
{
	/// <summary>
	/// With ClassInterfaceType.None, COM clients get no generated class interface and reach the
	/// object only through the interfaces it implements, such as IAudioProducer. The fixed Guid
	/// gives the COM class a stable identity across builds.
	/// </summary>
	[ComVisible(true)]
	[Guid("E3147EFB-0BF4-4C6B-A0B8-AF9530D708D8")]
	[ClassInterface(ClassInterfaceType.None)]
	public class AudioProducer : RefObject, IAudioProducer
	{
		#region Generated Stubs
		/// <summary>
		/// Each Add...Callback import receives a function pointer that the marshaller builds from a
		/// managed delegate of the Cdecl type declared further down, so the calling convention here
		/// and on that delegate must agree. The native side holds the pointer after this call
		/// returns, which is why the event accessors keep the delegate in a field.
		/// </summary>
		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_AddRecordingDeviceSelectionRequestCallback(IntPtr self, [MarshalAs(UnmanagedType.FunctionPtr)] AnyModalCaptureCLR_StringCallback pCallback, ref IntPtr pEx);

		/// <summary>
		/// Removal passes only the handle and the error slot, so the native side identifies the
		/// callback by the export called rather than by the pointer registered earlier.
		/// </summary>
		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_RemoveRecordingDeviceSelectionRequestCallback(IntPtr self, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_AddResponseToRecordingTriggersRequestCallback(IntPtr self, [MarshalAs(UnmanagedType.FunctionPtr)] AnyModalCaptureCLR_StringCallback pCallback, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_RemoveResponseToRecordingTriggersRequestCallback(IntPtr self, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_AddConnectedDeviceListRequestCallback(IntPtr self, [MarshalAs(UnmanagedType.FunctionPtr)] AnyModalCaptureCLR_StringCallback pCallback, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_RemoveConnectedDeviceListRequestCallback(IntPtr self, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_AddConnectedDeviceVuDataRequestCallback(IntPtr self, [MarshalAs(UnmanagedType.FunctionPtr)] AnyModalCaptureCLR_StringCallback pCallback, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_RemoveConnectedDeviceVuDataRequestCallback(IntPtr self, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_AddRegisterAudioConsumerCallback(IntPtr self, [MarshalAs(UnmanagedType.FunctionPtr)] AnyModalCaptureCLR_StringCallback pCallback, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_RemoveRegisterAudioConsumerCallback(IntPtr self, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_AddPairedConsumerChangedCallback(IntPtr self, [MarshalAs(UnmanagedType.FunctionPtr)] AnyModalCaptureCLR_StringCallback pCallback, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_RemovePairedConsumerChangedCallback(IntPtr self, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_AddUnregisterAudioConsumerCallback(IntPtr self, [MarshalAs(UnmanagedType.FunctionPtr)] AnyModalCaptureCLR_StringCallback pCallback, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_RemoveUnregisterAudioConsumerCallback(IntPtr self, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_AddStartRecordingRequestNotificationCallback(IntPtr self, [MarshalAs(UnmanagedType.FunctionPtr)] AnyModalCaptureCLR_StringCallback pCallback, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_RemoveStartRecordingRequestNotificationCallback(IntPtr self, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_AddStopRecordingRequestNotificationCallback(IntPtr self, [MarshalAs(UnmanagedType.FunctionPtr)] AnyModalCaptureCLR_StringCallback pCallback, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_RemoveStopRecordingRequestNotificationCallback(IntPtr self, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_AddCancelAudioProcessingCallback(IntPtr self, [MarshalAs(UnmanagedType.FunctionPtr)] AnyModalCaptureCLR_StringCallback pCallback, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_RemoveCancelAudioProcessingCallback(IntPtr self, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_AddResponseToConfigurationRequestCallback(IntPtr self, [MarshalAs(UnmanagedType.FunctionPtr)] AnyModalCaptureCLR_StringCallback pCallback, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_RemoveResponseToConfigurationRequestCallback(IntPtr self, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_AddCustomMessageReceivedCallback(IntPtr self, [MarshalAs(UnmanagedType.FunctionPtr)] AnyModalCaptureCLR_StringCallback pCallback, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_RemoveCustomMessageReceivedCallback(IntPtr self, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_AddLocalVadLoadStateChangeCallback(IntPtr self, [MarshalAs(UnmanagedType.FunctionPtr)] AnyModalCaptureCLR_StringCallback pCallback, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_RemoveLocalVadLoadStateChangeCallback(IntPtr self, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_AddAudioAlertDeviceStateChangedCallback(IntPtr self, [MarshalAs(UnmanagedType.FunctionPtr)] AnyModalCaptureCLR_StringCallback pCallback, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_RemoveAudioAlertDeviceStateChangedCallback(IntPtr self, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_AddAudioAlertAudioLevelCallback(IntPtr self, [MarshalAs(UnmanagedType.FunctionPtr)] AnyModalCaptureCLR_StringCallback pCallback, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_RemoveAudioAlertAudioLevelCallback(IntPtr self, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_AddAudioAlertAudioAlertCallback(IntPtr self, [MarshalAs(UnmanagedType.FunctionPtr)] AnyModalCaptureCLR_StringCallback pCallback, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_RemoveAudioAlertAudioAlertCallback(IntPtr self, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_AddAudioAlertAudioAvailableFromUnselectedMicrophoneCallback(IntPtr self, [MarshalAs(UnmanagedType.FunctionPtr)] AnyModalCaptureCLR_StringCallback pCallback, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_RemoveAudioAlertAudioAvailableFromUnselectedMicrophoneCallback(IntPtr self, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_AddAudioAlertAudioDeviceChannelChangeCallback(IntPtr self, [MarshalAs(UnmanagedType.FunctionPtr)] AnyModalCaptureCLR_StringCallback pCallback, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_RemoveAudioAlertAudioDeviceChannelChangeCallback(IntPtr self, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_AddAudioAlertSpeechDetectedCallback(IntPtr self, [MarshalAs(UnmanagedType.FunctionPtr)] AnyModalCaptureCLR_StringCallback pCallback, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_RemoveAudioAlertSpeechDetectedCallback(IntPtr self, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_AddAudioAlertSilenceDetectedCallback(IntPtr self, [MarshalAs(UnmanagedType.FunctionPtr)] AnyModalCaptureCLR_StringCallback pCallback, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_RemoveAudioAlertSilenceDetectedCallback(IntPtr self, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_AddAudioAlertAddDiagnosticAudioStreamCallback(IntPtr self, [MarshalAs(UnmanagedType.FunctionPtr)] AnyModalCaptureCLR_StringCallback pCallback, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_RemoveAudioAlertAddDiagnosticAudioStreamCallback(IntPtr self, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_AddAudioAlertSpeechEndedCallback(IntPtr self, [MarshalAs(UnmanagedType.FunctionPtr)] AnyModalCaptureCLR_StringCallback pCallback, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_RemoveAudioAlertSpeechEndedCallback(IntPtr self, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_AddTagAudioAsForegroundSpeechRequestNotificationCallback(IntPtr self, [MarshalAs(UnmanagedType.FunctionPtr)] AnyModalCaptureCLR_StringCallback pCallback, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_RemoveTagAudioAsForegroundSpeechRequestNotificationCallback(IntPtr self, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_AddNtpStatusChangeCallback(IntPtr self, [MarshalAs(UnmanagedType.FunctionPtr)] AnyModalCaptureCLR_StringCallback pCallback, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_RemoveNtpStatusChangeCallback(IntPtr self, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_AddNtpSyncResultRecomputedCallback(IntPtr self, [MarshalAs(UnmanagedType.FunctionPtr)] AnyModalCaptureCLR_StringCallback pCallback, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_RemoveNtpSyncResultRecomputedCallback(IntPtr self, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_AddUpdateRecognizerInfoCallback(IntPtr self, [MarshalAs(UnmanagedType.FunctionPtr)] AnyModalCaptureCLR_StringCallback pCallback, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_RemoveUpdateRecognizerInfoCallback(IntPtr self, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_AddWakeWordVadLoadErrorCallback(IntPtr self, [MarshalAs(UnmanagedType.FunctionPtr)] AnyModalCaptureCLR_StringCallback pCallback, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_RemoveWakeWordVadLoadErrorCallback(IntPtr self, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_AddApplicationModeChangedCallback(IntPtr self, [MarshalAs(UnmanagedType.FunctionPtr)] AnyModalCaptureCLR_StringCallback pCallback, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_RemoveApplicationModeChangedCallback(IntPtr self, ref IntPtr pEx);

		/// <summary>
		/// String getters take pValue, a buffer the caller allocates with room for one
		/// SingleStringStruct, and the native side writes its result there instead of returning it.
		/// </summary>
		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_GetStatus(IntPtr self, IntPtr pValue, ref IntPtr pEx);

		/// <summary>
		/// Scalar getters return the value directly, but errors still arrive through pEx, so the
		/// wrappers only hand the result on after CheckAndThrow has passed.
		/// </summary>
		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern int AudioProducerCLR_GetCurrentTransmissionLagInMs(IntPtr self, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_GetCurrentRecordingGroup(IntPtr self, IntPtr pValue, ref IntPtr pEx);

		/// <summary>
		/// Setters receive a UTF-8 buffer that the wrapper frees as soon as the call returns, so
		/// anything the native side keeps beyond the call has to be its own copy.
		/// </summary>
		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_SetCurrentRecordingGroup(IntPtr self, IntPtr value, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_GetRecordingDevice(IntPtr self, IntPtr pValue, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_SetRecordingDevice(IntPtr self, IntPtr value, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern int AudioProducerCLR_GetRecordingGainLocal(IntPtr self, ref IntPtr pEx);

		/// <summary>
		/// Enum-valued results cross the boundary as int and are cast to the managed enum in the
		/// wrapper.
		/// </summary>
		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern int AudioProducerCLR_GetMicrophoneRecordingState(IntPtr self, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_GetAuthorId(IntPtr self, IntPtr pValue, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_GetChannel(IntPtr self, IntPtr pValue, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_GetLoginName(IntPtr self, IntPtr pValue, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern int AudioProducerCLR_GetApplicationMode(IntPtr self, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern float AudioProducerCLR_GetLpower(IntPtr self, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern float AudioProducerCLR_GetConversationLpower(IntPtr self, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_SetRecordingGain(IntPtr self, int value, ref IntPtr pEx);

		/// <summary>
		/// The address, certificate, identity, device and channel values travel as separate UTF-8
		/// pointers and the port as a plain int. ConnectViaUri below takes the same fields with a
		/// single uri in place of address and port.
		/// </summary>
		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_Connect(IntPtr self, IntPtr address, int port, IntPtr certificateInfo, IntPtr authorId, IntPtr loginName, IntPtr publishedDeviceName, IntPtr localRecordingDeviceName, IntPtr channel, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_ConnectViaUri(IntPtr self, IntPtr uri, IntPtr certificateInfo, IntPtr authorId, IntPtr loginName, IntPtr publishedDeviceName, IntPtr localRecordingDeviceName, IntPtr channel, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_Disconnect(IntPtr self, ref IntPtr pEx);

		/// <summary>
		/// Boolean results come back as int, and the wrappers turn any non-zero value into true.
		/// </summary>
		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern int AudioProducerCLR_IsConnected(IntPtr self, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_Ping(IntPtr self, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_ConnectToVirtualChannel(IntPtr self, IntPtr arg1, IntPtr arg2, IntPtr arg3, IntPtr arg4, IntPtr arg5, int arg6, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_UpdateAudioProducerInfo(IntPtr self, IntPtr loginName, IntPtr publishedDeviceName, IntPtr localRecordingDeviceName, ref IntPtr pEx);

		/// <summary>
		/// Both compression values pass as plain ints with no range check on the managed side.
		/// </summary>
		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_SetCompressionParameters(IntPtr self, int quality, int complexity, ref IntPtr pEx);

		/// <summary>
		/// The int argument selects the entry, and the result lands in the caller's
		/// SingleStringStruct buffer like the other string getters.
		/// </summary>
		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_GetAudioRelayInfoByIndex(IntPtr self, int arg1, IntPtr pValue, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_SignalDeviceButtonPress(IntPtr self, IntPtr arg1, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_RequestRecordingTriggers(IntPtr self, IntPtr arg1, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_SignalDeviceDisconnected(IntPtr self, IntPtr arg1, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_StartAggressiveGainAdjustment(IntPtr self, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_EndAggressiveGainAdjustment(IntPtr self, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_RequestAuthorIdForInitialPairing(IntPtr self, IntPtr arg1, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_RespondToConnectedDeviceListRequest(IntPtr self, IntPtr arg1, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_RespondToConnectedDeviceVuDataRequest(IntPtr self, IntPtr arg1, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_ResumeRecording(IntPtr self, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_ResumeAmbientRecording(IntPtr self, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_SuspendRecording(IntPtr self, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_RequestConfiguration(IntPtr self, IntPtr arg1, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_SignalDeviceConnected(IntPtr self, IntPtr arg1, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_LogRemoteMessage(IntPtr self, IntPtr arg1, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_SendCustomMessage(IntPtr self, IntPtr arg1, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern int AudioProducerCLR_IsPaired(IntPtr self, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern int AudioProducerCLR_IsRecording(IntPtr self, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_SetStorageManagerPath(IntPtr self, IntPtr storageManagerPath, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_LoadVad(IntPtr self, int vadType, IntPtr vadParameters, ref IntPtr pEx);

		/// <summary>
		/// Returns a 64-bit long, unlike the other numeric getters, which use int or float.
		/// </summary>
		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern long AudioProducerCLR_GetAudioConsumerTimeMs(IntPtr self, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern int AudioProducerCLR_GetAudioConsumerInterfaceVersion(IntPtr self, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern int AudioProducerCLR_GetNtpStatus(IntPtr self, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern int AudioProducerCLR_GetNtpSyncResult(IntPtr self, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
		private static extern void AudioProducerCLR_GetRecognizerInfoJson(IntPtr self, IntPtr pValue, ref IntPtr pEx);
		#endregion

		/// <summary>
		/// Takes a pointer to an existing native object rather than creating one. The base
		/// RefObject keeps it, and every call below obtains it again through GetObjectPtr().
		/// </summary>
		public AudioProducer(IntPtr objP) : base(objP)
		{
		}

		/// <summary>
		/// Runs on the finalizer thread when the wrapper is collected without being disposed.
		/// Passing false follows the dispose pattern: only unmanaged state is dealt with, because
		/// other managed objects may already have been finalized.
		/// </summary>
		~AudioProducer()
		{
			Dispose(false);
		}


		/// <summary>
		/// The signature every native event callback uses is a single pointer to a UTF-8 string.
		/// UnmanagedFunctionPointer with Cdecl fixes how the thunk created for a delegate of this
		/// type receives that argument.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void AnyModalCaptureCLR_StringCallback(IntPtr arg1);

		/// <summary>
		/// Managed multicast list of subscribers for this event. Null means no subscriber and, as
		/// far as the accessors track it, no native registration.
		/// </summary>
		private RecordingDeviceSelectionRequestEventHandler _recordingDeviceSelectionRequest;
		/// <summary>
		/// Keeps the delegate whose function pointer native code holds reachable. The garbage
		/// collector does not see the native copy, and a collected delegate would leave native code
		/// calling a dead thunk.
		/// </summary>
		private AnyModalCaptureCLR_StringCallback _recordingDeviceSelectionRequestCallback;
		/// <summary>
		/// One lock guards the add and remove accessors of every event in this class, so
		/// registrations for different events are serialized as well.
		/// </summary>
		private readonly object _lockObject = new object();

		/// <summary>
		/// Native code calls this through the registered pointer. pJson is decoded first, and the
		/// null-conditional invoke then reads the handler list once. A handler removed on another
		/// thread after that read can therefore still receive this call.
		/// </summary>
		private void AudioProducer_RecordingDeviceSelectionRequest(IntPtr pJson)
		{
			// The empty catch stops exceptions from decoding or from a subscriber from unwinding
			// into the native caller. Because a multicast invoke stops at the first throw, later
			// subscribers miss that one callback.
			try
			{
				string json = NativeStringHelper.StringFromNativeUtf8(pJson);
				_recordingDeviceSelectionRequest?.Invoke(this, json);
			}
			catch
			{
			}
		}
		/// <summary>
		/// Custom accessors are used instead of a field-like event so that the native registration
		/// follows whether any managed handler exists.
		/// </summary>
		public event RecordingDeviceSelectionRequestEventHandler recordingDeviceSelectionRequest
		{
			add
			{
				lock (_lockObject)
				{
					// Only the step from no handlers to one registers natively; later adds only
					// extend the managed list. If CheckAndThrow throws, the += below is skipped,
					// the list stays null, and the next add tries the native registration again.
					if (_recordingDeviceSelectionRequest == null)
					{
						IntPtr pEx = IntPtr.Zero;
						// The delegate is stored before it is passed to native code, so it is
						// already rooted when the function pointer leaves managed hands.
						_recordingDeviceSelectionRequestCallback = new AnyModalCaptureCLR_StringCallback(AudioProducer_RecordingDeviceSelectionRequest);
						AudioProducerCLR_AddRecordingDeviceSelectionRequestCallback(GetObjectPtr(), _recordingDeviceSelectionRequestCallback, ref pEx);
						AmccException.CheckAndThrow(pEx);
					}
					// Adding the same handler twice puts it in the list twice. It then runs twice
					// per callback and must be removed twice before the native callback is
					// dropped.
					_recordingDeviceSelectionRequest += value;
				}
			}
			remove
			{
				lock (_lockObject)
				{
					// A remove with no handlers returns without a native call, so unmatched
					// removes never reach the library.
					if (_recordingDeviceSelectionRequest == null)
						return;
					// Removing a handler that is not in the list leaves the list unchanged. Only
					// removing the last real entry turns it null and triggers the native removal.
					_recordingDeviceSelectionRequest -= value;
					if (_recordingDeviceSelectionRequest == null)
					{
						IntPtr pEx = IntPtr.Zero;
						// The callback field is cleared after the native removal and before the
						// error check, so it is dropped even when CheckAndThrow then throws.
						AudioProducerCLR_RemoveRecordingDeviceSelectionRequestCallback(GetObjectPtr(), ref pEx);
						_recordingDeviceSelectionRequestCallback = null;
						AmccException.CheckAndThrow(pEx);
					}
				}
			}
		}
		/// <summary>
		/// Handler list and rooted callback for the response to requestRecordingTriggers. The
		/// accessors follow the same first-add and last-remove rule as the event above.
		/// </summary>
		private ResponseToRecordingTriggersRequestEventHandler _responseToRecordingTriggersRequest;
		private AnyModalCaptureCLR_StringCallback _responseToRecordingTriggersRequestCallback;

		/// <summary>
		/// Decodes the UTF-8 payload and forwards it with this producer as sender. Exceptions stop
		/// here and never reach the native caller.
		/// </summary>
		private void AudioProducer_ResponseToRecordingTriggersRequest(IntPtr pJson)
		{
			try
			{
				string json = NativeStringHelper.StringFromNativeUtf8(pJson);
				_responseToRecordingTriggersRequest?.Invoke(this, json);
			}
			catch
			{
			}
		}
		public event ResponseToRecordingTriggersRequestEventHandler responseToRecordingTriggersRequest
		{
			add
			{
				lock (_lockObject)
				{
					// With handlers A and B added in turn, the native add runs once, for A. B only
					// joins the managed list.
					if (_responseToRecordingTriggersRequest == null)
					{
						IntPtr pEx = IntPtr.Zero;
						_responseToRecordingTriggersRequestCallback = new AnyModalCaptureCLR_StringCallback(AudioProducer_ResponseToRecordingTriggersRequest);
						AudioProducerCLR_AddResponseToRecordingTriggersRequestCallback(GetObjectPtr(), _responseToRecordingTriggersRequestCallback, ref pEx);
						AmccException.CheckAndThrow(pEx);
					}
					_responseToRecordingTriggersRequest += value;
				}
			}
			remove
			{
				lock (_lockObject)
				{
					// Continuing that example, removing B leaves A, so no native call is made.
					// Removing A then empties the list and unregisters the callback.
					if (_responseToRecordingTriggersRequest == null)
						return;
					_responseToRecordingTriggersRequest -= value;
					if (_responseToRecordingTriggersRequest == null)
					{
						IntPtr pEx = IntPtr.Zero;
						AudioProducerCLR_RemoveResponseToRecordingTriggersRequestCallback(GetObjectPtr(), ref pEx);
						_responseToRecordingTriggersRequestCallback = null;
						AmccException.CheckAndThrow(pEx);
					}
				}
			}
		}
		/// <summary>
		/// Subscribers for the native request for a connected-device list. The answer goes back
		/// through respondToConnectedDeviceListRequest, which handlers call themselves; this class
		/// does not link the two.
		/// </summary>
		private ConnectedDeviceListRequestEventHandler _connectedDeviceListRequest;
		private AnyModalCaptureCLR_StringCallback _connectedDeviceListRequestCallback;

		/// <summary>
		/// The payload string is passed on as decoded. A null or invalid pointer becomes whatever
		/// StringFromNativeUtf8 returns, or an exception that the catch absorbs.
		/// </summary>
		private void AudioProducer_ConnectedDeviceListRequest(IntPtr pJson)
		{
			try
			{
				string json = NativeStringHelper.StringFromNativeUtf8(pJson);
				_connectedDeviceListRequest?.Invoke(this, json);
			}
			catch
			{
			}
		}
		public event ConnectedDeviceListRequestEventHandler connectedDeviceListRequest
		{
			add
			{
				lock (_lockObject)
				{
					// Native registration happens inside the lock, so two threads adding the first
					// handler at once cannot both register.
					if (_connectedDeviceListRequest == null)
					{
						IntPtr pEx = IntPtr.Zero;
						_connectedDeviceListRequestCallback = new AnyModalCaptureCLR_StringCallback(AudioProducer_ConnectedDeviceListRequest);
						AudioProducerCLR_AddConnectedDeviceListRequestCallback(GetObjectPtr(), _connectedDeviceListRequestCallback, ref pEx);
						AmccException.CheckAndThrow(pEx);
					}
					_connectedDeviceListRequest += value;
				}
			}
			remove
			{
				lock (_lockObject)
				{
					if (_connectedDeviceListRequest == null)
						return;
					_connectedDeviceListRequest -= value;
					if (_connectedDeviceListRequest == null)
					{
						IntPtr pEx = IntPtr.Zero;
						// The native removal runs while the lock is held, so a concurrent add
						// cannot re-register between the removal and the clearing of the field.
						AudioProducerCLR_RemoveConnectedDeviceListRequestCallback(GetObjectPtr(), ref pEx);
						_connectedDeviceListRequestCallback = null;
						AmccException.CheckAndThrow(pEx);
					}
				}
			}
		}
		/// <summary>
		/// Subscribers for VU data requests. Replies go out through
		/// respondToConnectedDeviceVuDataRequest.
		/// </summary>
		private ConnectedDeviceVuDataRequestEventHandler _connectedDeviceVuDataRequest;
		private AnyModalCaptureCLR_StringCallback _connectedDeviceVuDataRequestCallback;

		/// <summary>
		/// May be called as often as the native side sends requests. Each call decodes a fresh
		/// managed string before any handler runs.
		/// </summary>
		private void AudioProducer_ConnectedDeviceVuDataRequest(IntPtr pJson)
		{
			try
			{
				string json = NativeStringHelper.StringFromNativeUtf8(pJson);
				_connectedDeviceVuDataRequest?.Invoke(this, json);
			}
			catch
			{
			}
		}
		public event ConnectedDeviceVuDataRequestEventHandler connectedDeviceVuDataRequest
		{
			add
			{
				lock (_lockObject)
				{
					// The first subscriber creates a new delegate instance, so after a full remove
					// and re-add the native side receives a different function pointer than
					// before.
					if (_connectedDeviceVuDataRequest == null)
					{
						IntPtr pEx = IntPtr.Zero;
						_connectedDeviceVuDataRequestCallback = new AnyModalCaptureCLR_StringCallback(AudioProducer_ConnectedDeviceVuDataRequest);
						AudioProducerCLR_AddConnectedDeviceVuDataRequestCallback(GetObjectPtr(), _connectedDeviceVuDataRequestCallback, ref pEx);
						AmccException.CheckAndThrow(pEx);
					}
					_connectedDeviceVuDataRequest += value;
				}
			}
			remove
			{
				lock (_lockObject)
				{
					if (_connectedDeviceVuDataRequest == null)
						return;
					_connectedDeviceVuDataRequest -= value;
					// When this check finds the list empty, the native callback is torn down; a
					// handler still in the list keeps it alive.
					if (_connectedDeviceVuDataRequest == null)
					{
						IntPtr pEx = IntPtr.Zero;
						AudioProducerCLR_RemoveConnectedDeviceVuDataRequestCallback(GetObjectPtr(), ref pEx);
						_connectedDeviceVuDataRequestCallback = null;
						AmccException.CheckAndThrow(pEx);
					}
				}
			}
		}
		/// <summary>
		/// Subscribers notified through the register-consumer callback. The payload reaches them as
		/// a string without parsing.
		/// </summary>
		private RegisterAudioConsumerEventHandler _registerAudioConsumer;
		private AnyModalCaptureCLR_StringCallback _registerAudioConsumerCallback;

		/// <summary>
		/// The sender passed to handlers is this wrapper, not the native object, so handlers can
		/// call back into the same instance.
		/// </summary>
		private void AudioProducer_RegisterAudioConsumer(IntPtr pJson)
		{
			try
			{
				string json = NativeStringHelper.StringFromNativeUtf8(pJson);
				_registerAudioConsumer?.Invoke(this, json);
			}
			catch
			{
			}
		}
		public event RegisterAudioConsumerEventHandler registerAudioConsumer
		{
			add
			{
				lock (_lockObject)
				{
					// A failure here leaves _registerAudioConsumerCallback pointing at the new
					// delegate while the handler list stays null. The next successful add
					// overwrites it.
					if (_registerAudioConsumer == null)
					{
						IntPtr pEx = IntPtr.Zero;
						_registerAudioConsumerCallback = new AnyModalCaptureCLR_StringCallback(AudioProducer_RegisterAudioConsumer);
						AudioProducerCLR_AddRegisterAudioConsumerCallback(GetObjectPtr(), _registerAudioConsumerCallback, ref pEx);
						AmccException.CheckAndThrow(pEx);
					}
					_registerAudioConsumer += value;
				}
			}
			remove
			{
				lock (_lockObject)
				{
					if (_registerAudioConsumer == null)
						return;
					_registerAudioConsumer -= value;
					// Becomes null only when the removed handler was the last one, for example
					// after one add and one matching remove.
					if (_registerAudioConsumer == null)
					{
						IntPtr pEx = IntPtr.Zero;
						AudioProducerCLR_RemoveRegisterAudioConsumerCallback(GetObjectPtr(), ref pEx);
						_registerAudioConsumerCallback = null;
						AmccException.CheckAndThrow(pEx);
					}
				}
			}
		}
		/// <summary>
		/// Subscribers told when the paired consumer changes. isPaired below gives the current
		/// state on demand, independent of this event.
		/// </summary>
		private PairedConsumerChangedEventHandler _pairedConsumerChanged;
		private AnyModalCaptureCLR_StringCallback _pairedConsumerChangedCallback;

		/// <summary>
		/// The handler list is read without taking _lockObject, so callbacks never wait on a thread
		/// that is adding or removing handlers.
		/// </summary>
		private void AudioProducer_PairedConsumerChanged(IntPtr pJson)
		{
			try
			{
				string json = NativeStringHelper.StringFromNativeUtf8(pJson);
				_pairedConsumerChanged?.Invoke(this, json);
			}
			catch
			{
			}
		}
		public event PairedConsumerChangedEventHandler pairedConsumerChanged
		{
			add
			{
				lock (_lockObject)
				{
					// Registration is lazy, so the native side has no callback for this event
					// until someone subscribes, and notifications sent before that point reach no
					// handler.
					if (_pairedConsumerChanged == null)
					{
						IntPtr pEx = IntPtr.Zero;
						_pairedConsumerChangedCallback = new AnyModalCaptureCLR_StringCallback(AudioProducer_PairedConsumerChanged);
						AudioProducerCLR_AddPairedConsumerChangedCallback(GetObjectPtr(), _pairedConsumerChangedCallback, ref pEx);
						AmccException.CheckAndThrow(pEx);
					}
					_pairedConsumerChanged += value;
				}
			}
			remove
			{
				lock (_lockObject)
				{
					if (_pairedConsumerChanged == null)
						return;
					_pairedConsumerChanged -= value;
					// A handler removed during an in-flight callback may still run for that
					// callback, because the thunk already holds the old list.
					if (_pairedConsumerChanged == null)
					{
						IntPtr pEx = IntPtr.Zero;
						AudioProducerCLR_RemovePairedConsumerChangedCallback(GetObjectPtr(), ref pEx);
						_pairedConsumerChangedCallback = null;
						AmccException.CheckAndThrow(pEx);
					}
				}
			}
		}
		/// <summary>
		/// Subscribers for the unregister-consumer callback, the counterpart of
		/// registerAudioConsumer above, with separate native exports.
		/// </summary>
		private UnregisterAudioConsumerEventHandler _unregisterAudioConsumer;
		private AnyModalCaptureCLR_StringCallback _unregisterAudioConsumerCallback;

		/// <summary>
		/// The string handed to subscribers is a managed copy, so it stays valid after the native
		/// callback returns.
		/// </summary>
		private void AudioProducer_UnregisterAudioConsumer(IntPtr pJson)
		{
			try
			{
				string json = NativeStringHelper.StringFromNativeUtf8(pJson);
				_unregisterAudioConsumer?.Invoke(this, json);
			}
			catch
			{
			}
		}
		public event UnregisterAudioConsumerEventHandler unregisterAudioConsumer
		{
			add
			{
				lock (_lockObject)
				{
					// The native add receives GetObjectPtr(), so the callback is tied to this
					// particular native producer object.
					if (_unregisterAudioConsumer == null)
					{
						IntPtr pEx = IntPtr.Zero;
						_unregisterAudioConsumerCallback = new AnyModalCaptureCLR_StringCallback(AudioProducer_UnregisterAudioConsumer);
						AudioProducerCLR_AddUnregisterAudioConsumerCallback(GetObjectPtr(), _unregisterAudioConsumerCallback, ref pEx);
						AmccException.CheckAndThrow(pEx);
					}
					_unregisterAudioConsumer += value;
				}
			}
			remove
			{
				lock (_lockObject)
				{
					if (_unregisterAudioConsumer == null)
						return;
					_unregisterAudioConsumer -= value;
					// Unregistering natively once the list is empty means the native side stops
					// calling into this wrapper for this event.
					if (_unregisterAudioConsumer == null)
					{
						IntPtr pEx = IntPtr.Zero;
						AudioProducerCLR_RemoveUnregisterAudioConsumerCallback(GetObjectPtr(), ref pEx);
						_unregisterAudioConsumerCallback = null;
						AmccException.CheckAndThrow(pEx);
					}
				}
			}
		}
		/// <summary>
		/// Subscribers for start-recording request notifications. The wrapper only relays them; any
		/// reaction, such as resumeRecording, is up to the handlers.
		/// </summary>
		private StartRecordingRequestNotificationEventHandler _startRecordingRequestNotification;
		private AnyModalCaptureCLR_StringCallback _startRecordingRequestNotificationCallback;

		/// <summary>
		/// Runs on whatever thread the native side calls it from. Handlers must do their own
		/// marshalling to a UI thread if they need one.
		/// </summary>
		private void AudioProducer_StartRecordingRequestNotification(IntPtr pJson)
		{
			try
			{
				string json = NativeStringHelper.StringFromNativeUtf8(pJson);
				_startRecordingRequestNotification?.Invoke(this, json);
			}
			catch
			{
			}
		}
		public event StartRecordingRequestNotificationEventHandler startRecordingRequestNotification
		{
			add
			{
				lock (_lockObject)
				{
					// The null test and the native add are one step under the lock, which keeps
					// the managed list and the native registration in agreement.
					if (_startRecordingRequestNotification == null)
					{
						IntPtr pEx = IntPtr.Zero;
						_startRecordingRequestNotificationCallback = new AnyModalCaptureCLR_StringCallback(AudioProducer_StartRecordingRequestNotification);
						AudioProducerCLR_AddStartRecordingRequestNotificationCallback(GetObjectPtr(), _startRecordingRequestNotificationCallback, ref pEx);
						AmccException.CheckAndThrow(pEx);
					}
					_startRecordingRequestNotification += value;
				}
			}
			remove
			{
				lock (_lockObject)
				{
					if (_startRecordingRequestNotification == null)
						return;
					_startRecordingRequestNotification -= value;
					// This test is made after -= has produced the new list, so it reflects the
					// state after the removal.
					if (_startRecordingRequestNotification == null)
					{
						IntPtr pEx = IntPtr.Zero;
						AudioProducerCLR_RemoveStartRecordingRequestNotificationCallback(GetObjectPtr(), ref pEx);
						_startRecordingRequestNotificationCallback = null;
						AmccException.CheckAndThrow(pEx);
					}
				}
			}
		}
		/// <summary>
		/// Subscribers for stop-recording request notifications. They are independent of the start
		/// notification above: each has its own field, callback and native exports.
		/// </summary>
		private StopRecordingRequestNotificationEventHandler _stopRecordingRequestNotification;
		private AnyModalCaptureCLR_StringCallback _stopRecordingRequestNotificationCallback;

		/// <summary>
		/// An exception from one handler skips the handlers after it for this call only; the next
		/// callback starts again with the full list.
		/// </summary>
		private void AudioProducer_StopRecordingRequestNotification(IntPtr pJson)
		{
			try
			{
				string json = NativeStringHelper.StringFromNativeUtf8(pJson);
				_stopRecordingRequestNotification?.Invoke(this, json);
			}
			catch
			{
			}
		}
		public event StopRecordingRequestNotificationEventHandler stopRecordingRequestNotification
		{
			add
			{
				lock (_lockObject)
				{
					// If GetObjectPtr() or the native add throws, the lock is released by the lock
					// statement and the handler is not added.
					if (_stopRecordingRequestNotification == null)
					{
						IntPtr pEx = IntPtr.Zero;
						_stopRecordingRequestNotificationCallback = new AnyModalCaptureCLR_StringCallback(AudioProducer_StopRecordingRequestNotification);
						AudioProducerCLR_AddStopRecordingRequestNotificationCallback(GetObjectPtr(), _stopRecordingRequestNotificationCallback, ref pEx);
						AmccException.CheckAndThrow(pEx);
					}
					_stopRecordingRequestNotification += value;
				}
			}
			remove
			{
				lock (_lockObject)
				{
					if (_stopRecordingRequestNotification == null)
						return;
					_stopRecordingRequestNotification -= value;
					// A handler added twice needs two removes before this becomes null and the
					// native callback goes away.
					if (_stopRecordingRequestNotification == null)
					{
						IntPtr pEx = IntPtr.Zero;
						AudioProducerCLR_RemoveStopRecordingRequestNotificationCallback(GetObjectPtr(), ref pEx);
						_stopRecordingRequestNotificationCallback = null;
						AmccException.CheckAndThrow(pEx);
					}
				}
			}
		}
		/// <summary>
		/// Subscribers for the cancel-audio-processing callback. They receive its string payload.
		/// </summary>
		private CancelAudioProcessingEventHandler _cancelAudioProcessing;
		private AnyModalCaptureCLR_StringCallback _cancelAudioProcessingCallback;

		/// <summary>
		/// Decoding happens inside the try, so a malformed payload is absorbed like a handler
		/// exception and no handler runs for it.
		/// </summary>
		private void AudioProducer_CancelAudioProcessing(IntPtr pJson)
		{
			try
			{
				string json = NativeStringHelper.StringFromNativeUtf8(pJson);
				_cancelAudioProcessing?.Invoke(this, json);
			}
			catch
			{
			}
		}
		public event CancelAudioProcessingEventHandler cancelAudioProcessing
		{
			add
			{
				lock (_lockObject)
				{
					// The first subscriber triggers the native add. On error the exception reaches
					// the code that wrote += on the event.
					if (_cancelAudioProcessing == null)
					{
						IntPtr pEx = IntPtr.Zero;
						_cancelAudioProcessingCallback = new AnyModalCaptureCLR_StringCallback(AudioProducer_CancelAudioProcessing);
						AudioProducerCLR_AddCancelAudioProcessingCallback(GetObjectPtr(), _cancelAudioProcessingCallback, ref pEx);
						AmccException.CheckAndThrow(pEx);
					}
					_cancelAudioProcessing += value;
				}
			}
			remove
			{
				lock (_lockObject)
				{
					if (_cancelAudioProcessing == null)
						return;
					_cancelAudioProcessing -= value;
					// A native removal error surfaces as an exception from the -= on the event,
					// after the handler has already left the list.
					if (_cancelAudioProcessing == null)
					{
						IntPtr pEx = IntPtr.Zero;
						AudioProducerCLR_RemoveCancelAudioProcessingCallback(GetObjectPtr(), ref pEx);
						_cancelAudioProcessingCallback = null;
						AmccException.CheckAndThrow(pEx);
					}
				}
			}
		}
		/// <summary>
		/// Subscribers for replies to requestConfiguration. The request and its response are linked
		/// only through the native side.
		/// </summary>
		private ResponseToConfigurationRequestEventHandler _responseToConfigurationRequest;
		private AnyModalCaptureCLR_StringCallback _responseToConfigurationRequestCallback;

		/// <summary>
		/// Forwards the reply string with this producer as sender. No matching of replies to
		/// requests is done here.
		/// </summary>
		private void AudioProducer_ResponseToConfigurationRequest(IntPtr pJson)
		{
			try
			{
				string json = NativeStringHelper.StringFromNativeUtf8(pJson);
				_responseToConfigurationRequest?.Invoke(this, json);
			}
			catch
			{
			}
		}
		public event ResponseToConfigurationRequestEventHandler responseToConfigurationRequest
		{
			add
			{
				lock (_lockObject)
				{
					// Same lazy registration as the other events. One native callback serves any
					// number of managed subscribers to this event.
					if (_responseToConfigurationRequest == null)
					{
						IntPtr pEx = IntPtr.Zero;
						_responseToConfigurationRequestCallback = new AnyModalCaptureCLR_StringCallback(AudioProducer_ResponseToConfigurationRequest);
						AudioProducerCLR_AddResponseToConfigurationRequestCallback(GetObjectPtr(), _responseToConfigurationRequestCallback, ref pEx);
						AmccException.CheckAndThrow(pEx);
					}
					_responseToConfigurationRequest += value;
				}
			}
			remove
			{
				lock (_lockObject)
				{
					if (_responseToConfigurationRequest == null)
						return;
					_responseToConfigurationRequest -= value;
					// Once the last subscriber is gone, replies to earlier requestConfiguration
					// calls arriving afterwards reach no one.
					if (_responseToConfigurationRequest == null)
					{
						IntPtr pEx = IntPtr.Zero;
						AudioProducerCLR_RemoveResponseToConfigurationRequestCallback(GetObjectPtr(), ref pEx);
						_responseToConfigurationRequestCallback = null;
						AmccException.CheckAndThrow(pEx);
					}
				}
			}
		}
		/// <summary>
		/// The field's handler type is CustomProducerMessageReceivedEventHandler while the public
		/// event is customMessageReceived; outgoing messages use sendCustomMessage.
		/// </summary>
		private CustomProducerMessageReceivedEventHandler _customMessageReceived;
		private AnyModalCaptureCLR_StringCallback _customMessageReceivedCallback;

		/// <summary>
		/// Each received custom message is decoded and passed on verbatim, with no filtering by
		/// content.
		/// </summary>
		private void AudioProducer_CustomMessageReceived(IntPtr pJson)
		{
			try
			{
				string json = NativeStringHelper.StringFromNativeUtf8(pJson);
				_customMessageReceived?.Invoke(this, json);
			}
			catch
			{
			}
		}
		public event CustomProducerMessageReceivedEventHandler customMessageReceived
		{
			add
			{
				lock (_lockObject)
				{
					// The delegate stored here must stay referenced for as long as native code may
					// call it, which the field guarantees until the last remove.
					if (_customMessageReceived == null)
					{
						IntPtr pEx = IntPtr.Zero;
						_customMessageReceivedCallback = new AnyModalCaptureCLR_StringCallback(AudioProducer_CustomMessageReceived);
						AudioProducerCLR_AddCustomMessageReceivedCallback(GetObjectPtr(), _customMessageReceivedCallback, ref pEx);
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
						return;
					_customMessageReceived -= value;
					// The callback field is set to null only on this path, when the list has just
					// become empty.
					if (_customMessageReceived == null)
					{
						IntPtr pEx = IntPtr.Zero;
						AudioProducerCLR_RemoveCustomMessageReceivedCallback(GetObjectPtr(), ref pEx);
						_customMessageReceivedCallback = null;
						AmccException.CheckAndThrow(pEx);
					}
				}
			}
		}
		/// <summary>
		/// Subscribers for changes in local VAD load state. loadVad further down starts a load; the
		/// outcome arrives here.
		/// </summary>
		private LocalVadLoadStateChangeProducerEventHandler _localVadLoadStateChange;
		private AnyModalCaptureCLR_StringCallback _localVadLoadStateChangeCallback;

		/// <summary>
		/// Sender is this instance and the second argument is the decoded state string.
		/// </summary>
		private void AudioProducer_LocalVadLoadStateChange(IntPtr pJson)
		{
			try
			{
				string json = NativeStringHelper.StringFromNativeUtf8(pJson);
				_localVadLoadStateChange?.Invoke(this, json);
			}
			catch
			{
			}
		}
		public event LocalVadLoadStateChangeProducerEventHandler localVadLoadStateChange
		{
			add
			{
				lock (_lockObject)
				{
					// A subscriber added after loadVad has already been called does not see state
					// changes sent before the native callback existed.
					if (_localVadLoadStateChange == null)
					{
						IntPtr pEx = IntPtr.Zero;
						_localVadLoadStateChangeCallback = new AnyModalCaptureCLR_StringCallback(AudioProducer_LocalVadLoadStateChange);
						AudioProducerCLR_AddLocalVadLoadStateChangeCallback(GetObjectPtr(), _localVadLoadStateChangeCallback, ref pEx);
						AmccException.CheckAndThrow(pEx);
					}
					_localVadLoadStateChange += value;
				}
			}
			remove
			{
				lock (_lockObject)
				{
					if (_localVadLoadStateChange == null)
						return;
					_localVadLoadStateChange -= value;
					// Unregistering stops load-state notifications for this producer only; other
					// AudioProducer instances have their own registrations.
					if (_localVadLoadStateChange == null)
					{
						IntPtr pEx = IntPtr.Zero;
						AudioProducerCLR_RemoveLocalVadLoadStateChangeCallback(GetObjectPtr(), ref pEx);
						_localVadLoadStateChangeCallback = null;
						AmccException.CheckAndThrow(pEx);
					}
				}
			}
		}
		/// <summary>
		/// Subscribers for NTP status changes. getNtpStatus reads the status on demand as an
		/// NtpStatus enum, while this event delivers strings.
		/// </summary>
		private NtpStatusChangeEventHandler _ntpStatusChange;
		private AnyModalCaptureCLR_StringCallback _ntpStatusChangeCallback;

		/// <summary>
		/// The payload is the raw decoded string, not an NtpStatus value; any conversion to the
		/// enum is left to handlers.
		/// </summary>
		private void AudioProducer_NtpStatusChange(IntPtr pJson)
		{
			try
			{
				string json = NativeStringHelper.StringFromNativeUtf8(pJson);
				_ntpStatusChange?.Invoke(this, json);
			}
			catch
			{
			}
		}
		public event NtpStatusChangeEventHandler ntpStatusChange
		{
			add
			{
				lock (_lockObject)
				{
					// Registration and the first += happen under one lock, so no callback can find
					// the list non-null before the native side is registered.
					if (_ntpStatusChange == null)
					{
						IntPtr pEx = IntPtr.Zero;
						_ntpStatusChangeCallback = new AnyModalCaptureCLR_StringCallback(AudioProducer_NtpStatusChange);
						AudioProducerCLR_AddNtpStatusChangeCallback(GetObjectPtr(), _ntpStatusChangeCallback, ref pEx);
						AmccException.CheckAndThrow(pEx);
					}
					_ntpStatusChange += value;
				}
			}
			remove
			{
				lock (_lockObject)
				{
					if (_ntpStatusChange == null)
						return;
					_ntpStatusChange -= value;
					// After this becomes null, getNtpStatus still works; only the push
					// notifications stop.
					if (_ntpStatusChange == null)
					{
						IntPtr pEx = IntPtr.Zero;
						AudioProducerCLR_RemoveNtpStatusChangeCallback(GetObjectPtr(), ref pEx);
						_ntpStatusChangeCallback = null;
						AmccException.CheckAndThrow(pEx);
					}
				}
			}
		}
		/// <summary>
		/// Subscribers for the audio-alert device state change. The following audio-alert events
		/// each have their own field, callback and exports.
		/// </summary>
		private AudioAlertDeviceStateChangedEventHandler _audioAlertDeviceStateChanged;
		private AnyModalCaptureCLR_StringCallback _audioAlertDeviceStateChangedCallback;

		/// <summary>
		/// Each alert kind has its own thunk method, so one kind's handlers are never called for
		/// another kind's callback.
		/// </summary>
		private void AudioProducer_AudioAlertDeviceStateChanged(IntPtr pJson)
		{
			try
			{
				string json = NativeStringHelper.StringFromNativeUtf8(pJson);
				_audioAlertDeviceStateChanged?.Invoke(this, json);
			}
			catch
			{
			}
		}
		public event AudioAlertDeviceStateChangedEventHandler audioAlertDeviceStateChanged
		{
			add
			{
				lock (_lockObject)
				{
					// Subscribing to one alert kind registers only that kind's native callback;
					// other kinds stay unregistered until subscribed.
					if (_audioAlertDeviceStateChanged == null)
					{
						IntPtr pEx = IntPtr.Zero;
						_audioAlertDeviceStateChangedCallback = new AnyModalCaptureCLR_StringCallback(AudioProducer_AudioAlertDeviceStateChanged);
						AudioProducerCLR_AddAudioAlertDeviceStateChangedCallback(GetObjectPtr(), _audioAlertDeviceStateChangedCallback, ref pEx);
						AmccException.CheckAndThrow(pEx);
					}
					_audioAlertDeviceStateChanged += value;
				}
			}
			remove
			{
				lock (_lockObject)
				{
					if (_audioAlertDeviceStateChanged == null)
						return;
					_audioAlertDeviceStateChanged -= value;
					// Tears down only this alert kind's native callback.
					if (_audioAlertDeviceStateChanged == null)
					{
						IntPtr pEx = IntPtr.Zero;
						AudioProducerCLR_RemoveAudioAlertDeviceStateChangedCallback(GetObjectPtr(), ref pEx);
						_audioAlertDeviceStateChangedCallback = null;
						AmccException.CheckAndThrow(pEx);
					}
				}
			}
		}
		/// <summary>
		/// Subscribers for audio-level alerts. The level arrives as a string, not as the float that
		/// lpower returns.
		/// </summary>
		private AudioAlertAudioLevelEventHandler _audioAlertAudioLevel;
		private AnyModalCaptureCLR_StringCallback _audioAlertAudioLevelCallback;

		/// <summary>
		/// A level callback may fire often; each call allocates a new managed string before the
		/// handlers run.
		/// </summary>
		private void AudioProducer_AudioAlertAudioLevel(IntPtr pJson)
		{
			try
			{
				string json = NativeStringHelper.StringFromNativeUtf8(pJson);
				_audioAlertAudioLevel?.Invoke(this, json);
			}
			catch
			{
			}
		}
		public event AudioAlertAudioLevelEventHandler audioAlertAudioLevel
		{
			add
			{
				lock (_lockObject)
				{
					// Registration cost is paid once on the first subscription, not once per
					// handler.
					if (_audioAlertAudioLevel == null)
					{
						IntPtr pEx = IntPtr.Zero;
						_audioAlertAudioLevelCallback = new AnyModalCaptureCLR_StringCallback(AudioProducer_AudioAlertAudioLevel);
						AudioProducerCLR_AddAudioAlertAudioLevelCallback(GetObjectPtr(), _audioAlertAudioLevelCallback, ref pEx);
						AmccException.CheckAndThrow(pEx);
					}
					_audioAlertAudioLevel += value;
				}
			}
			remove
			{
				lock (_lockObject)
				{
					if (_audioAlertAudioLevel == null)
						return;
					_audioAlertAudioLevel -= value;
					// The final remove unregisters natively, and level callbacks stop entering
					// managed code.
					if (_audioAlertAudioLevel == null)
					{
						IntPtr pEx = IntPtr.Zero;
						AudioProducerCLR_RemoveAudioAlertAudioLevelCallback(GetObjectPtr(), ref pEx);
						_audioAlertAudioLevelCallback = null;
						AmccException.CheckAndThrow(pEx);
					}
				}
			}
		}
		/// <summary>
		/// Subscribers for the general audio alert callback of the alert family.
		/// </summary>
		private AudioAlertAudioAlertEventHandler _audioAlertAudioAlert;
		private AnyModalCaptureCLR_StringCallback _audioAlertAudioAlertCallback;

		/// <summary>
		/// The try covers decoding and all handlers, so none of their exceptions reaches native
		/// code.
		/// </summary>
		private void AudioProducer_AudioAlertAudioAlert(IntPtr pJson)
		{
			try
			{
				string json = NativeStringHelper.StringFromNativeUtf8(pJson);
				_audioAlertAudioAlert?.Invoke(this, json);
			}
			catch
			{
			}
		}
		public event AudioAlertAudioAlertEventHandler audioAlertAudioAlert
		{
			add
			{
				lock (_lockObject)
				{
					// The event and its callback field are set together under _lockObject, which
					// all events share.
					if (_audioAlertAudioAlert == null)
					{
						IntPtr pEx = IntPtr.Zero;
						_audioAlertAudioAlertCallback = new AnyModalCaptureCLR_StringCallback(AudioProducer_AudioAlertAudioAlert);
						AudioProducerCLR_AddAudioAlertAudioAlertCallback(GetObjectPtr(), _audioAlertAudioAlertCallback, ref pEx);
						AmccException.CheckAndThrow(pEx);
					}
					_audioAlertAudioAlert += value;
				}
			}
			remove
			{
				lock (_lockObject)
				{
					if (_audioAlertAudioAlert == null)
						return;
					_audioAlertAudioAlert -= value;
					// The test runs inside the same lock as the add, so a concurrent add either
					// sees null and re-registers or is seen here as a remaining handler.
					if (_audioAlertAudioAlert == null)
					{
						IntPtr pEx = IntPtr.Zero;
						AudioProducerCLR_RemoveAudioAlertAudioAlertCallback(GetObjectPtr(), ref pEx);
						_audioAlertAudioAlertCallback = null;
						AmccException.CheckAndThrow(pEx);
					}
				}
			}
		}
		/// <summary>
		/// Subscribers for alerts that audio is present on a microphone other than the selected
		/// recordingDevice.
		/// </summary>
		private AudioAlertAudioAvailableFromUnselectedMicrophoneEventHandler _audioAlertAudioAvailableFromUnselectedMicrophone;
		private AnyModalCaptureCLR_StringCallback _audioAlertAudioAvailableFromUnselectedMicrophoneCallback;

		/// <summary>
		/// Relays the alert string unchanged. Switching devices in response is left to handlers,
		/// for example by setting recordingDevice.
		/// </summary>
		private void AudioProducer_AudioAlertAudioAvailableFromUnselectedMicrophone(IntPtr pJson)
		{
			try
			{
				string json = NativeStringHelper.StringFromNativeUtf8(pJson);
				_audioAlertAudioAvailableFromUnselectedMicrophone?.Invoke(this, json);
			}
			catch
			{
			}
		}
		public event AudioAlertAudioAvailableFromUnselectedMicrophoneEventHandler audioAlertAudioAvailableFromUnselectedMicrophone
		{
			add
			{
				lock (_lockObject)
				{
					// The first subscriber registers; adding the same delegate again adds a second
					// entry, not a second native registration.
					if (_audioAlertAudioAvailableFromUnselectedMicrophone == null)
					{
						IntPtr pEx = IntPtr.Zero;
						_audioAlertAudioAvailableFromUnselectedMicrophoneCallback = new AnyModalCaptureCLR_StringCallback(AudioProducer_AudioAlertAudioAvailableFromUnselectedMicrophone);
						AudioProducerCLR_AddAudioAlertAudioAvailableFromUnselectedMicrophoneCallback(GetObjectPtr(), _audioAlertAudioAvailableFromUnselectedMicrophoneCallback, ref pEx);
						AmccException.CheckAndThrow(pEx);
					}
					_audioAlertAudioAvailableFromUnselectedMicrophone += value;
				}
			}
			remove
			{
				lock (_lockObject)
				{
					if (_audioAlertAudioAvailableFromUnselectedMicrophone == null)
						return;
					_audioAlertAudioAvailableFromUnselectedMicrophone -= value;
					// Unregistration happens only when no entry is left, including duplicates.
					if (_audioAlertAudioAvailableFromUnselectedMicrophone == null)
					{
						IntPtr pEx = IntPtr.Zero;
						AudioProducerCLR_RemoveAudioAlertAudioAvailableFromUnselectedMicrophoneCallback(GetObjectPtr(), ref pEx);
						_audioAlertAudioAvailableFromUnselectedMicrophoneCallback = null;
						AmccException.CheckAndThrow(pEx);
					}
				}
			}
		}
		/// <summary>
		/// Subscribers for channel-change alerts from the audio device.
		/// </summary>
		private AudioAlertAudioDeviceChannelChangeEventHandler _audioAlertAudioDeviceChannelChange;
		private AnyModalCaptureCLR_StringCallback _audioAlertAudioDeviceChannelChangeCallback;

		/// <summary>
		/// The sender lets one handler serve several producers and tell them apart.
		/// </summary>
		private void AudioProducer_AudioAlertAudioDeviceChannelChange(IntPtr pJson)
		{
			try
			{
				string json = NativeStringHelper.StringFromNativeUtf8(pJson);
				_audioAlertAudioDeviceChannelChange?.Invoke(this, json);
			}
			catch
			{
			}
		}
		public event AudioAlertAudioDeviceChannelChangeEventHandler audioAlertAudioDeviceChannelChange
		{
			add
			{
				lock (_lockObject)
				{
					// Before any subscription, channel-change callbacks are not registered
					// natively at all.
					if (_audioAlertAudioDeviceChannelChange == null)
					{
						IntPtr pEx = IntPtr.Zero;
						_audioAlertAudioDeviceChannelChangeCallback = new AnyModalCaptureCLR_StringCallback(AudioProducer_AudioAlertAudioDeviceChannelChange);
						AudioProducerCLR_AddAudioAlertAudioDeviceChannelChangeCallback(GetObjectPtr(), _audioAlertAudioDeviceChannelChangeCallback, ref pEx);
						AmccException.CheckAndThrow(pEx);
					}
					_audioAlertAudioDeviceChannelChange += value;
				}
			}
			remove
			{
				lock (_lockObject)
				{
					if (_audioAlertAudioDeviceChannelChange == null)
						return;
					_audioAlertAudioDeviceChannelChange -= value;
					// Clears the native registration once the last channel-change subscriber
					// leaves.
					if (_audioAlertAudioDeviceChannelChange == null)
					{
						IntPtr pEx = IntPtr.Zero;
						AudioProducerCLR_RemoveAudioAlertAudioDeviceChannelChangeCallback(GetObjectPtr(), ref pEx);
						_audioAlertAudioDeviceChannelChangeCallback = null;
						AmccException.CheckAndThrow(pEx);
					}
				}
			}
		}
		/// <summary>
		/// Subscribers for speech-detected alerts. They are paired in name, but not in code, with
		/// audioAlertSpeechEnded further down.
		/// </summary>
		private AudioAlertSpeechDetectedEventHandler _audioAlertSpeechDetected;
		private AnyModalCaptureCLR_StringCallback _audioAlertSpeechDetectedCallback;

		/// <summary>
		/// Speech-detected and silence-detected callbacks run through separate thunks and lists, so
		/// their handlers are never mixed.
		/// </summary>
		private void AudioProducer_AudioAlertSpeechDetected(IntPtr pJson)
		{
			try
			{
				string json = NativeStringHelper.StringFromNativeUtf8(pJson);
				_audioAlertSpeechDetected?.Invoke(this, json);
			}
			catch
			{
			}
		}
		public event AudioAlertSpeechDetectedEventHandler audioAlertSpeechDetected
		{
			add
			{
				lock (_lockObject)
				{
					// The native add for speech detection is independent of the speech-ended
					// registration; each needs its own subscriber.
					if (_audioAlertSpeechDetected == null)
					{
						IntPtr pEx = IntPtr.Zero;
						_audioAlertSpeechDetectedCallback = new AnyModalCaptureCLR_StringCallback(AudioProducer_AudioAlertSpeechDetected);
						AudioProducerCLR_AddAudioAlertSpeechDetectedCallback(GetObjectPtr(), _audioAlertSpeechDetectedCallback, ref pEx);
						AmccException.CheckAndThrow(pEx);
					}
					_audioAlertSpeechDetected += value;
				}
			}
			remove
			{
				lock (_lockObject)
				{
					if (_audioAlertSpeechDetected == null)
						return;
					_audioAlertSpeechDetected -= value;
					// Removing the last speech-detected handler does not affect speechEnded or
					// silenceDetected registrations.
					if (_audioAlertSpeechDetected == null)
					{
						IntPtr pEx = IntPtr.Zero;
						AudioProducerCLR_RemoveAudioAlertSpeechDetectedCallback(GetObjectPtr(), ref pEx);
						_audioAlertSpeechDetectedCallback = null;
						AmccException.CheckAndThrow(pEx);
					}
				}
			}
		}
		/// <summary>
		/// Subscribers for silence-detected alerts.
		/// </summary>
		private AudioAlertSilenceDetectedEventHandler _audioAlertSilenceDetected;
		private AnyModalCaptureCLR_StringCallback _audioAlertSilenceDetectedCallback;

		/// <summary>
		/// Passes the decoded alert string and this sender to every handler in list order.
		/// </summary>
		private void AudioProducer_AudioAlertSilenceDetected(IntPtr pJson)
		{
			try
			{
				string json = NativeStringHelper.StringFromNativeUtf8(pJson);
				_audioAlertSilenceDetected?.Invoke(this, json);
			}
			catch
			{
			}
		}
		public event AudioAlertSilenceDetectedEventHandler audioAlertSilenceDetected
		{
			add
			{
				lock (_lockObject)
				{
					// A failed native add throws out of the event +=, leaving the event as if the
					// subscription never happened.
					if (_audioAlertSilenceDetected == null)
					{
						IntPtr pEx = IntPtr.Zero;
						_audioAlertSilenceDetectedCallback = new AnyModalCaptureCLR_StringCallback(AudioProducer_AudioAlertSilenceDetected);
						AudioProducerCLR_AddAudioAlertSilenceDetectedCallback(GetObjectPtr(), _audioAlertSilenceDetectedCallback, ref pEx);
						AmccException.CheckAndThrow(pEx);
					}
					_audioAlertSilenceDetected += value;
				}
			}
			remove
			{
				lock (_lockObject)
				{
					if (_audioAlertSilenceDetected == null)
						return;
					_audioAlertSilenceDetected -= value;
					// Handlers added and removed an equal number of times bring the list back to
					// null and the native callback is removed.
					if (_audioAlertSilenceDetected == null)
					{
						IntPtr pEx = IntPtr.Zero;
						AudioProducerCLR_RemoveAudioAlertSilenceDetectedCallback(GetObjectPtr(), ref pEx);
						_audioAlertSilenceDetectedCallback = null;
						AmccException.CheckAndThrow(pEx);
					}
				}
			}
		}
		/// <summary>
		/// Subscribers for the alert that adds a diagnostic audio stream. The payload is passed
		/// through as a string.
		/// </summary>
		private AudioAlertAddDiagnosticAudioStreamEventHandler _audioAlertAddDiagnosticAudioStream;
		private AnyModalCaptureCLR_StringCallback _audioAlertAddDiagnosticAudioStreamCallback;

		/// <summary>
		/// Nothing here starts or stores a stream; the handlers receive only the decoded string.
		/// </summary>
		private void AudioProducer_AudioAlertAddDiagnosticAudioStream(IntPtr pJson)
		{
			try
			{
				string json = NativeStringHelper.StringFromNativeUtf8(pJson);
				_audioAlertAddDiagnosticAudioStream?.Invoke(this, json);
			}
			catch
			{
			}
		}
		public event AudioAlertAddDiagnosticAudioStreamEventHandler audioAlertAddDiagnosticAudioStream
		{
			add
			{
				lock (_lockObject)
				{
					// As with every event here, the native callback for this alert exists only
					// while the list is non-null.
					if (_audioAlertAddDiagnosticAudioStream == null)
					{
						IntPtr pEx = IntPtr.Zero;
						_audioAlertAddDiagnosticAudioStreamCallback = new AnyModalCaptureCLR_StringCallback(AudioProducer_AudioAlertAddDiagnosticAudioStream);
						AudioProducerCLR_AddAudioAlertAddDiagnosticAudioStreamCallback(GetObjectPtr(), _audioAlertAddDiagnosticAudioStreamCallback, ref pEx);
						AmccException.CheckAndThrow(pEx);
					}
					_audioAlertAddDiagnosticAudioStream += value;
				}
			}
			remove
			{
				lock (_lockObject)
				{
					if (_audioAlertAddDiagnosticAudioStream == null)
						return;
					_audioAlertAddDiagnosticAudioStream -= value;
					// Removing a handler that was never added leaves the list non-null, so no
					// native call is made.
					if (_audioAlertAddDiagnosticAudioStream == null)
					{
						IntPtr pEx = IntPtr.Zero;
						AudioProducerCLR_RemoveAudioAlertAddDiagnosticAudioStreamCallback(GetObjectPtr(), ref pEx);
						_audioAlertAddDiagnosticAudioStreamCallback = null;
						AmccException.CheckAndThrow(pEx);
					}
				}
			}
		}
		/// <summary>
		/// Subscribers for speech-ended alerts.
		/// </summary>
		private AudioAlertSpeechEndedEventHandler _audioAlertSpeechEnded;
		private AnyModalCaptureCLR_StringCallback _audioAlertSpeechEndedCallback;

		/// <summary>
		/// Handlers run in the order they were added, as the multicast delegate keeps that order.
		/// </summary>
		private void AudioProducer_AudioAlertSpeechEnded(IntPtr pJson)
		{
			try
			{
				string json = NativeStringHelper.StringFromNativeUtf8(pJson);
				_audioAlertSpeechEnded?.Invoke(this, json);
			}
			catch
			{
			}
		}
		public event AudioAlertSpeechEndedEventHandler audioAlertSpeechEnded
		{
			add
			{
				lock (_lockObject)
				{
					// Only the first handler triggers
					// AudioProducerCLR_AddAudioAlertSpeechEndedCallback.
					if (_audioAlertSpeechEnded == null)
					{
						IntPtr pEx = IntPtr.Zero;
						_audioAlertSpeechEndedCallback = new AnyModalCaptureCLR_StringCallback(AudioProducer_AudioAlertSpeechEnded);
						AudioProducerCLR_AddAudioAlertSpeechEndedCallback(GetObjectPtr(), _audioAlertSpeechEndedCallback, ref pEx);
						AmccException.CheckAndThrow(pEx);
					}
					_audioAlertSpeechEnded += value;
				}
			}
			remove
			{
				lock (_lockObject)
				{
					if (_audioAlertSpeechEnded == null)
						return;
					_audioAlertSpeechEnded -= value;
					// The last remove triggers the matching native removal and releases the
					// delegate field.
					if (_audioAlertSpeechEnded == null)
					{
						IntPtr pEx = IntPtr.Zero;
						AudioProducerCLR_RemoveAudioAlertSpeechEndedCallback(GetObjectPtr(), ref pEx);
						_audioAlertSpeechEndedCallback = null;
						AmccException.CheckAndThrow(pEx);
					}
				}
			}
		}
		/// <summary>
		/// Subscribers for the native request to tag audio as foreground speech, relayed as a
		/// string.
		/// </summary>
		private TagAudioAsForegroundSpeechRequestNotificationEventHandler _tagAudioAsForegroundSpeechRequestNotification;
		private AnyModalCaptureCLR_StringCallback _tagAudioAsForegroundSpeechRequestNotificationCallback;

		/// <summary>
		/// Any response to the request is left to handlers; this method only forwards the
		/// notification.
		/// </summary>
		private void AudioProducer_TagAudioAsForegroundSpeechRequestNotification(IntPtr pJson)
		{
			try
			{
				string json = NativeStringHelper.StringFromNativeUtf8(pJson);
				_tagAudioAsForegroundSpeechRequestNotification?.Invoke(this, json);
			}
			catch
			{
			}
		}
		public event TagAudioAsForegroundSpeechRequestNotificationEventHandler tagAudioAsForegroundSpeechRequestNotification
		{
			add
			{
				lock (_lockObject)
				{
					// Lazy native registration as elsewhere; with no subscriber, the native side
					// has no callback for this notification.
					if (_tagAudioAsForegroundSpeechRequestNotification == null)
					{
						IntPtr pEx = IntPtr.Zero;
						_tagAudioAsForegroundSpeechRequestNotificationCallback = new AnyModalCaptureCLR_StringCallback(AudioProducer_TagAudioAsForegroundSpeechRequestNotification);
						AudioProducerCLR_AddTagAudioAsForegroundSpeechRequestNotificationCallback(GetObjectPtr(), _tagAudioAsForegroundSpeechRequestNotificationCallback, ref pEx);
						AmccException.CheckAndThrow(pEx);
					}
					_tagAudioAsForegroundSpeechRequestNotification += value;
				}
			}
			remove
			{
				lock (_lockObject)
				{
					if (_tagAudioAsForegroundSpeechRequestNotification == null)
						return;
					_tagAudioAsForegroundSpeechRequestNotification -= value;
					// When the list empties, the stored delegate is released and may be collected
					// after the native removal.
					if (_tagAudioAsForegroundSpeechRequestNotification == null)
					{
						IntPtr pEx = IntPtr.Zero;
						AudioProducerCLR_RemoveTagAudioAsForegroundSpeechRequestNotificationCallback(GetObjectPtr(), ref pEx);
						_tagAudioAsForegroundSpeechRequestNotificationCallback = null;
						AmccException.CheckAndThrow(pEx);
					}
				}
			}
		}
		/// <summary>
		/// Subscribers for recognizer-info updates. getRecognizerInfoJson below reads the same kind
		/// of information on demand.
		/// </summary>
		private UpdateRecognizerInfoEventHandler _updateRecognizerInfo;
		private AnyModalCaptureCLR_StringCallback _updateRecognizerInfoCallback;

		/// <summary>
		/// The update string reaches handlers as decoded; no copy is cached, so
		/// getRecognizerInfoJson always asks the native side afresh.
		/// </summary>
		private void AudioProducer_UpdateRecognizerInfo(IntPtr pJson)
		{
			try
			{
				string json = NativeStringHelper.StringFromNativeUtf8(pJson);
				_updateRecognizerInfo?.Invoke(this, json);
			}
			catch
			{
			}
		}
		public event UpdateRecognizerInfoEventHandler updateRecognizerInfo
		{
			add
			{
				lock (_lockObject)
				{
					// Subscribing does not fetch the current recognizer info; call
					// getRecognizerInfoJson for the value before the first update.
					if (_updateRecognizerInfo == null)
					{
						IntPtr pEx = IntPtr.Zero;
						_updateRecognizerInfoCallback = new AnyModalCaptureCLR_StringCallback(AudioProducer_UpdateRecognizerInfo);
						AudioProducerCLR_AddUpdateRecognizerInfoCallback(GetObjectPtr(), _updateRecognizerInfoCallback, ref pEx);
						AmccException.CheckAndThrow(pEx);
					}
					_updateRecognizerInfo += value;
				}
			}
			remove
			{
				lock (_lockObject)
				{
					if (_updateRecognizerInfo == null)
						return;
					_updateRecognizerInfo -= value;
					// Once this list is null, updates stop reaching managed code; polling with
					// getRecognizerInfoJson still works.
					if (_updateRecognizerInfo == null)
					{
						IntPtr pEx = IntPtr.Zero;
						AudioProducerCLR_RemoveUpdateRecognizerInfoCallback(GetObjectPtr(), ref pEx);
						_updateRecognizerInfoCallback = null;
						AmccException.CheckAndThrow(pEx);
					}
				}
			}
		}
		/// <summary>
		/// Subscribers for wake-word VAD load errors, separate from the localVadLoadStateChange
		/// event above.
		/// </summary>
		private WakeWordVadLoadErrorEventHandler _wakeWordVadLoadError;
		private AnyModalCaptureCLR_StringCallback _wakeWordVadLoadErrorCallback;

		/// <summary>
		/// Load errors are delivered as strings; nothing here throws on them, and only the handlers
		/// see them.
		/// </summary>
		private void AudioProducer_WakeWordVadLoadError(IntPtr pJson)
		{
			try
			{
				string json = NativeStringHelper.StringFromNativeUtf8(pJson);
				_wakeWordVadLoadError?.Invoke(this, json);
			}
			catch
			{
			}
		}
		public event WakeWordVadLoadErrorEventHandler wakeWordVadLoadError
		{
			add
			{
				lock (_lockObject)
				{
					// An error raised before the first subscriber registers the native callback
					// does not reach any handler.
					if (_wakeWordVadLoadError == null)
					{
						IntPtr pEx = IntPtr.Zero;
						_wakeWordVadLoadErrorCallback = new AnyModalCaptureCLR_StringCallback(AudioProducer_WakeWordVadLoadError);
						AudioProducerCLR_AddWakeWordVadLoadErrorCallback(GetObjectPtr(), _wakeWordVadLoadErrorCallback, ref pEx);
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
						return;
					_wakeWordVadLoadError -= value;
					// The last remove detaches this error channel natively.
					if (_wakeWordVadLoadError == null)
					{
						IntPtr pEx = IntPtr.Zero;
						AudioProducerCLR_RemoveWakeWordVadLoadErrorCallback(GetObjectPtr(), ref pEx);
						_wakeWordVadLoadErrorCallback = null;
						AmccException.CheckAndThrow(pEx);
					}
				}
			}
		}
		/// <summary>
		/// Subscribers for application mode changes. The applicationMode property reads the current
		/// mode as an enum.
		/// </summary>
		private ApplicationModeChangedEventHandler _applicationModeChanged;
		private AnyModalCaptureCLR_StringCallback _applicationModeChangedCallback;

		/// <summary>
		/// The change arrives as a string, while applicationMode returns a ProducerApplicationMode
		/// cast from an int.
		/// </summary>
		private void AudioProducer_ApplicationModeChanged(IntPtr pJson)
		{
			try
			{
				string json = NativeStringHelper.StringFromNativeUtf8(pJson);
				_applicationModeChanged?.Invoke(this, json);
			}
			catch
			{
			}
		}
		public event ApplicationModeChangedEventHandler applicationModeChanged
		{
			add
			{
				lock (_lockObject)
				{
					// Registering here does not read the current mode; applicationMode gives that
					// value.
					if (_applicationModeChanged == null)
					{
						IntPtr pEx = IntPtr.Zero;
						_applicationModeChangedCallback = new AnyModalCaptureCLR_StringCallback(AudioProducer_ApplicationModeChanged);
						AudioProducerCLR_AddApplicationModeChangedCallback(GetObjectPtr(), _applicationModeChangedCallback, ref pEx);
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
						return;
					_applicationModeChanged -= value;
					// After the last remove, applicationMode still works; only the change
					// notifications stop.
					if (_applicationModeChanged == null)
					{
						IntPtr pEx = IntPtr.Zero;
						AudioProducerCLR_RemoveApplicationModeChangedCallback(GetObjectPtr(), ref pEx);
						_applicationModeChangedCallback = null;
						AmccException.CheckAndThrow(pEx);
					}
				}
			}
		}
		/// <summary>
		/// Read-only string from the native side. The same buffer-and-struct routine serves every
		/// string getter below.
		/// </summary>
		public string status
		{
			get
			{
				IntPtr pEx = IntPtr.Zero;
				string retVal = "";
				IntPtr pValue = IntPtr.Zero;
				try
				{
					// The buffer holds exactly one SingleStringStruct, which the native call fills
					// in.
					pValue = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SingleStringStruct)));
					AudioProducerCLR_GetStatus(GetObjectPtr(), pValue, ref pEx);
					AmccException.CheckAndThrow(pEx);

					// PtrToStructure copies the struct out, so its fields stay usable after the
					// finally frees pValue.
					SingleStringStruct retValObj = Marshal.PtrToStructure<SingleStringStruct>(pValue);
					// A zero pRefObject is treated as no value, and the empty string set above is
					// returned.
					if (retValObj.pRefObject != IntPtr.Zero)
					{
						retVal = NativeStringHelper.StringFromNativeUtf8(retValObj.pData);
						// The text has already been copied into a managed string at this point;
						// pRefObject is then handed to a GenericRefObject wrapper.
						var refObj = new GenericRefObject(retValObj.pRefObject);
					}
				}
				finally
				{
					// Also runs when CheckAndThrow throws, so the output buffer is freed on error
					// paths too.
					if (pValue != IntPtr.Zero)
						Marshal.FreeHGlobal(pValue);
				}
				return retVal;
			}
		}
		/// <summary>
		/// Returns the native int unchanged, without conversion or clamping.
		/// </summary>
		public int currentTransmissionLagInMs
		{
			get
			{
				IntPtr pEx = IntPtr.Zero;
				int retVal = AudioProducerCLR_GetCurrentTransmissionLagInMs(GetObjectPtr(), ref pEx);
				AmccException.CheckAndThrow(pEx);

				return retVal;
			}
		}
		/// <summary>
		/// The getter returns an empty string both when the native value is empty and when
		/// pRefObject is zero; callers cannot tell the two apart.
		/// </summary>
		public string currentRecordingGroup
		{
			get
			{
				IntPtr pEx = IntPtr.Zero;
				string retVal = "";
				IntPtr pValue = IntPtr.Zero;
				try
				{
					pValue = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SingleStringStruct)));
					AudioProducerCLR_GetCurrentRecordingGroup(GetObjectPtr(), pValue, ref pEx);
					AmccException.CheckAndThrow(pEx);

					SingleStringStruct retValObj = Marshal.PtrToStructure<SingleStringStruct>(pValue);
					if (retValObj.pRefObject != IntPtr.Zero)
					{
						retVal = NativeStringHelper.StringFromNativeUtf8(retValObj.pData);
						var refObj = new GenericRefObject(retValObj.pRefObject);
					}
				}
				finally
				{
					if (pValue != IntPtr.Zero)
						Marshal.FreeHGlobal(pValue);
				}
				return retVal;
			}
			set
			{
				IntPtr pEx = IntPtr.Zero;
				IntPtr pValueValue = IntPtr.Zero;
				try
				{
					// pValueValue starts at Zero and is set inside try, so the finally frees it
					// only when conversion produced a buffer.
					pValueValue = NativeStringHelper.NativeUtf8FromString(value);
					AudioProducerCLR_SetCurrentRecordingGroup(GetObjectPtr(), pValueValue, ref pEx);
					AmccException.CheckAndThrow(pEx);
				}
				finally
				{
					if (pValueValue != IntPtr.Zero)
						Marshal.FreeHGlobal(pValueValue);
				}
			}
		}
		/// <summary>
		/// Read-only here; resumeRecording, resumeAmbientRecording and suspendRecording are the
		/// methods in this class that ask for a change.
		/// </summary>
		public RecordingState microphoneRecordingState
		{
			get
			{
				IntPtr pEx = IntPtr.Zero;
				int retVal = AudioProducerCLR_GetMicrophoneRecordingState(GetObjectPtr(), ref pEx);
				AmccException.CheckAndThrow(pEx);

				// The cast accepts any int, so a value that RecordingState does not define passes
				// through without error.
				return (RecordingState)retVal;
			}
		}
		/// <summary>
		/// Readable and writable through two separate exports. The setter frees its UTF-8 copy
		/// right after the native call.
		/// </summary>
		public string recordingDevice
		{
			get
			{
				IntPtr pEx = IntPtr.Zero;
				string retVal = "";
				IntPtr pValue = IntPtr.Zero;
				try
				{
					pValue = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SingleStringStruct)));
					AudioProducerCLR_GetRecordingDevice(GetObjectPtr(), pValue, ref pEx);
					AmccException.CheckAndThrow(pEx);

					SingleStringStruct retValObj = Marshal.PtrToStructure<SingleStringStruct>(pValue);
					if (retValObj.pRefObject != IntPtr.Zero)
					{
						retVal = NativeStringHelper.StringFromNativeUtf8(retValObj.pData);
						var refObj = new GenericRefObject(retValObj.pRefObject);
					}
				}
				finally
				{
					if (pValue != IntPtr.Zero)
						Marshal.FreeHGlobal(pValue);
				}
				return retVal;
			}
			set
			{
				IntPtr pEx = IntPtr.Zero;
				IntPtr pValueValue = IntPtr.Zero;
				try
				{
					// The value is converted to UTF-8 on each set, and the native export receives
					// a pointer valid only until the finally.
					pValueValue = NativeStringHelper.NativeUtf8FromString(value);
					AudioProducerCLR_SetRecordingDevice(GetObjectPtr(), pValueValue, ref pEx);
					AmccException.CheckAndThrow(pEx);
				}
				finally
				{
					if (pValueValue != IntPtr.Zero)
						Marshal.FreeHGlobal(pValueValue);
				}
			}
		}
		/// <summary>
		/// Read-only here. The value is passed in through connect or connectViaUri, whose authorId
		/// parameter shares this name.
		/// </summary>
		public string authorId
		{
			get
			{
				IntPtr pEx = IntPtr.Zero;
				string retVal = "";
				IntPtr pValue = IntPtr.Zero;
				try
				{
					pValue = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SingleStringStruct)));
					AudioProducerCLR_GetAuthorId(GetObjectPtr(), pValue, ref pEx);
					AmccException.CheckAndThrow(pEx);

					SingleStringStruct retValObj = Marshal.PtrToStructure<SingleStringStruct>(pValue);
					if (retValObj.pRefObject != IntPtr.Zero)
					{
						retVal = NativeStringHelper.StringFromNativeUtf8(retValObj.pData);
						var refObj = new GenericRefObject(retValObj.pRefObject);
					}
				}
				finally
				{
					if (pValue != IntPtr.Zero)
						Marshal.FreeHGlobal(pValue);
				}
				return retVal;
			}
		}
		/// <summary>
		/// Read-only. connect, connectViaUri and connectToVirtualChannel are the calls that take
		/// channel-related strings.
		/// </summary>
		public string channel
		{
			get
			{
				IntPtr pEx = IntPtr.Zero;
				string retVal = "";
				IntPtr pValue = IntPtr.Zero;
				try
				{
					pValue = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SingleStringStruct)));
					AudioProducerCLR_GetChannel(GetObjectPtr(), pValue, ref pEx);
					AmccException.CheckAndThrow(pEx);

					SingleStringStruct retValObj = Marshal.PtrToStructure<SingleStringStruct>(pValue);
					if (retValObj.pRefObject != IntPtr.Zero)
					{
						retVal = NativeStringHelper.StringFromNativeUtf8(retValObj.pData);
						var refObj = new GenericRefObject(retValObj.pRefObject);
					}
				}
				finally
				{
					if (pValue != IntPtr.Zero)
						Marshal.FreeHGlobal(pValue);
				}
				return retVal;
			}
		}
		/// <summary>
		/// Read-only. connect, connectViaUri and updateAudioProducerInfo each take a loginName
		/// argument.
		/// </summary>
		public string loginName
		{
			get
			{
				IntPtr pEx = IntPtr.Zero;
				string retVal = "";
				IntPtr pValue = IntPtr.Zero;
				try
				{
					pValue = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SingleStringStruct)));
					AudioProducerCLR_GetLoginName(GetObjectPtr(), pValue, ref pEx);
					AmccException.CheckAndThrow(pEx);

					SingleStringStruct retValObj = Marshal.PtrToStructure<SingleStringStruct>(pValue);
					if (retValObj.pRefObject != IntPtr.Zero)
					{
						retVal = NativeStringHelper.StringFromNativeUtf8(retValObj.pData);
						var refObj = new GenericRefObject(retValObj.pRefObject);
					}
				}
				finally
				{
					if (pValue != IntPtr.Zero)
						Marshal.FreeHGlobal(pValue);
				}
				return retVal;
			}
		}
		/// <summary>
		/// Returns the native float unchanged; errors are raised before the value is handed back.
		/// </summary>
		public float lpower
		{
			get
			{
				IntPtr pEx = IntPtr.Zero;
				float retVal = AudioProducerCLR_GetLpower(GetObjectPtr(), ref pEx);
				AmccException.CheckAndThrow(pEx);

				return retVal;
			}
		}
		/// <summary>
		/// Same shape as lpower, read through its own export.
		/// </summary>
		public float conversationLpower
		{
			get
			{
				IntPtr pEx = IntPtr.Zero;
				float retVal = AudioProducerCLR_GetConversationLpower(GetObjectPtr(), ref pEx);
				AmccException.CheckAndThrow(pEx);

				return retVal;
			}
		}
		/// <summary>
		/// Get and set go to differently named exports, GetRecordingGainLocal and SetRecordingGain.
		/// </summary>
		public int recordingGain
		{
			get
			{
				IntPtr pEx = IntPtr.Zero;
				int retVal = AudioProducerCLR_GetRecordingGainLocal(GetObjectPtr(), ref pEx);
				AmccException.CheckAndThrow(pEx);

				return retVal;
			}
			set
			{
				IntPtr pEx = IntPtr.Zero;
				// The int is passed through with no range check on the managed side; any limit is
				// up to the native side.
				AudioProducerCLR_SetRecordingGain(GetObjectPtr(), value, ref pEx);
				AmccException.CheckAndThrow(pEx);
			}
		}
		/// <summary>
		/// Read-only, with changes reported through the applicationModeChanged event above.
		/// </summary>
		public ProducerApplicationMode applicationMode
		{
			get
			{
				IntPtr pEx = IntPtr.Zero;
				int retVal = AudioProducerCLR_GetApplicationMode(GetObjectPtr(), ref pEx);
				AmccException.CheckAndThrow(pEx);

				return (ProducerApplicationMode)retVal;
			}
		}
		/// <summary>
		/// Converts all seven strings to UTF-8, calls the native connect once, and frees every
		/// buffer whether or not it succeeded.
		/// </summary>
		public void connect(
			string address,
			int port,
			string certificateInfo,
			string authorId,
			string loginName,
			string publishedDeviceName,
			string localRecordingDeviceName,
			string channel)
		{
			IntPtr pEx = IntPtr.Zero;
			IntPtr pAddress = IntPtr.Zero;
			IntPtr pCertificateInfo = IntPtr.Zero;
			IntPtr pAuthorId = IntPtr.Zero;
			IntPtr pLoginName = IntPtr.Zero;
			IntPtr pPublishedDeviceName = IntPtr.Zero;
			IntPtr pLocalRecordingDeviceName = IntPtr.Zero;
			IntPtr pChannel = IntPtr.Zero;
			// Conversions run in order inside the try. If one throws, the buffers already made are
			// freed below and the later pointers are still Zero and skipped.
			try
			{
				pAddress = NativeStringHelper.NativeUtf8FromString(address);
				pCertificateInfo = NativeStringHelper.NativeUtf8FromString(certificateInfo);
				pAuthorId = NativeStringHelper.NativeUtf8FromString(authorId);
				pLoginName = NativeStringHelper.NativeUtf8FromString(loginName);
				pPublishedDeviceName = NativeStringHelper.NativeUtf8FromString(publishedDeviceName);
				pLocalRecordingDeviceName = NativeStringHelper.NativeUtf8FromString(localRecordingDeviceName);
				pChannel = NativeStringHelper.NativeUtf8FromString(channel);
				// The port goes through unchanged as an int, and the seven buffers are valid only
				// until the finally runs.
				AudioProducerCLR_Connect(GetObjectPtr(), pAddress, port, pCertificateInfo, pAuthorId, pLoginName, pPublishedDeviceName, pLocalRecordingDeviceName, pChannel, ref pEx);
				AmccException.CheckAndThrow(pEx);
			}
			finally
			{
				// Each buffer is freed independently, so a Zero pointer from a skipped conversion
				// is simply passed over.
				if (pAddress != IntPtr.Zero)
					Marshal.FreeHGlobal(pAddress);
				if (pCertificateInfo != IntPtr.Zero)
					Marshal.FreeHGlobal(pCertificateInfo);
				if (pAuthorId != IntPtr.Zero)
					Marshal.FreeHGlobal(pAuthorId);
				if (pLoginName != IntPtr.Zero)
					Marshal.FreeHGlobal(pLoginName);
				if (pPublishedDeviceName != IntPtr.Zero)
					Marshal.FreeHGlobal(pPublishedDeviceName);
				if (pLocalRecordingDeviceName != IntPtr.Zero)
					Marshal.FreeHGlobal(pLocalRecordingDeviceName);
				if (pChannel != IntPtr.Zero)
					Marshal.FreeHGlobal(pChannel);
			}
		}

		/// <summary>
		/// Same as connect except that one uri string replaces the address and port pair, giving
		/// seven string buffers in all.
		/// </summary>
		public void connectViaUri(
			string uri,
			string certificateInfo,
			string authorId,
			string loginName,
			string publishedDeviceName,
			string localRecordingDeviceName,
			string channel)
		{
			IntPtr pEx = IntPtr.Zero;
			IntPtr pUri = IntPtr.Zero;
			IntPtr pCertificateInfo = IntPtr.Zero;
			IntPtr pAuthorId = IntPtr.Zero;
			IntPtr pLoginName = IntPtr.Zero;
			IntPtr pPublishedDeviceName = IntPtr.Zero;
			IntPtr pLocalRecordingDeviceName = IntPtr.Zero;
			IntPtr pChannel = IntPtr.Zero;
			try
			{
				pUri = NativeStringHelper.NativeUtf8FromString(uri);
				pCertificateInfo = NativeStringHelper.NativeUtf8FromString(certificateInfo);
				pAuthorId = NativeStringHelper.NativeUtf8FromString(authorId);
				pLoginName = NativeStringHelper.NativeUtf8FromString(loginName);
				pPublishedDeviceName = NativeStringHelper.NativeUtf8FromString(publishedDeviceName);
				pLocalRecordingDeviceName = NativeStringHelper.NativeUtf8FromString(localRecordingDeviceName);
				pChannel = NativeStringHelper.NativeUtf8FromString(channel);
				// Passes the handle and the seven UTF-8 pointers; an error is thrown only after
				// the call returns and before the buffers are freed.
				AudioProducerCLR_ConnectViaUri(GetObjectPtr(), pUri, pCertificateInfo, pAuthorId, pLoginName, pPublishedDeviceName, pLocalRecordingDeviceName, pChannel, ref pEx);
				AmccException.CheckAndThrow(pEx);
			}
			finally
			{
				// Frees on success and on error alike; the order of freeing does not matter since
				// each buffer is separate.
				if (pUri != IntPtr.Zero)
					Marshal.FreeHGlobal(pUri);
				if (pCertificateInfo != IntPtr.Zero)
					Marshal.FreeHGlobal(pCertificateInfo);
				if (pAuthorId != IntPtr.Zero)
					Marshal.FreeHGlobal(pAuthorId);
				if (pLoginName != IntPtr.Zero)
					Marshal.FreeHGlobal(pLoginName);
				if (pPublishedDeviceName != IntPtr.Zero)
					Marshal.FreeHGlobal(pPublishedDeviceName);
				if (pLocalRecordingDeviceName != IntPtr.Zero)
					Marshal.FreeHGlobal(pLocalRecordingDeviceName);
				if (pChannel != IntPtr.Zero)
					Marshal.FreeHGlobal(pChannel);
			}
		}

		/// <summary>
		/// No arguments besides the handle. A native error surfaces as an exception from
		/// CheckAndThrow.
		/// </summary>
		public void disconnect()
		{
			IntPtr pEx = IntPtr.Zero;
			AudioProducerCLR_Disconnect(GetObjectPtr(), ref pEx);
			AmccException.CheckAndThrow(pEx);
		}
		public bool isConnected()
		{
			IntPtr pEx = IntPtr.Zero;
			// Convert.ToBoolean maps 0 to false and any other int to true, so 1 and -1 both read
			// as connected.
			bool retVal = Convert.ToBoolean(AudioProducerCLR_IsConnected(GetObjectPtr(), ref pEx));
			AmccException.CheckAndThrow(pEx);

			return retVal;
		}
		/// <summary>
		/// Only the handle is sent, and nothing is returned; a failure shows up only as an
		/// exception.
		/// </summary>
		public void ping()
		{
			IntPtr pEx = IntPtr.Zero;
			AudioProducerCLR_Ping(GetObjectPtr(), ref pEx);
			AmccException.CheckAndThrow(pEx);
		}
		/// <summary>
		/// Five strings and one int, passed in the order given. The names arg1 to arg6 carry no
		/// meaning in this code.
		/// </summary>
		public void connectToVirtualChannel(
			string arg1,
			string arg2,
			string arg3,
			string arg4,
			string arg5,
			int arg6)
		{
			IntPtr pEx = IntPtr.Zero;
			IntPtr pArg1 = IntPtr.Zero;
			IntPtr pArg2 = IntPtr.Zero;
			IntPtr pArg3 = IntPtr.Zero;
			IntPtr pArg4 = IntPtr.Zero;
			IntPtr pArg5 = IntPtr.Zero;
			// The five buffers follow the same Zero-initialised, free-in-finally pattern as
			// connect.
			try
			{
				pArg1 = NativeStringHelper.NativeUtf8FromString(arg1);
				pArg2 = NativeStringHelper.NativeUtf8FromString(arg2);
				pArg3 = NativeStringHelper.NativeUtf8FromString(arg3);
				pArg4 = NativeStringHelper.NativeUtf8FromString(arg4);
				pArg5 = NativeStringHelper.NativeUtf8FromString(arg5);
				// arg6 goes through as a plain int; only the strings need conversion.
				AudioProducerCLR_ConnectToVirtualChannel(GetObjectPtr(), pArg1, pArg2, pArg3, pArg4, pArg5, arg6, ref pEx);
				AmccException.CheckAndThrow(pEx);
			}
			finally
			{
				if (pArg1 != IntPtr.Zero)
					Marshal.FreeHGlobal(pArg1);
				if (pArg2 != IntPtr.Zero)
					Marshal.FreeHGlobal(pArg2);
				if (pArg3 != IntPtr.Zero)
					Marshal.FreeHGlobal(pArg3);
				if (pArg4 != IntPtr.Zero)
					Marshal.FreeHGlobal(pArg4);
				if (pArg5 != IntPtr.Zero)
					Marshal.FreeHGlobal(pArg5);
			}
		}
		/// <summary>
		/// Sends three of the identity strings that connect also takes, without the address,
		/// certificate or channel.
		/// </summary>
		public void updateAudioProducerInfo(
			string loginName,
			string publishedDeviceName,
			string localRecordingDeviceName)
		{
			IntPtr pEx = IntPtr.Zero;
			IntPtr pLoginName = IntPtr.Zero;
			IntPtr pPublishedDeviceName = IntPtr.Zero;
			IntPtr pLocalRecordingDeviceName = IntPtr.Zero;
			try
			{
				pLoginName = NativeStringHelper.NativeUtf8FromString(loginName);
				pPublishedDeviceName = NativeStringHelper.NativeUtf8FromString(publishedDeviceName);
				pLocalRecordingDeviceName = NativeStringHelper.NativeUtf8FromString(localRecordingDeviceName);
				AudioProducerCLR_UpdateAudioProducerInfo(GetObjectPtr(), pLoginName, pPublishedDeviceName, pLocalRecordingDeviceName, ref pEx);
				AmccException.CheckAndThrow(pEx);
			}
			finally
			{
				if (pLoginName != IntPtr.Zero)
					Marshal.FreeHGlobal(pLoginName);
				if (pPublishedDeviceName != IntPtr.Zero)
					Marshal.FreeHGlobal(pPublishedDeviceName);
				if (pLocalRecordingDeviceName != IntPtr.Zero)
					Marshal.FreeHGlobal(pLocalRecordingDeviceName);
			}
		}
		/// <summary>
		/// Both ints are forwarded without a check, so any range rule is enforced, if at all, by
		/// the native side.
		/// </summary>
		public void setCompressionParameters(
			int quality,
			int complexity)
		{
			IntPtr pEx = IntPtr.Zero;
			AudioProducerCLR_SetCompressionParameters(GetObjectPtr(), quality, complexity, ref pEx);
			AmccException.CheckAndThrow(pEx);
		}
		/// <summary>
		/// Returns an empty string when the native side leaves pRefObject zero, for example for an
		/// index with no entry; no exception is raised for that case here.
		/// </summary>
		public string getAudioRelayInfoByIndex(int arg1)
		{
			IntPtr pEx = IntPtr.Zero;
			string retVal = "";
			IntPtr pValue = IntPtr.Zero;
			try
			{
				// Allocated per call, so concurrent calls each use their own output buffer.
				pValue = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SingleStringStruct)));
				AudioProducerCLR_GetAudioRelayInfoByIndex(GetObjectPtr(), arg1, pValue, ref pEx);
				AmccException.CheckAndThrow(pEx);

				SingleStringStruct retValObj = Marshal.PtrToStructure<SingleStringStruct>(pValue);
				if (retValObj.pRefObject != IntPtr.Zero)
				{
					retVal = NativeStringHelper.StringFromNativeUtf8(retValObj.pData);
					var refObj = new GenericRefObject(retValObj.pRefObject);
				}
			}
			finally
			{
				if (pValue != IntPtr.Zero)
					Marshal.FreeHGlobal(pValue);
			}
			return retVal;
		}
		/// <summary>
		/// Converts the one string to UTF-8, calls the export, and frees the buffer in the finally
		/// even if CheckAndThrow throws.
		/// </summary>
		public void signalDeviceButtonPress(string arg1)
		{
			IntPtr pEx = IntPtr.Zero;
			IntPtr pArg1 = IntPtr.Zero;
			try
			{
				pArg1 = NativeStringHelper.NativeUtf8FromString(arg1);
				AudioProducerCLR_SignalDeviceButtonPress(GetObjectPtr(), pArg1, ref pEx);
				AmccException.CheckAndThrow(pEx);
			}
			finally
			{
				if (pArg1 != IntPtr.Zero)
					Marshal.FreeHGlobal(pArg1);
			}
		}
		/// <summary>
		/// A response to this request arrives later through the responseToRecordingTriggersRequest
		/// event, not as a return value.
		/// </summary>
		public void requestRecordingTriggers(string arg1)
		{
			IntPtr pEx = IntPtr.Zero;
			IntPtr pArg1 = IntPtr.Zero;
			try
			{
				pArg1 = NativeStringHelper.NativeUtf8FromString(arg1);
				AudioProducerCLR_RequestRecordingTriggers(GetObjectPtr(), pArg1, ref pEx);
				AmccException.CheckAndThrow(pEx);
			}
			finally
			{
				if (pArg1 != IntPtr.Zero)
					Marshal.FreeHGlobal(pArg1);
			}
		}
		/// <summary>
		/// Same single-string pattern, counterpart to signalDeviceConnected below.
		/// </summary>
		public void signalDeviceDisconnected(string arg1)
		{
			IntPtr pEx = IntPtr.Zero;
			IntPtr pArg1 = IntPtr.Zero;
			try
			{
				pArg1 = NativeStringHelper.NativeUtf8FromString(arg1);
				AudioProducerCLR_SignalDeviceDisconnected(GetObjectPtr(), pArg1, ref pEx);
				AmccException.CheckAndThrow(pEx);
			}
			finally
			{
				if (pArg1 != IntPtr.Zero)
					Marshal.FreeHGlobal(pArg1);
			}
		}
		/// <summary>
		/// No arguments and no result. endAggressiveGainAdjustment is the matching call, and this
		/// class does not enforce their order.
		/// </summary>
		public void startAggressiveGainAdjustment()
		{
			IntPtr pEx = IntPtr.Zero;
			AudioProducerCLR_StartAggressiveGainAdjustment(GetObjectPtr(), ref pEx);
			AmccException.CheckAndThrow(pEx);
		}
		/// <summary>
		/// Can be called without a preceding start; any such check is left to the native side.
		/// </summary>
		public void endAggressiveGainAdjustment()
		{
			IntPtr pEx = IntPtr.Zero;
			AudioProducerCLR_EndAggressiveGainAdjustment(GetObjectPtr(), ref pEx);
			AmccException.CheckAndThrow(pEx);
		}
		/// <summary>
		/// Returns the native 64-bit value unchanged.
		/// </summary>
		public long getAudioConsumerTimeMs()
		{
			IntPtr pEx = IntPtr.Zero;
			long retVal = AudioProducerCLR_GetAudioConsumerTimeMs(GetObjectPtr(), ref pEx);
			AmccException.CheckAndThrow(pEx);

			return retVal;
		}
		/// <summary>
		/// Plain int from the native side, with no mapping to an enum.
		/// </summary>
		public int getAudioConsumerInterfaceVersion()
		{
			IntPtr pEx = IntPtr.Zero;
			int retVal = AudioProducerCLR_GetAudioConsumerInterfaceVersion(GetObjectPtr(), ref pEx);
			AmccException.CheckAndThrow(pEx);

			return retVal;
		}
		/// <summary>
		/// The cast accepts any int; an undefined status value comes through without error.
		/// </summary>
		public NtpStatus getNtpStatus()
		{
			IntPtr pEx = IntPtr.Zero;
			int retVal = AudioProducerCLR_GetNtpStatus(GetObjectPtr(), ref pEx);
			AmccException.CheckAndThrow(pEx);

			return (NtpStatus)retVal;
		}
		/// <summary>
		/// Fetched fresh on every call; nothing is cached between calls or between this method and
		/// the updateRecognizerInfo event.
		/// </summary>
		public string getRecognizerInfoJson()
		{
			IntPtr pEx = IntPtr.Zero;
			string retVal = "";
			IntPtr pValue = IntPtr.Zero;
			try
			{
				// The same SingleStringStruct round trip as the string properties, including the
				// empty result when pRefObject is zero.
				pValue = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SingleStringStruct)));
				AudioProducerCLR_GetRecognizerInfoJson(GetObjectPtr(), pValue, ref pEx);
				AmccException.CheckAndThrow(pEx);

				SingleStringStruct retValObj = Marshal.PtrToStructure<SingleStringStruct>(pValue);
				if (retValObj.pRefObject != IntPtr.Zero)
				{
					retVal = NativeStringHelper.StringFromNativeUtf8(retValObj.pData);
					var refObj = new GenericRefObject(retValObj.pRefObject);
				}
			}
			finally
			{
				if (pValue != IntPtr.Zero)
					Marshal.FreeHGlobal(pValue);
			}
			return retVal;
		}
		/// <summary>
		/// Only sends the request; whatever identifier results is not returned here.
		/// </summary>
		public void requestAuthorIdForInitialPairing(string arg1)
		{
			IntPtr pEx = IntPtr.Zero;
			IntPtr pArg1 = IntPtr.Zero;
			try
			{
				pArg1 = NativeStringHelper.NativeUtf8FromString(arg1);
				AudioProducerCLR_RequestAuthorIdForInitialPairing(GetObjectPtr(), pArg1, ref pEx);
				AmccException.CheckAndThrow(pEx);
			}
			finally
			{
				if (pArg1 != IntPtr.Zero)
					Marshal.FreeHGlobal(pArg1);
			}
		}
		/// <summary>
		/// Handlers of connectedDeviceListRequest call this to answer. The string is sent as given,
		/// without any check.
		/// </summary>
		public void respondToConnectedDeviceListRequest(string arg1)
		{
			IntPtr pEx = IntPtr.Zero;
			IntPtr pArg1 = IntPtr.Zero;
			try
			{
				pArg1 = NativeStringHelper.NativeUtf8FromString(arg1);
				AudioProducerCLR_RespondToConnectedDeviceListRequest(GetObjectPtr(), pArg1, ref pEx);
				AmccException.CheckAndThrow(pEx);
			}
			finally
			{
				if (pArg1 != IntPtr.Zero)
					Marshal.FreeHGlobal(pArg1);
			}
		}
		/// <summary>
		/// The reply to connectedDeviceVuDataRequest, with the same single-string handling.
		/// </summary>
		public void respondToConnectedDeviceVuDataRequest(string arg1)
		{
			IntPtr pEx = IntPtr.Zero;
			IntPtr pArg1 = IntPtr.Zero;
			try
			{
				pArg1 = NativeStringHelper.NativeUtf8FromString(arg1);
				AudioProducerCLR_RespondToConnectedDeviceVuDataRequest(GetObjectPtr(), pArg1, ref pEx);
				AmccException.CheckAndThrow(pEx);
			}
			finally
			{
				if (pArg1 != IntPtr.Zero)
					Marshal.FreeHGlobal(pArg1);
			}
		}
		/// <summary>
		/// Resume, resume-ambient and suspend each call their own export with no arguments. Their
		/// effect can be read back through microphoneRecordingState or isRecording.
		/// </summary>
		public void resumeRecording()
		{
			IntPtr pEx = IntPtr.Zero;
			AudioProducerCLR_ResumeRecording(GetObjectPtr(), ref pEx);
			AmccException.CheckAndThrow(pEx);
		}
		public void resumeAmbientRecording()
		{
			IntPtr pEx = IntPtr.Zero;
			AudioProducerCLR_ResumeAmbientRecording(GetObjectPtr(), ref pEx);
			AmccException.CheckAndThrow(pEx);
		}
		/// <summary>
		/// Suspends through the native export. No state is kept on the managed side, so repeated
		/// calls all reach the library.
		/// </summary>
		public void suspendRecording()
		{
			IntPtr pEx = IntPtr.Zero;
			AudioProducerCLR_SuspendRecording(GetObjectPtr(), ref pEx);
			AmccException.CheckAndThrow(pEx);
		}
		/// <summary>
		/// The reply comes back later through the responseToConfigurationRequest event.
		/// </summary>
		public void requestConfiguration(string arg1)
		{
			IntPtr pEx = IntPtr.Zero;
			IntPtr pArg1 = IntPtr.Zero;
			try
			{
				pArg1 = NativeStringHelper.NativeUtf8FromString(arg1);
				AudioProducerCLR_RequestConfiguration(GetObjectPtr(), pArg1, ref pEx);
				AmccException.CheckAndThrow(pEx);
			}
			finally
			{
				if (pArg1 != IntPtr.Zero)
					Marshal.FreeHGlobal(pArg1);
			}
		}
		/// <summary>
		/// Same pattern as signalDeviceDisconnected above, using its own export.
		/// </summary>
		public void signalDeviceConnected(string arg1)
		{
			IntPtr pEx = IntPtr.Zero;
			IntPtr pArg1 = IntPtr.Zero;
			try
			{
				pArg1 = NativeStringHelper.NativeUtf8FromString(arg1);
				AudioProducerCLR_SignalDeviceConnected(GetObjectPtr(), pArg1, ref pEx);
				AmccException.CheckAndThrow(pEx);
			}
			finally
			{
				if (pArg1 != IntPtr.Zero)
					Marshal.FreeHGlobal(pArg1);
			}
		}
		/// <summary>
		/// The string is forwarded as given for the native side to log.
		/// </summary>
		public void logRemoteMessage(string arg1)
		{
			IntPtr pEx = IntPtr.Zero;
			IntPtr pArg1 = IntPtr.Zero;
			try
			{
				pArg1 = NativeStringHelper.NativeUtf8FromString(arg1);
				AudioProducerCLR_LogRemoteMessage(GetObjectPtr(), pArg1, ref pEx);
				AmccException.CheckAndThrow(pEx);
			}
			finally
			{
				if (pArg1 != IntPtr.Zero)
					Marshal.FreeHGlobal(pArg1);
			}
		}
		/// <summary>
		/// Outgoing counterpart of the customMessageReceived event; the text is sent as given.
		/// </summary>
		public void sendCustomMessage(string arg1)
		{
			IntPtr pEx = IntPtr.Zero;
			IntPtr pArg1 = IntPtr.Zero;
			try
			{
				pArg1 = NativeStringHelper.NativeUtf8FromString(arg1);
				AudioProducerCLR_SendCustomMessage(GetObjectPtr(), pArg1, ref pEx);
				AmccException.CheckAndThrow(pEx);
			}
			finally
			{
				if (pArg1 != IntPtr.Zero)
					Marshal.FreeHGlobal(pArg1);
			}
		}
		public bool isPaired()
		{
			IntPtr pEx = IntPtr.Zero;
			// Non-zero from the native side means paired.
			bool retVal = Convert.ToBoolean(AudioProducerCLR_IsPaired(GetObjectPtr(), ref pEx));
			AmccException.CheckAndThrow(pEx);

			return retVal;
		}
		public bool isRecording()
		{
			IntPtr pEx = IntPtr.Zero;
			// Non-zero means recording. This is a separate export from the one behind
			// microphoneRecordingState.
			bool retVal = Convert.ToBoolean(AudioProducerCLR_IsRecording(GetObjectPtr(), ref pEx));
			AmccException.CheckAndThrow(pEx);

			return retVal;
		}
		/// <summary>
		/// The path string is forwarded in UTF-8 and freed after the call; the native side must
		/// keep its own copy if it needs one.
		/// </summary>
		public void setStorageManagerPath(string storageManagerPath)
		{
			IntPtr pEx = IntPtr.Zero;
			IntPtr pStorageManagerPath = IntPtr.Zero;
			try
			{
				pStorageManagerPath = NativeStringHelper.NativeUtf8FromString(storageManagerPath);
				AudioProducerCLR_SetStorageManagerPath(GetObjectPtr(), pStorageManagerPath, ref pEx);
				AmccException.CheckAndThrow(pEx);
			}
			finally
			{
				if (pStorageManagerPath != IntPtr.Zero)
					Marshal.FreeHGlobal(pStorageManagerPath);
			}
		}
		/// <summary>
		/// vadType passes through as an int, and the parameter string is converted to UTF-8. The
		/// load result is reported through the localVadLoadStateChange and wakeWordVadLoadError
		/// events.
		/// </summary>
		public void loadVad(
			int vadType,
			string vadParameters)
		{
			IntPtr pEx = IntPtr.Zero;
			IntPtr pVadParameters = IntPtr.Zero;
			try
			{
				pVadParameters = NativeStringHelper.NativeUtf8FromString(vadParameters);
				AudioProducerCLR_LoadVad(GetObjectPtr(), vadType, pVadParameters, ref pEx);
				AmccException.CheckAndThrow(pEx);
			}
			finally
			{
				// Frees the parameter buffer even when the native call reports an error.
				if (pVadParameters != IntPtr.Zero)
					Marshal.FreeHGlobal(pVadParameters);
			}
		}
	}
}
