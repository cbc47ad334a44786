/*
 * Wraps a native conversation device as a COM-visible managed object, using the native handle kept
 * by the base RefObject; Conversation builds these from the pointers in its device list. Each
 * property getter calls one Cdecl export with GetObjectPtr() and a by-ref error pointer and checks
 * that pointer through AmccException.CheckAndThrow. It then either casts an int to an enum or
 * copies a string out of a caller-allocated SingleStringStruct. Five events bridge native
 * callbacks: the first subscriber to each registers a stored delegate natively, and the last one
 * to leave unregisters it. The finalizer unregisters whatever is still registered before
 * Dispose(false). One lock shared by all five events keeps these registration steps ordered.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop.AnyModalCaptureCLR
{
	[Guid("F9DD00D9-5C1D-4F1B-9E2D-A211B43A5CD9")]
	[ComVisible(true)]
	[ClassInterface(ClassInterfaceType.None)]
	public class ConversationDevice : RefObject, IConversationDevice
	{

		#region DLL Imports
		/// <summary>
		/// Scalar getters return their value as the function result, while string getters write
		/// into a struct at the pointer argument. Every export reports failure only through pEx,
		/// which callers start at IntPtr.Zero.
		/// </summary>
		[DllImport("AnyModalCaptureCLR", EntryPoint="ConversationDeviceCLR_GetDeviceType", CallingConvention=CallingConvention.Cdecl)]
		private static extern Int32 ConversationDeviceCLR_GetDeviceType(IntPtr self, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", EntryPoint="ConversationDeviceCLR_GetDeviceLocation", CallingConvention=CallingConvention.Cdecl)]
		private static extern Int32 ConversationDeviceCLR_GetDeviceLocation(IntPtr self, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", EntryPoint="ConversationDeviceCLR_GetDeviceName", CallingConvention=CallingConvention.Cdecl)]
		private static extern void ConversationDeviceCLR_GetDeviceName(IntPtr self, IntPtr deviceNameOut, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", EntryPoint="ConversationDeviceCLR_GetInstanceName", CallingConvention=CallingConvention.Cdecl)]
		private static extern void ConversationDeviceCLR_GetInstanceName(IntPtr self, IntPtr instanceNameOut, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", EntryPoint="ConversationDeviceCLR_GetConnectionState", CallingConvention=CallingConvention.Cdecl)]
		private static extern Int32 ConversationDeviceCLR_GetConnectionState(IntPtr self, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", EntryPoint="ConversationDeviceCLR_GetChannel", CallingConvention=CallingConvention.Cdecl)]
		private static extern void ConversationDeviceCLR_GetChannel(IntPtr self, IntPtr channelOut, ref IntPtr pEx);

		/// <summary>
		/// Each event has an Add/Remove pair. The Remove exports take only the object pointer and
		/// pEx, not the delegate that was registered.
		/// </summary>
		[DllImport("AnyModalCaptureCLR", EntryPoint="ConversationDeviceCLR_AddConnectionStateChangedCallback", CallingConvention=CallingConvention.Cdecl)]
		private static extern void ConversationDeviceCLR_AddConnectionStateChangedCallback(IntPtr self, [MarshalAs(UnmanagedType.FunctionPtr)] AnyModalCaptureCLR_ConversationConnectionStateChangedCallback pCallback, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", EntryPoint="ConversationDeviceCLR_RemoveConnectionStateChangedCallback", CallingConvention=CallingConvention.Cdecl)]
		private static extern void ConversationDeviceCLR_RemoveConnectionStateChangedCallback(IntPtr self, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", EntryPoint="ConversationDeviceCLR_AddConversationStreamAvailableCallback", CallingConvention=CallingConvention.Cdecl)]
		private static extern void ConversationDeviceCLR_AddConversationStreamAvailableCallback(IntPtr self, [MarshalAs(UnmanagedType.FunctionPtr)] AnyModalCaptureCLR_RefObjectCallback pCallback, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", EntryPoint="ConversationDeviceCLR_RemoveConversationStreamAvailableCallback", CallingConvention=CallingConvention.Cdecl)]
		private static extern void ConversationDeviceCLR_RemoveConversationStreamAvailableCallback(IntPtr self, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", EntryPoint="ConversationDeviceCLR_AddAudioAlertCallback", CallingConvention=CallingConvention.Cdecl)]
		private static extern void ConversationDeviceCLR_AddAudioAlertCallback(IntPtr self, [MarshalAs(UnmanagedType.FunctionPtr)] AnyModalCaptureCLR_IntCallback pCallback, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", EntryPoint="ConversationDeviceCLR_RemoveAudioAlertCallback", CallingConvention=CallingConvention.Cdecl)]
		private static extern void ConversationDeviceCLR_RemoveAudioAlertCallback(IntPtr self, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", EntryPoint="ConversationDeviceCLR_AddRecordingStateChangedCallback", CallingConvention=CallingConvention.Cdecl)]
		private static extern void ConversationDeviceCLR_AddRecordingStateChangedCallback(IntPtr self, [MarshalAs(UnmanagedType.FunctionPtr)] AnyModalCaptureCLR_IntCallback pCallback, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", EntryPoint="ConversationDeviceCLR_RemoveRecordingStateChangedCallback", CallingConvention=CallingConvention.Cdecl)]
		private static extern void ConversationDeviceCLR_RemoveRecordingStateChangedCallback(IntPtr self, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", EntryPoint="ConversationDeviceCLR_AddAudioLevelCallback", CallingConvention=CallingConvention.Cdecl)]
		private static extern void ConversationDeviceCLR_AddAudioLevelCallback(IntPtr self, [MarshalAs(UnmanagedType.FunctionPtr)] AnyModalCaptureCLR_FloatCallback pCallback, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", EntryPoint="ConversationDeviceCLR_RemoveAudioLevelCallback", CallingConvention=CallingConvention.Cdecl)]
		private static extern void ConversationDeviceCLR_RemoveAudioLevelCallback(IntPtr self, ref IntPtr pEx);
		#endregion

		#region DLL Callback Delegates
		/// <summary>
		/// Callback shapes that native code calls with Cdecl. The RefObject shape carries a raw
		/// native object pointer that the stream handler wraps; the int and float shapes carry one
		/// value each.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		delegate void AnyModalCaptureCLR_ConversationConnectionStateChangedCallback(int oldState, int newState, int errorType, string errorMessage);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		delegate void AnyModalCaptureCLR_RefObjectCallback(IntPtr refObj);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		delegate void AnyModalCaptureCLR_IntCallback(int value);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		delegate void AnyModalCaptureCLR_FloatCallback(float value);
		#endregion

		#region Fields
		/// <summary>
		/// Each event keeps a handler chain and a bridge delegate. A null chain marks that no
		/// native callback is registered for that event, and the accessors and the finalizer both
		/// rely on this.
		/// </summary>
		private ConversationDeviceConnectionStateChangedEventHandler _connectionStateChanged = null;
		/// <summary>
		/// Keeps the registered delegate reachable so the garbage collector cannot collect it while
		/// native code may still call through its function pointer.
		/// </summary>
		private AnyModalCaptureCLR_ConversationConnectionStateChangedCallback _connectionStateChangedCallback = null;
		private ConversationDeviceConversationStreamAvailableEventHandler _conversationStreamAvailable = null;
		private AnyModalCaptureCLR_RefObjectCallback _conversationStreamAvailableCallback = null;
		private ConversationDeviceAudioAlertEventHandler _audioAlert = null;
		/// <summary>
		/// The audio alert and recording state callbacks share a delegate type but need separate
		/// fields, because each registration must keep its own delegate alive.
		/// </summary>
		private AnyModalCaptureCLR_IntCallback _audioAlertCallback = null;
		private ConversationDeviceRecordingStateChangedEventHandler _recordingStateChanged = null;
		private AnyModalCaptureCLR_IntCallback _recordingStateChangedCallback = null;
		private ConversationDeviceAudioLevelEventHandler _audioLevel = null;
		private AnyModalCaptureCLR_FloatCallback _audioLevelCallback = null;

		/// <summary>
		/// One lock guards all five events, so add and remove on any of them run one at a time per
		/// device.
		/// </summary>
		private readonly object _lockObject = new object();
		#endregion

		#region Constructor / Destructor
		public ConversationDevice(IntPtr objP) : base(objP)
		{
			
		}

		/// <summary>
		/// Unregisters each callback whose chain is still non-null, in declaration order, before
		/// the base cleanup. ex is reused for every call and never passed to CheckAndThrow, so the
		/// finalizer raises nothing from it.
		/// </summary>
		~ConversationDevice()
		{
			IntPtr ex = IntPtr.Zero;
			if (_connectionStateChanged != null) ConversationDeviceCLR_RemoveConnectionStateChangedCallback(GetObjectPtr(), ref ex);
			if (_conversationStreamAvailable != null) ConversationDeviceCLR_RemoveConversationStreamAvailableCallback(GetObjectPtr(), ref ex);
			if (_audioAlert != null) ConversationDeviceCLR_RemoveAudioAlertCallback(GetObjectPtr(), ref ex);
			if (_recordingStateChanged != null) ConversationDeviceCLR_RemoveRecordingStateChangedCallback(GetObjectPtr(), ref ex);
			if (_audioLevel != null) ConversationDeviceCLR_RemoveAudioLevelCallback(GetObjectPtr(), ref ex);
			Dispose(false);
		}
		#endregion

		#region Properties
		public ConversationDeviceType deviceType
		{
			get
			{
				IntPtr ex = IntPtr.Zero;
				Int32 retVal = ConversationDeviceCLR_GetDeviceType(GetObjectPtr(), ref ex);

				AmccException.CheckAndThrow(ex);

				// The native int is cast directly; a value with no named ConversationDeviceType
				// member passes through unchanged.
				return (ConversationDeviceType)retVal;
			}
		}

		public ConversationDeviceLocation deviceLocation
		{
			get
			{
				IntPtr ex = IntPtr.Zero;
				Int32 retVal = ConversationDeviceCLR_GetDeviceLocation(GetObjectPtr(), ref ex);

				AmccException.CheckAndThrow(ex);

				// Same direct cast as deviceType, with no validation of the native value.
				return (ConversationDeviceLocation)retVal;
			}
		}

		public String deviceName
		{
			get
			{
				IntPtr ex = IntPtr.Zero;
				// Defaults to empty: if pRefObject comes back zero, the text behind pData is not
				// read at all.
				String retVal = "";

				IntPtr dataP = IntPtr.Zero;
				try
				{
					// Buffer sized for one SingleStringStruct, filled by the native call and freed
					// in finally, including when CheckAndThrow throws.
					dataP = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SingleStringStruct)));
					ConversationDeviceCLR_GetDeviceName(GetObjectPtr(), dataP, ref ex);

					AmccException.CheckAndThrow(ex);

					var theStruct = Marshal.PtrToStructure<SingleStringStruct>(dataP);
					if (theStruct.pRefObject != IntPtr.Zero)
					{
						// The text is copied into a managed string before pRefObject is wrapped,
						// so pData is read first.
						retVal = NativeStringHelper.StringFromNativeUtf8(theStruct.pData);
						var tmpObj = new GenericRefObject(theStruct.pRefObject);
					}
				}
				finally
				{
					if (dataP != IntPtr.Zero) Marshal.FreeHGlobal(dataP);
				}

				return retVal;
			}
		}

		public String instanceName
		{
			get
			{
				IntPtr ex = IntPtr.Zero;
				String retVal = "";

				IntPtr dataP = IntPtr.Zero;
				try
				{
					dataP = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SingleStringStruct)));
					// Same buffer, empty-default and wrap order as deviceName; only the export
					// differs.
					ConversationDeviceCLR_GetInstanceName(GetObjectPtr(), dataP, ref ex);

					AmccException.CheckAndThrow(ex);

					var theStruct = Marshal.PtrToStructure<SingleStringStruct>(dataP);
					if (theStruct.pRefObject != IntPtr.Zero)
					{
						retVal = NativeStringHelper.StringFromNativeUtf8(theStruct.pData);
						var tmpObj = new GenericRefObject(theStruct.pRefObject);
					}
				}
				finally
				{
					if (dataP != IntPtr.Zero) Marshal.FreeHGlobal(dataP);
				}

				return retVal;
			}
		}

		public ConversationConnectionState connectionState
		{
			get
			{
				IntPtr ex = IntPtr.Zero;
				Int32 retVal = ConversationDeviceCLR_GetConnectionState(GetObjectPtr(), ref ex);

				AmccException.CheckAndThrow(ex);

				// Reuses the conversation-level ConversationConnectionState enum for the device's
				// state, cast without a range check.
				return (ConversationConnectionState)retVal;
			}
		}

		public String channel
		{
			get
			{
				IntPtr ex = IntPtr.Zero;
				// channel comes back as text rather than a number, with the same empty default and
				// buffer handling as deviceName.
				String retVal = "";

				IntPtr dataP = IntPtr.Zero;
				try
				{
					dataP = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SingleStringStruct)));
					ConversationDeviceCLR_GetChannel(GetObjectPtr(), dataP, ref ex);

					AmccException.CheckAndThrow(ex);

					var theStruct = Marshal.PtrToStructure<SingleStringStruct>(dataP);
					if (theStruct.pRefObject != IntPtr.Zero)
					{
						retVal = NativeStringHelper.StringFromNativeUtf8(theStruct.pData);
						var tmpObj = new GenericRefObject(theStruct.pRefObject);
					}
				}
				finally
				{
					if (dataP != IntPtr.Zero) Marshal.FreeHGlobal(dataP);
				}

				return retVal;
			}
		}
		#endregion

		#region Delegate Methods
		/// <summary>
		/// Native entry point for connection changes. The three ints are cast to enums unchecked,
		/// and every exception, including one from a subscriber, is swallowed so none unwinds into
		/// the native caller.
		/// </summary>
		private void ConversationDevice_ConnectionStateChanged(int oldState, int newState, int errorType, string errorMessage)
		{
			try
			{
				var args = new ConversationDeviceConnectionStateChangedEventArgs((ConversationConnectionState)oldState, (ConversationConnectionState)newState, (ConversationErrorType)errorType, errorMessage);
				_connectionStateChanged?.Invoke(this, args);
			}
			catch
			{

			}
		}
		#endregion

		#region Events
		public event ConversationDeviceConnectionStateChangedEventHandler connectionStateChanged
		{
			add
			{
				lock (_lockObject)
				{
					// First subscriber: create and store the bridge delegate, then register it. If
					// CheckAndThrow throws, the += below is skipped, the chain stays null, and the
					// next add retries.
					if (_connectionStateChanged == null)
					{
						IntPtr ex = IntPtr.Zero;

						_connectionStateChangedCallback = new AnyModalCaptureCLR_ConversationConnectionStateChangedCallback(ConversationDevice_ConnectionStateChanged);
						ConversationDeviceCLR_AddConnectionStateChangedCallback(GetObjectPtr(), _connectionStateChangedCallback, ref ex);

						AmccException.CheckAndThrow(ex);
					}

					_connectionStateChanged += value;
				}
			}

			remove
			{
				lock (_lockObject)
				{
					// Removing from an empty chain does nothing and leaves the native side
					// untouched.
					if (_connectionStateChanged == null)
						return;

					_connectionStateChanged -= value;

					// Last handler is gone: unregister natively before clearing the delegate
					// field, so the delegate stays referenced until the native side has released
					// it.
					if (_connectionStateChanged == null)
					{
						IntPtr ex = IntPtr.Zero;

						ConversationDeviceCLR_RemoveConnectionStateChangedCallback(GetObjectPtr(), ref ex);
						_connectionStateChangedCallback = null;

						AmccException.CheckAndThrow(ex);
					}
				}
			}
		}

		/// <summary>
		/// A new ConversationStream is built from the native pointer on every callback, before
		/// subscribers are invoked, and travels in the event args. If building it or any subscriber
		/// throws, the exception is swallowed.
		/// </summary>
		private void ConversationDevice_ConversationStreamAvailable(IntPtr conversationStream)
		{
			try
			{
				var streamObj = new ConversationStream(conversationStream);

				var args = new ConversationDeviceConversationStreamAvailableEventArgs(streamObj);
				_conversationStreamAvailable?.Invoke(this, args);
			}
			catch
			{

			}
		}

		public event ConversationDeviceConversationStreamAvailableEventHandler conversationStreamAvailable
		{
			add
			{
				lock (_lockObject)
				{
					// Registers the stream callback only when the chain is empty; later
					// subscribers just join the chain.
					if (_conversationStreamAvailable == null)
					{
						IntPtr ex = IntPtr.Zero;

						_conversationStreamAvailableCallback = new AnyModalCaptureCLR_RefObjectCallback(ConversationDevice_ConversationStreamAvailable);
						ConversationDeviceCLR_AddConversationStreamAvailableCallback(GetObjectPtr(), _conversationStreamAvailableCallback, ref ex);

						AmccException.CheckAndThrow(ex);
					}

					_conversationStreamAvailable += value;
				}
			}

			remove
			{
				lock (_lockObject)
				{
					if (_conversationStreamAvailable == null)
						return;

					_conversationStreamAvailable -= value;

					// The stream callback is unregistered only when the last handler leaves, and
					// its delegate field is cleared afterwards.
					if (_conversationStreamAvailable == null)
					{
						IntPtr ex = IntPtr.Zero;

						ConversationDeviceCLR_RemoveConversationStreamAvailableCallback(GetObjectPtr(), ref ex);
						_conversationStreamAvailableCallback = null;

						AmccException.CheckAndThrow(ex);
					}
				}
			}
		}

		/// <summary>
		/// The alert value is passed to the args as the raw int, with no enum cast, and exceptions
		/// are swallowed.
		/// </summary>
		private void ConversationDevice_AudioAlert(Int32 alertValue)
		{
			try
			{
				var args = new ConversationDeviceAudioAlertEventArgs(alertValue);
				_audioAlert?.Invoke(this, args);
			}
			catch
			{

			}
		}

		public event ConversationDeviceAudioAlertEventHandler audioAlert
		{
			add
			{
				lock (_lockObject)
				{
					// Same first-subscriber registration, storing the delegate in
					// _audioAlertCallback.
					if (_audioAlert == null)
					{
						IntPtr ex = IntPtr.Zero;
						_audioAlertCallback = new AnyModalCaptureCLR_IntCallback(ConversationDevice_AudioAlert);
						ConversationDeviceCLR_AddAudioAlertCallback(GetObjectPtr(), _audioAlertCallback, ref ex);

						AmccException.CheckAndThrow(ex);
					}

					_audioAlert += value;
				}
			}

			remove
			{
				lock (_lockObject)
				{
					if (_audioAlert == null)
						return;

					_audioAlert -= value;

					// Unregister and release the audio alert delegate once the chain is empty.
					if (_audioAlert == null)
					{
						IntPtr ex = IntPtr.Zero;

						ConversationDeviceCLR_RemoveAudioAlertCallback(GetObjectPtr(), ref ex);
						_audioAlertCallback = null;

						AmccException.CheckAndThrow(ex);
					}
				}
			}
		}

		/// <summary>
		/// The int is cast to RecordingState without validation; any exception is swallowed before
		/// it can reach native code.
		/// </summary>
		private void ConversationDevice_RecordingStateChanged(Int32 recordingStateValue)
		{
			try
			{
				var args = new ConversationDeviceRecordingStateChangedEventArgs((RecordingState)recordingStateValue);
				_recordingStateChanged?.Invoke(this, args);
			}
			catch
			{

			}
		}

		public event ConversationDeviceRecordingStateChangedEventHandler recordingStateChanged
		{
			add
			{
				lock (_lockObject)
				{
					// Registers through its own _recordingStateChangedCallback field, separate
					// from the audio alert delegate of the same type.
					if (_recordingStateChanged == null)
					{
						IntPtr ex = IntPtr.Zero;
						_recordingStateChangedCallback = new AnyModalCaptureCLR_IntCallback(ConversationDevice_RecordingStateChanged);
						ConversationDeviceCLR_AddRecordingStateChangedCallback(GetObjectPtr(), _recordingStateChangedCallback, ref ex);

						AmccException.CheckAndThrow(ex);
					}

					_recordingStateChanged += value;
				}
			}

			remove
			{
				lock (_lockObject)
				{
					if (_recordingStateChanged == null)
						return;

					_recordingStateChanged -= value;

					// Native removal happens before the delegate field is cleared, matching the
					// other events.
					if (_recordingStateChanged == null)
					{
						IntPtr ex = IntPtr.Zero;

						ConversationDeviceCLR_RemoveRecordingStateChangedCallback(GetObjectPtr(), ref ex);
						_recordingStateChangedCallback = null;

						AmccException.CheckAndThrow(ex);
					}
				}
			}
		}

		/// <summary>
		/// The float level is forwarded exactly as received; nothing here scales or clamps it.
		/// </summary>
		private void ConversationDevice_AudioLevel(float audioLevelValue)
		{
			try
			{
				var args = new ConversationDeviceAudioLevelEventArgs(audioLevelValue);
				_audioLevel?.Invoke(this, args);
			}
			catch
			{

			}
		}

		public event ConversationDeviceAudioLevelEventHandler audioLevel
		{
			add
			{
				lock (_lockObject)
				{
					// The first audio level subscriber registers the float bridge, and later ones
					// only extend the chain.
					if (_audioLevel == null)
					{
						IntPtr ex = IntPtr.Zero;
						_audioLevelCallback = new AnyModalCaptureCLR_FloatCallback(ConversationDevice_AudioLevel);
						ConversationDeviceCLR_AddAudioLevelCallback(GetObjectPtr(), _audioLevelCallback, ref ex);

						AmccException.CheckAndThrow(ex);
					}

					_audioLevel += value;
				}
			}

			remove
			{
				lock (_lockObject)
				{
					if (_audioLevel == null)
						return;

					_audioLevel -= value;

					// The final removal unregisters the level callback and drops the delegate. A
					// failure reported in ex is thrown only after the field is already cleared.
					if (_audioLevel == null)
					{
						IntPtr ex = IntPtr.Zero;
						ConversationDeviceCLR_RemoveAudioLevelCallback(GetObjectPtr(), ref ex);
						_audioLevelCallback = null;

						AmccException.CheckAndThrow(ex);
					}
				}
			}
		}
		#endregion
	}
}
