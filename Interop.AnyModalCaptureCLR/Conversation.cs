/*
 * Wraps a native conversation object as a COM-visible managed class, reaching it through the
 * handle the base RefObject holds. Every property and method calls one Cdecl export with
 * GetObjectPtr() and a by-ref error pointer, then passes that pointer to
 * AmccException.CheckAndThrow before it uses any result. The two events are bridged lazily: the
 * first subscriber registers a managed callback delegate with the native side, and later
 * subscribers only join the multicast field. Removing the last subscriber unregisters the native
 * callback. The finalizer unregisters any callback still registered before calling Dispose(false).
 */
using System;
using System.Runtime.InteropServices;

namespace Interop.AnyModalCaptureCLR
{
	[Guid("B25F6138-9BDE-4A1C-B8D8-7BE0D8DD8667")]
	[ComVisible(true)]
	[ClassInterface(ClassInterfaceType.None)]
	public class Conversation : RefObject, IConversation
	{

		#region DLL Imports
		/// <summary>
		/// Each export takes the native object pointer first and ends with a by-ref pEx that starts
		/// as IntPtr.Zero; callers treat whatever is written there as an error to hand to
		/// CheckAndThrow. Getters that return strings or arrays fill a caller-allocated struct
		/// through the pointer argument instead.
		/// </summary>
		[DllImport("AnyModalCaptureCLR", EntryPoint="ConversationCLR_GetConversationDevices", CallingConvention=CallingConvention.Cdecl)]
		private static extern void ConversationCLR_GetConversationDevices(IntPtr self, IntPtr pDevicesOut, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", EntryPoint="ConversationCLR_GetInstanceName", CallingConvention=CallingConvention.Cdecl)]
		private static extern void ConversationCLR_GetInstanceName(IntPtr self, IntPtr pInstanceNameOut, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", EntryPoint="ConversationCLR_IsRecording", CallingConvention=CallingConvention.Cdecl)]
		private static extern bool ConversationCLR_IsRecording(IntPtr self, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", EntryPoint="ConversationCLR_GetConversationConnectionState", CallingConvention=CallingConvention.Cdecl)]
		private static extern int ConversationCLR_GetConversationConnectionState(IntPtr self, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", EntryPoint="ConversationCLR_StartConversation", CallingConvention=CallingConvention.Cdecl)]
		private static extern void ConversationCLR_StartConversation(IntPtr self, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", EntryPoint="ConversationCLR_EndConversation", CallingConvention=CallingConvention.Cdecl)]
		private static extern void ConversationCLR_EndConversation(IntPtr self, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", EntryPoint="ConversationCLR_StartRecording", CallingConvention=CallingConvention.Cdecl)]
		private static extern void ConversationCLR_StartRecording(IntPtr self, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", EntryPoint="ConversationCLR_StopRecording", CallingConvention=CallingConvention.Cdecl)]
		private static extern void ConversationCLR_StopRecording(IntPtr self, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", EntryPoint="ConversationCLR_AddConnectionStateChangedCallback", CallingConvention=CallingConvention.Cdecl)]
		private static extern void ConversationCLR_AddConnectionStateChangedCallback(IntPtr self, [MarshalAs(UnmanagedType.FunctionPtr)] AnyModalCaptureCLR_ConversationConnectionStateChangedCallback pCallback, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", EntryPoint="ConversationCLR_RemoveConnectionStateChangedCallback", CallingConvention=CallingConvention.Cdecl)]
		private static extern void ConversationCLR_RemoveConnectionStateChangedCallback(IntPtr self, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", EntryPoint="ConversationCLR_AddRecordingStateChangedCallback", CallingConvention=CallingConvention.Cdecl)]
		private static extern void ConversationCLR_AddRecordingStateChangedCallback(IntPtr self, [MarshalAs(UnmanagedType.FunctionPtr)] AnyModalCaptureCLR_IntCallback pCallback, ref IntPtr pEx);

		[DllImport("AnyModalCaptureCLR", EntryPoint="ConversationCLR_RemoveRecordingStateChangedCallback", CallingConvention=CallingConvention.Cdecl)]
		private static extern void ConversationCLR_RemoveRecordingStateChangedCallback(IntPtr self, ref IntPtr pEx);
		#endregion

		#region DLL Callback Delegates
		/// <summary>
		/// Signatures that native code calls back through; Cdecl must match what the registration
		/// exports expect. The errorMessage string comes through default delegate marshaling, not
		/// through the NativeStringHelper path that the string getters use.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		delegate void AnyModalCaptureCLR_ConversationConnectionStateChangedCallback(int oldState, int newState, int errorType, string errorMessage);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		delegate void AnyModalCaptureCLR_IntCallback(int value);
		#endregion

		#region Fields
		/// <summary>
		/// A null chain means no native connection callback is registered; the add and remove
		/// accessors and the finalizer all decide on this check.
		/// </summary>
		private ConversationConnectionStateChangedEventHandler _connectionStateChanged = null;
		/// <summary>
		/// Holds the registered bridge delegate so the garbage collector cannot collect it while
		/// native code keeps its function pointer. Without this field, a later native call could
		/// jump into a collected delegate.
		/// </summary>
		private AnyModalCaptureCLR_ConversationConnectionStateChangedCallback _connectionStateChangedCallback = null;
		private ConversationRecordingStateChangedEventHandler _recordingStateChanged = null;
		private AnyModalCaptureCLR_IntCallback _recordingStateChangedCallback = null;

		/// <summary>
		/// Serializes add and remove for both events, so the null check, native registration and
		/// chain update happen as one step. Without it, two concurrent first subscribers could both
		/// register natively.
		/// </summary>
		private readonly object _lockObject = new object();
		#endregion

		#region Constructor / Destructor
		public Conversation(IntPtr objP) : base(objP)
		{
			
		}

		/// <summary>
		/// Unregisters any native callback whose chain is still non-null, so the native side stops
		/// calling delegates that are about to become unreachable. ex is never passed to
		/// CheckAndThrow, so nothing is thrown from the finalizer.
		/// </summary>
		~Conversation()
		{
			IntPtr ex = IntPtr.Zero;
			if (_connectionStateChanged != null) ConversationCLR_RemoveConnectionStateChangedCallback(GetObjectPtr(), ref ex);
			if (_recordingStateChanged != null) ConversationCLR_RemoveRecordingStateChangedCallback(GetObjectPtr(), ref ex);
			Dispose(false);
		}
		#endregion

		#region Delegate Methods
		/// <summary>
		/// Runs when native code calls back. The ints are cast straight to the enums without a
		/// range check, so an undefined number arrives as that raw value. Every exception, from
		/// building the args or from a subscriber, is swallowed so none unwinds into the native
		/// caller.
		/// </summary>
		private void Conversation_ConnectionStateChanged(int oldState, int newState, int errorType, string errorMessage)
		{
			try
			{
				var args = new ConversationConnectionStateChangedEventArgs((ConversationConnectionState)oldState, (ConversationConnectionState)newState, (ConversationErrorType)errorType, errorMessage);
				_connectionStateChanged?.Invoke(this, args);
			}
			catch
			{

			}
		}

		public event ConversationConnectionStateChangedEventHandler connectionStateChanged
		{
			add
			{
				lock(_lockObject)
				{
					// First subscriber only: build the bridge delegate, store it, and register it
					// natively. If CheckAndThrow throws, the += below is skipped, the chain stays
					// null, and the next add retries the registration.
					if(_connectionStateChanged == null)
					{
						IntPtr ex = IntPtr.Zero;

						_connectionStateChangedCallback = new AnyModalCaptureCLR_ConversationConnectionStateChangedCallback(Conversation_ConnectionStateChanged);
						ConversationCLR_AddConnectionStateChangedCallback(GetObjectPtr(), _connectionStateChangedCallback, ref ex);

						AmccException.CheckAndThrow(ex);
					}

					_connectionStateChanged += value;
				}
			}

			remove
			{
				lock (_lockObject)
				{
					// Removing from an empty chain does nothing and never touches the native side.
					if (_connectionStateChanged == null)
						return;

					_connectionStateChanged -= value;

					// Only the last removal unregisters natively. The delegate field is cleared
					// after the native removal, so the delegate stays referenced for as long as
					// the native side may still call it.
					if(_connectionStateChanged == null)
					{
						IntPtr ex = IntPtr.Zero;

						ConversationCLR_RemoveConnectionStateChangedCallback(GetObjectPtr(), ref ex);
						_connectionStateChangedCallback = null;

						AmccException.CheckAndThrow(ex);
					}
				}
			}
		}

		/// <summary>
		/// Bridges the native recording callback. The int is cast to RecordingState without
		/// validation, and any exception is swallowed.
		/// </summary>
		private void Conversation_RecordingStateChanged(Int32 recordingStateValue)
		{
			try
			{
				var args = new ConversationRecordingStateChangedEventArgs((RecordingState)recordingStateValue);
				_recordingStateChanged?.Invoke(this, args);
			}
			catch
			{

			}
		}

		public event ConversationRecordingStateChangedEventHandler recordingStateChanged
		{
			add
			{
				lock (_lockObject)
				{
					// Same first-subscriber registration as connectionStateChanged, with its own
					// delegate field so each registered callback stays alive independently.
					if (_recordingStateChanged == null)
					{
						IntPtr ex = IntPtr.Zero;
						_recordingStateChangedCallback = new AnyModalCaptureCLR_IntCallback(Conversation_RecordingStateChanged);
						ConversationCLR_AddRecordingStateChangedCallback(GetObjectPtr(), _recordingStateChangedCallback, ref ex);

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

					// Last handler is gone: unregister natively first, then release the delegate.
					if (_recordingStateChanged == null)
					{
						IntPtr ex = IntPtr.Zero;
						ConversationCLR_RemoveRecordingStateChangedCallback(GetObjectPtr(), ref ex);
						_recordingStateChangedCallback = null;

						AmccException.CheckAndThrow(ex);
					}
				}
			}
		}
		#endregion

		#region Properties
		public IConversationDevice[] conversationDevices
		{
			get
			{
				IntPtr ex = IntPtr.Zero;
				// Starts empty, so a zero or negative size from native code yields an empty array
				// rather than null.
				IConversationDevice[] retVal = new IConversationDevice[0];

				IntPtr dataP = IntPtr.Zero;

				try
				{
					OutgoingArrayStruct outgoing = new OutgoingArrayStruct();
					outgoing.size = 0;
					outgoing.pData = IntPtr.Zero;

					// Unmanaged buffer sized for one OutgoingArrayStruct that the native call
					// fills. The finally below frees it on every path, including when
					// CheckAndThrow throws.
					dataP = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(OutgoingArrayStruct)));
					ConversationCLR_GetConversationDevices(GetObjectPtr(), dataP, ref ex);

					AmccException.CheckAndThrow(ex);

					outgoing = Marshal.PtrToStructure<OutgoingArrayStruct>(dataP);

					// pData points to size native object pointers. For example, with size 3, three
					// IntPtrs are copied into objPs and each is wrapped in its own
					// ConversationDevice, giving a three-element array.
					if (outgoing.size > 0)
					{
						IntPtr[] objPs = new IntPtr[outgoing.size];
						Marshal.Copy(outgoing.pData, objPs, 0, outgoing.size);

						retVal = new IConversationDevice[outgoing.size];
						for (int i = 0; i < outgoing.size; i++)
							retVal[i] = new ConversationDevice(objPs[i]);
					}

					// pRefObject is wrapped only after the pointers behind pData have been copied
					// out.
					var refObj = new GenericRefObject(outgoing.pRefObject);
				}
				finally
				{
					if(dataP != IntPtr.Zero)	Marshal.FreeHGlobal(dataP);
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
					// Same caller-allocated buffer pattern as conversationDevices, sized for one
					// SingleStringStruct and freed in finally.
					dataP = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SingleStringStruct)));
					ConversationCLR_GetInstanceName(GetObjectPtr(), dataP, ref ex);

					AmccException.CheckAndThrow(ex);

					var theStruct = Marshal.PtrToStructure<SingleStringStruct>(dataP);
					// If pRefObject comes back zero, pData is never read and the getter returns an
					// empty string. Otherwise the UTF-8 text is copied into a managed string
					// before pRefObject is wrapped.
					if(theStruct.pRefObject != IntPtr.Zero)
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

		public Boolean isRecording
		{
			get
			{
				IntPtr ex = IntPtr.Zero;
				// The bool return has no MarshalAs, so it is marshaled as a 4-byte value in which
				// any non-zero result reads as true.
				Boolean retVal = ConversationCLR_IsRecording(GetObjectPtr(), ref ex);

				AmccException.CheckAndThrow(ex);

				return retVal;
			}
		}

		public ConversationConnectionState conversationConnectionState
		{
			get
			{
				IntPtr ex = IntPtr.Zero;
				Int32 retVal = ConversationCLR_GetConversationConnectionState(GetObjectPtr(), ref ex);

				AmccException.CheckAndThrow(ex);

				// Cast without a range check; an unknown native value passes through as a raw
				// ConversationConnectionState.
				return (ConversationConnectionState)retVal;
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// The four control methods share one shape: call the export, then hand ex to
		/// CheckAndThrow. None of them returns a status of its own.
		/// </summary>
		public void startConversation()
		{
			IntPtr ex = IntPtr.Zero;
			ConversationCLR_StartConversation(GetObjectPtr(), ref ex);

			AmccException.CheckAndThrow(ex);
		}

		public void endConversation()
		{
			IntPtr ex = IntPtr.Zero;
			ConversationCLR_EndConversation(GetObjectPtr(), ref ex);

			AmccException.CheckAndThrow(ex);
		}

		public void startRecording()
		{
			IntPtr ex = IntPtr.Zero;
			ConversationCLR_StartRecording(GetObjectPtr(), ref ex);

			AmccException.CheckAndThrow(ex);
		}

		public void stopRecording()
		{
			IntPtr ex = IntPtr.Zero;
			ConversationCLR_StopRecording(GetObjectPtr(), ref ex);

			AmccException.CheckAndThrow(ex);
		}
		#endregion
	}
}
