/*
 * Exposes functions of the native AnyModalCaptureCLR library as managed classes, several of them
 * visible to COM. Every wrapper method follows one sequence: convert string arguments to native
 * UTF-8 buffers, call a Cdecl export with the object's native pointer and a by-ref error pointer,
 * pass that error pointer to AmccException.CheckAndThrow before using any result, and free the
 * buffers in a finally block. Strings coming back from native code arrive through a
 * SingleStringStruct buffer that the managed side allocates and frees. SpecialtyMapManager also
 * turns a single native callback into a managed event and a late-bound callable object.
 */
using System;
using System.Runtime.InteropServices;


namespace Interop.AnyModalCaptureCLR {
/// <summary>
/// COM-creatable factory whose single method builds a native server connection from endpoint,
/// credential and token strings and wraps the result in ServerConnection.
/// </summary>
[ComVisible(true)]
[ClassInterface(ClassInterfaceType.None)]
[Guid("DE4ADF5E-17FA-4582-8F2B-322A756E88F1")]
public class ServerConnectionFactory : IServerConnectionFactory
{
    
	/// <summary>
	/// All twelve string arguments are positional UTF-8 pointers, so their order in the call below
	/// must match this declaration exactly; the connection pointer and error pointer are written
	/// back through the two ref parameters.
	/// </summary>
	[DllImport("AnyModalCaptureCLR", CallingConvention=CallingConvention.Cdecl)]
	private static extern void ServerConnectionFactory_ConstructServerConnection(IntPtr pBaseEndpointString, IntPtr pUserNameString, IntPtr pPasswordString, IntPtr pAccountString, IntPtr pUserNameForMedWebString, IntPtr pPasswordForMedWebString, IntPtr pAccountForMedWebString, IntPtr pCookieForMedWeb, IntPtr pClientId, IntPtr pClientSecret, IntPtr pAccessToken, IntPtr pRefreshToken, ref IntPtr pServConn, ref IntPtr pEx);
	/// <summary>
	/// Returns null, without throwing, when the native call reports no error but leaves the
	/// connection pointer at zero. Each optional argument defaults to an empty string, so every
	/// parameter is still converted and passed.
	/// </summary>
	public IServerConnection constructServerConnection(string baseEndpoint, string userName, string password, string account, string userNameForMedWeb = "", string passwordForMedWeb = "", string loginUrlForMedWeb = "", string cookieForMedWeb = "", string clientId = "", string clientSecret = "", string accessToken = "", string refreshToken = "")
	{
		// Every native buffer starts at IntPtr.Zero so the finally block can tell which ones were
		// allocated; if a conversion throws partway through, only the buffers converted before it
		// are non-zero and get freed.
		IntPtr ex = IntPtr.Zero;
		IntPtr nBaseEndpoint = IntPtr.Zero;
		IntPtr nUserName = IntPtr.Zero;
		IntPtr nPassword = IntPtr.Zero;
		IntPtr nAccount = IntPtr.Zero;
		IntPtr nUserNameForMedWeb = IntPtr.Zero;
		IntPtr nPasswordForMedWeb = IntPtr.Zero;
		IntPtr nLoginUrlForMedWeb = IntPtr.Zero;
		IntPtr nCookieForMedWeb = IntPtr.Zero;
		IntPtr nClientId = IntPtr.Zero;
		IntPtr nClientSecret = IntPtr.Zero;
		IntPtr nAccessToken = IntPtr.Zero;
		IntPtr nRefreshToken = IntPtr.Zero;
		ServerConnection servConn = null;
		IntPtr servConnPtr = IntPtr.Zero;
		try
		{
			nBaseEndpoint = NativeStringHelper.NativeUtf8FromString(baseEndpoint);
			nUserName = NativeStringHelper.NativeUtf8FromString(userName);
			nPassword = NativeStringHelper.NativeUtf8FromString(password);
			nAccount = NativeStringHelper.NativeUtf8FromString(account);
			nUserNameForMedWeb = NativeStringHelper.NativeUtf8FromString(userNameForMedWeb);
			nPasswordForMedWeb = NativeStringHelper.NativeUtf8FromString(passwordForMedWeb);
			nLoginUrlForMedWeb = NativeStringHelper.NativeUtf8FromString(loginUrlForMedWeb);
			nCookieForMedWeb = NativeStringHelper.NativeUtf8FromString(cookieForMedWeb);
			nClientId = NativeStringHelper.NativeUtf8FromString(clientId);
			nClientSecret = NativeStringHelper.NativeUtf8FromString(clientSecret);
			nAccessToken = NativeStringHelper.NativeUtf8FromString(accessToken);
			nRefreshToken = NativeStringHelper.NativeUtf8FromString(refreshToken);
			ServerConnectionFactory_ConstructServerConnection(nBaseEndpoint, nUserName, nPassword, nAccount, nUserNameForMedWeb, nPasswordForMedWeb, nLoginUrlForMedWeb, nCookieForMedWeb, nClientId, nClientSecret, nAccessToken, nRefreshToken, ref servConnPtr, ref ex);
			// The error is checked before servConnPtr is read, so a failed native call throws here
			// and no wrapper is created.
			AmccException.CheckAndThrow(ex);
			// A zero pointer with no error leaves servConn null; callers must handle a null
			// return.
			if (servConnPtr != IntPtr.Zero)
			{
				servConn = new ServerConnection(servConnPtr);
			}
		}
		finally
		{
			// Runs on success and on exceptions alike, releasing each buffer from
			// NativeStringHelper with FreeHGlobal once the native call has returned.
			if (nBaseEndpoint != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(nBaseEndpoint);
			}
			if (nUserName != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(nUserName);
			}
			if (nPassword != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(nPassword);
			}
			if (nAccount != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(nAccount);
			}
			if (nUserNameForMedWeb != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(nUserNameForMedWeb);
			}
			if (nPasswordForMedWeb != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(nPasswordForMedWeb);
			}
			if (nLoginUrlForMedWeb != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(nLoginUrlForMedWeb);
			}
			if (nCookieForMedWeb != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(nCookieForMedWeb);
			}
			if (nClientId != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(nClientId);
			}
			if (nClientSecret != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(nClientSecret);
			}
			if (nAccessToken != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(nAccessToken);
			}
			if (nRefreshToken != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(nRefreshToken);
			}
		}
		return servConn;
	}
}

/// <summary>
/// Wraps a native session log handle held by the RefObject base, exposing its name, speaker, audio
/// id range and length, and audio finalization.
/// </summary>
[ComVisible(false)]
public class SessionLog : RefObject, ISessionLog, IRefObject, IDisposable
{
	public SessionLog(IntPtr objP) : base(objP)
	{
	}

    /// <summary>
    /// The finalizer routes to Dispose(false), the non-disposing path of the base class's dispose
    /// logic, for instances that were never disposed explicitly.
    /// </summary>
    ~SessionLog()
    {
		this.Dispose(false);
	}
    
	[DllImport("AnyModalCaptureCLR", CallingConvention=CallingConvention.Cdecl)]
	private static extern void SessionLog_GetSessionName(IntPtr self, IntPtr pValue, ref IntPtr pEx);
    
	[DllImport("AnyModalCaptureCLR", CallingConvention=CallingConvention.Cdecl)]
	private static extern void SessionLog_SetSessionName(IntPtr self, IntPtr value, ref IntPtr pEx);
    
	/// <summary>
	/// The getter allocates a SingleStringStruct-sized buffer for the native side to fill, then
	/// reads it back. An empty string is returned when the struct's pRefObject is zero.
	/// </summary>
	public string sessionName
	{
		get
		{
			IntPtr ex = IntPtr.Zero;
			string s = "";
			IntPtr pValue = IntPtr.Zero;
			try
			{
				pValue = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SingleStringStruct)));
				SessionLog_GetSessionName(GetObjectPtr(), pValue, ref ex);
				AmccException.CheckAndThrow(ex);
				SingleStringStruct ss = Marshal.PtrToStructure<SingleStringStruct>(pValue);
				// The text is copied out of pData first, then pRefObject is wrapped in a
				// GenericRefObject; the returned string does not depend on pData after the copy.
				if (ss.pRefObject != IntPtr.Zero)
				{
					s = NativeStringHelper.StringFromNativeUtf8(ss.pData);
					var refTarget = new GenericRefObject(ss.pRefObject);
				}
			}
			finally
			{
				// Only the struct buffer allocated here is freed; pData is never freed directly.
				if (pValue != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(pValue);
				}
			}
			return s;
		}
		// The converted value is freed after the native call whether or not it throws.
		set
		{
			IntPtr ex = IntPtr.Zero;
			IntPtr nvalue = IntPtr.Zero;
			try
			{
				nvalue = NativeStringHelper.NativeUtf8FromString(value);
				SessionLog_SetSessionName(GetObjectPtr(), nvalue, ref ex);
				AmccException.CheckAndThrow(ex);
			}
			finally
			{
				if (nvalue != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(nvalue);
				}
			}
			
		}
	}

	[DllImport("AnyModalCaptureCLR", CallingConvention=CallingConvention.Cdecl)]
	private static extern float SessionLog_GetAudioLength(IntPtr self, ref IntPtr pEx);
    
	/// <summary>
	/// Read-only; the native float is returned only after the error check passes.
	/// </summary>
	public float audioLength
	{
		get
		{
			IntPtr ex = IntPtr.Zero;
			float rv = SessionLog_GetAudioLength(GetObjectPtr(), ref ex);
			AmccException.CheckAndThrow(ex);
			return rv;
		}
	}

	[DllImport("AnyModalCaptureCLR", CallingConvention=CallingConvention.Cdecl)]
	private static extern int SessionLog_GetFirstAudioId(IntPtr self, ref IntPtr pEx);
    
	/// <summary>
	/// firstAudioId and lastAudioId each make a separate native call; hasFirstAudioId is a separate
	/// query that reports whether a first id is present.
	/// </summary>
	public int firstAudioId
	{
		get
		{
			IntPtr ex = IntPtr.Zero;
			int rv = SessionLog_GetFirstAudioId(GetObjectPtr(), ref ex);
			AmccException.CheckAndThrow(ex);
			return rv;
		}
	}

	[DllImport("AnyModalCaptureCLR", CallingConvention=CallingConvention.Cdecl)]
	private static extern int SessionLog_GetLastAudioId(IntPtr self, ref IntPtr pEx);
    
	public int lastAudioId
	{
		get
		{
			IntPtr ex = IntPtr.Zero;
			int rv = SessionLog_GetLastAudioId(GetObjectPtr(), ref ex);
			AmccException.CheckAndThrow(ex);
			return rv;
		}
	}

	[DllImport("AnyModalCaptureCLR", CallingConvention=CallingConvention.Cdecl)]
	private static extern void SessionLog_GetSpeakerId(IntPtr self, IntPtr pValue, ref IntPtr pEx);
    
	[DllImport("AnyModalCaptureCLR", CallingConvention=CallingConvention.Cdecl)]
	private static extern void SessionLog_SetSpeakerId(IntPtr self, IntPtr value, ref IntPtr pEx);
    
	/// <summary>
	/// Uses the same SingleStringStruct read-back and UTF-8 conversion as sessionName, through the
	/// SpeakerId exports.
	/// </summary>
	public string speakerId
	{
		get
		{
			IntPtr ex = IntPtr.Zero;
			string s = "";
			IntPtr pValue = IntPtr.Zero;
			try
			{
				pValue = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SingleStringStruct)));
				SessionLog_GetSpeakerId(GetObjectPtr(), pValue, ref ex);
				AmccException.CheckAndThrow(ex);
				SingleStringStruct ss = Marshal.PtrToStructure<SingleStringStruct>(pValue);
				if (ss.pRefObject != IntPtr.Zero)
				{
					s = NativeStringHelper.StringFromNativeUtf8(ss.pData);
					var refTarget = new GenericRefObject(ss.pRefObject);
				}
			}
			finally
			{
				if (pValue != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(pValue);
				}
			}
			return s;
		}
		set
		{
			IntPtr ex = IntPtr.Zero;
			IntPtr nvalue = IntPtr.Zero;
			try
			{
				nvalue = NativeStringHelper.NativeUtf8FromString(value);
				SessionLog_SetSpeakerId(GetObjectPtr(), nvalue, ref ex);
				AmccException.CheckAndThrow(ex);
			}
			finally
			{
				if (nvalue != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(nvalue);
				}
			}
			
		}
	}

	[DllImport("AnyModalCaptureCLR", CallingConvention=CallingConvention.Cdecl)]
	private static extern void SessionLog_ToString(IntPtr self, IntPtr pValue, ref IntPtr pEx);
    
	/// <summary>
	/// The lowercase name makes this a separate method that does not override Object.ToString, so
	/// string interpolation or Console output of a SessionLog does not call it.
	/// </summary>
	public string toString()
	{
		IntPtr ex = IntPtr.Zero;
		string s = "";
		IntPtr pValue = IntPtr.Zero;
		try
		{
			pValue = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SingleStringStruct)));
			SessionLog_ToString(GetObjectPtr(), pValue, ref ex);
			AmccException.CheckAndThrow(ex);
			SingleStringStruct ss = Marshal.PtrToStructure<SingleStringStruct>(pValue);
			if (ss.pRefObject != IntPtr.Zero)
			{
				s = NativeStringHelper.StringFromNativeUtf8(ss.pData);
				var refTarget = new GenericRefObject(ss.pRefObject);
			}
		}
		finally
		{
			if (pValue != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(pValue);
			}
		}
		return s;
	}

	[DllImport("AnyModalCaptureCLR", CallingConvention=CallingConvention.Cdecl)]
	private static extern int SessionLog_HasFirstAudioId(IntPtr self, ref IntPtr pEx);
    
	/// <summary>
	/// The native int is mapped with Convert.ToBoolean, so 0 gives false and any non-zero value,
	/// for example 2, gives true; if an error was reported, the check throws and the converted
	/// value is discarded.
	/// </summary>
	public bool hasFirstAudioId()
	{
		IntPtr ex = IntPtr.Zero;
		bool rv = Convert.ToBoolean(SessionLog_HasFirstAudioId(GetObjectPtr(), ref ex));
		AmccException.CheckAndThrow(ex);
		return rv;
	}

	[DllImport("AnyModalCaptureCLR", CallingConvention=CallingConvention.Cdecl)]
	private static extern void SessionLog_FinalizeAudio(IntPtr self, ref IntPtr pEx);
    
	/// <summary>
	/// No return value; a native failure reaches the caller only as an exception from
	/// CheckAndThrow.
	/// </summary>
	public void finalizeAudio()
	{
		IntPtr ex = IntPtr.Zero;
		SessionLog_FinalizeAudio(GetObjectPtr(), ref ex);
		AmccException.CheckAndThrow(ex);
	}
}

/// <summary>
/// Static-only entry points; the two overloads differ by an extra AudioProducer argument, and both
/// return the native int result unchanged.
/// </summary>
[ComVisible(false)]
public class SessionLogRedecoding
{
    
	[DllImport("AnyModalCaptureCLR", CallingConvention=CallingConvention.Cdecl)]
	private static extern int SessionLogRedecoding_RedecodeRecordedSessionLog(IntPtr arg1, IntPtr arg2, int arg3, int arg4, int arg5, ref IntPtr pEx);
	public static int redecodeRecordedSessionLog(AsyncRecognizer arg1, SessionLog arg2, int arg3, int arg4, int arg5)
	{
		IntPtr ex = IntPtr.Zero;
		// Wrapper objects are turned into native pointers with the static RefObject.GetObjectPtr;
		// the three ints are passed through unchanged.
		int rv = SessionLogRedecoding_RedecodeRecordedSessionLog(RefObject.GetObjectPtr(arg1), RefObject.GetObjectPtr(arg2), arg3, arg4, arg5, ref ex);
		AmccException.CheckAndThrow(ex);
		return rv;
	}

	[DllImport("AnyModalCaptureCLR", CallingConvention=CallingConvention.Cdecl)]
	private static extern int SessionLogRedecoding_RedecodeRecordedSessionLog_2(IntPtr arg1, IntPtr arg2, IntPtr arg3, int arg4, int arg5, int arg6, ref IntPtr pEx);
	public static int redecodeRecordedSessionLog(AsyncRecognizer arg1, AudioProducer arg2, SessionLog arg3, int arg4, int arg5, int arg6)
	{
		IntPtr ex = IntPtr.Zero;
		int rv = SessionLogRedecoding_RedecodeRecordedSessionLog_2(RefObject.GetObjectPtr(arg1), RefObject.GetObjectPtr(arg2), RefObject.GetObjectPtr(arg3), arg4, arg5, arg6, ref ex);
		AmccException.CheckAndThrow(ex);
		return rv;
	}
}

/// <summary>
/// COM-visible wrapper that answers whether a specialty map exists for a locale and raises
/// notifications when one becomes available. Instances are created only through construct.
/// </summary>
[ComVisible(true)]
[ClassInterface(ClassInterfaceType.None)]
[Guid("90534EAC-8FC6-4499-8F3A-71E77C2959E4")]
public class SpecialtyMapManager : RefObject
{
	/// <summary>
	/// Serializes event add and remove so that native registration and removal of the callback
	/// happen exactly once at the first and last subscription.
	/// </summary>
	private readonly object _lockObject = new object();

	[ComVisible(false)]
	public delegate void SpecialtyMapAvailableHandler(SpecialtyMapManager source, string language);

	private SpecialtyMapAvailableHandler _mapAvailable;
	 
	[DllImport("AnyModalCaptureCLR", CallingConvention=CallingConvention.Cdecl)]
	private static extern void SpecialtyMapManagerCLR_Construct(IntPtr storageManager, ref IntPtr pSpecialtyMapManagerClr, ref IntPtr pEx);
	/// <summary>
	/// Unlike the server connection factory, a zero native pointer here throws instead of returning
	/// null. A null storageManager fails on the GetObjectPtr call before any native code runs.
	/// </summary>
	public static SpecialtyMapManager construct(IStorageManager storageManager)
	{
		IntPtr ex = IntPtr.Zero;
		IntPtr specialtyMapManagerClr = IntPtr.Zero;
		SpecialtyMapManagerCLR_Construct(storageManager.GetObjectPtr(), ref specialtyMapManagerClr, ref ex);
		AmccException.CheckAndThrow(ex);
		if (specialtyMapManagerClr == IntPtr.Zero)
		{
			throw new Exception("SpecialtyMapManagerCLR_Construct: creation failed");
		}
		return new SpecialtyMapManager(specialtyMapManagerClr);
	}

	private SpecialtyMapManager(IntPtr objP) : base(objP)
	{
	}

	[DllImport("AnyModalCaptureCLR", CallingConvention=CallingConvention.Cdecl)]
	private static extern bool SpecialtyMapManagerCLR_isSpecialtyMapAvailable(IntPtr self, IntPtr localeStr, ref IntPtr pEx);
	
	public bool isSpecialtyMapAvailable(string locale)
	{
		IntPtr ex = IntPtr.Zero;
		IntPtr nlocale = IntPtr.Zero;
		bool hasMap = false;
		try
		{
			nlocale = NativeStringHelper.NativeUtf8FromString(locale);
			hasMap = SpecialtyMapManagerCLR_isSpecialtyMapAvailable(GetObjectPtr(), nlocale, ref ex);
			AmccException.CheckAndThrow(ex);
		}
		finally
		{
			if (nlocale != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(nlocale);
			}
		}
		return hasMap;
	}

	/// <summary>
	/// Native signature for the availability callback: one UTF-8 locale string pointer, Cdecl.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	private delegate void AnyModalCaptureCLR_StringCallback(IntPtr stringArg);

	/// <summary>
	/// Holds the delegate passed to native code so it stays reachable, and is not
	/// garbage-collected, while native code may still call it.
	/// </summary>
	private AnyModalCaptureCLR_StringCallback _mapAvailableCallback;
	
	[DllImport("AnyModalCaptureCLR", CallingConvention=CallingConvention.Cdecl)]
	private static extern void SpecialtyMapManagerCLR_AddSpecialtyMapAvailableCallback(IntPtr self, [MarshalAs(UnmanagedType.FunctionPtr)] AnyModalCaptureCLR_StringCallback pCallback, ref IntPtr pEx);
	[DllImport("AnyModalCaptureCLR", CallingConvention=CallingConvention.Cdecl)]
	private static extern void SpecialtyMapManagerCLR_RemoveSpecialtyMapAvailableCallback(IntPtr self, ref IntPtr pEx);
	public event SpecialtyMapAvailableHandler mapAvailable
	{
		add
		{
			lock (_lockObject)
			{
				// Only the first subscriber registers the native callback; that one callback then
				// serves every managed handler in _mapAvailable.
				if (_mapAvailable == null)
				{
					IntPtr ex = IntPtr.Zero;
					_mapAvailableCallback = SpecialtyMapManager_MapAvailable;
					SpecialtyMapManagerCLR_AddSpecialtyMapAvailableCallback(GetObjectPtr(), _mapAvailableCallback, ref ex);
					// If registration throws, the handler below is never added, so _mapAvailable
					// stays null and the next add attempts registration again.
					AmccException.CheckAndThrow(ex);
				}
				_mapAvailable += value;
			}
		}
		remove
		{
			lock (_lockObject)
			{
				// Removing from an event with no handlers returns without any native call.
				if (_mapAvailable == null)
				{
					return;
				}
				_mapAvailable -= value;
				// When the last handler goes away, the native callback is removed and the delegate
				// reference is dropped. The field is cleared before the error check, so it is null
				// even if removal reports an error.
				if (_mapAvailable == null)
				{
					IntPtr ex = IntPtr.Zero;
					SpecialtyMapManagerCLR_RemoveSpecialtyMapAvailableCallback(GetObjectPtr(), ref ex);
					_mapAvailableCallback = null;
					AmccException.CheckAndThrow(ex);
				}
			}
		}
	}
	// This is a work-around for CLR interop Automation issues
	public Object onSpecialtyMapAvailable
	{
		// Holds a late-bound callable object set by COM clients; SpecialtyMapManager_MapAvailable
		// invokes it after the managed event.
		get;
		set;
	}

	/// <summary>
	/// Called from native code with a UTF-8 locale pointer. The locale is converted once and
	/// delivered first to the managed event, then to onSpecialtyMapAvailable.
	/// </summary>
	private void SpecialtyMapManager_MapAvailable(IntPtr localeString)
	{
		try
		{
			String locale = NativeStringHelper.StringFromNativeUtf8(localeString);
			// _mapAvailable is read here without taking _lockObject. Because both deliveries share
			// one try block, a handler that throws also stops the late-bound object from being
			// called.
			_mapAvailable?.Invoke(this, locale);
			// Both null and DBNull.Value mean no late-bound callback is set.
			if ((onSpecialtyMapAvailable != null) && (onSpecialtyMapAvailable != DBNull.Value))
			{
				// InvokeMember with an empty name and InvokeMethod calls the object's default
				// member, passing this manager and the locale as arguments.
				onSpecialtyMapAvailable.GetType().InvokeMember("", System.Reflection.BindingFlags.InvokeMethod, null,
					onSpecialtyMapAvailable, new Object[] {this, locale});
			}
		}
		catch
		{
			// Do not (re)throw exception in callback.
		}
	}
}

/// <summary>
/// COM-visible wrapper around a native storage manager handle. It adds no operations of its own and
/// is passed to SpecialtyMapManager.construct through IStorageManager.
/// </summary>
[ComVisible(true)]
[ClassInterface(ClassInterfaceType.None)]
[Guid("3CE73A5F-A30E-4BCB-A691-D94364EBE194")]
public class StorageManager : RefObject, IStorageManager, IRefObject, IDisposable
{
	public StorageManager(IntPtr objP) : base(objP)
	{
	}

    /// <summary>
    /// Same finalizer pattern as SessionLog: falls back to Dispose(false) on instances that were
    /// not disposed explicitly.
    /// </summary>
    ~StorageManager()
    {
		this.Dispose(false);
	}
}

/// <summary>
/// Conversation device built from an audio file, with methods that inject alerts, errors and audio
/// level changes into the native device.
/// </summary>
[ComVisible(true)]
[ClassInterface(ClassInterfaceType.None)]
[Guid("ACFC70E1-D43D-4E7D-949B-8046B5733AE4")]
public class TestConversationDevice : ConversationDevice
{
    
	[DllImport("AnyModalCaptureCLR", CallingConvention=CallingConvention.Cdecl)]
	private static extern void TestConversationDeviceCLR_ConstructTestDevice(IntPtr audioFileName, uint sampleRate, ref IntPtr pTestDevice, ref IntPtr pEx);
	/// <summary>
	/// The frameRate argument is passed to the native sampleRate parameter. As in the server
	/// connection factory, a zero pointer with no reported error returns null rather than throwing.
	/// </summary>
	public static TestConversationDevice construct(string audioFileName, uint frameRate)
	{
		IntPtr ex = IntPtr.Zero;
		IntPtr naudioFileName = IntPtr.Zero;
		TestConversationDevice rv = null;
		IntPtr obj = IntPtr.Zero;
		try
		{
			naudioFileName = NativeStringHelper.NativeUtf8FromString(audioFileName);
			TestConversationDeviceCLR_ConstructTestDevice(naudioFileName, frameRate, ref obj, ref ex);
			AmccException.CheckAndThrow(ex);
			if (obj != IntPtr.Zero)
			{
				rv = new TestConversationDevice(obj);
			}
		}
		finally
		{
			if (naudioFileName != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(naudioFileName);
			}
		}
		return rv;
	}

	public TestConversationDevice(IntPtr objP) : base(objP)
	{
	}

	[DllImport("AnyModalCaptureCLR", CallingConvention=CallingConvention.Cdecl)]
	private static extern void TestConversationDeviceCLR_TriggerAudioAlert(IntPtr self, int alertValue, ref IntPtr pEx);
	/// <summary>
	/// Passes alertValue through unchanged; its meaning is defined on the native side.
	/// </summary>
	public void triggerAudioAlert(int alertValue)
	{
		IntPtr ex = IntPtr.Zero;
		TestConversationDeviceCLR_TriggerAudioAlert(GetObjectPtr(), alertValue, ref ex);
		AmccException.CheckAndThrow(ex);
	}

	[DllImport("AnyModalCaptureCLR", CallingConvention=CallingConvention.Cdecl)]
	private static extern void TestConversationDeviceCLR_PrepareConversationError(IntPtr self, int erorType, IntPtr errorMessage, ref IntPtr pEx);
	/// <summary>
	/// Shares the conversion, call, check and free sequence with triggerConversationError; the two
	/// differ only in the native export they call.
	/// </summary>
	public void prepareConversationError(int errorType, string errorMessage)
	{
		IntPtr ex = IntPtr.Zero;
		IntPtr nerrorMessage = IntPtr.Zero;
		try
		{
			nerrorMessage = NativeStringHelper.NativeUtf8FromString(errorMessage);
			TestConversationDeviceCLR_PrepareConversationError(GetObjectPtr(), errorType, nerrorMessage, ref ex);
			AmccException.CheckAndThrow(ex);
		}
		finally
		{
			if (nerrorMessage != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(nerrorMessage);
			}
		}
		
	}

	[DllImport("AnyModalCaptureCLR", CallingConvention=CallingConvention.Cdecl)]
	private static extern void TestConversationDeviceCLR_TriggerConversationError(IntPtr self, int erorType, IntPtr errorMessage, ref IntPtr pEx);
	public void triggerConversationError(int errorType, string errorMessage)
	{
		IntPtr ex = IntPtr.Zero;
		IntPtr nerrorMessage = IntPtr.Zero;
		try
		{
			nerrorMessage = NativeStringHelper.NativeUtf8FromString(errorMessage);
			TestConversationDeviceCLR_TriggerConversationError(GetObjectPtr(), errorType, nerrorMessage, ref ex);
			AmccException.CheckAndThrow(ex);
		}
		finally
		{
			if (nerrorMessage != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(nerrorMessage);
			}
		}
		
	}

	[DllImport("AnyModalCaptureCLR", CallingConvention=CallingConvention.Cdecl)]
	private static extern void TestConversationDeviceCLR_TriggerAudioLevelChange(IntPtr self, float audioLevelValue, ref IntPtr pEx);
	/// <summary>
	/// The float level is passed by value with no managed range check.
	/// </summary>
	public void triggerAudioLevelChange(float audioLevelValue)
	{
		IntPtr ex = IntPtr.Zero;
		TestConversationDeviceCLR_TriggerAudioLevelChange(GetObjectPtr(), audioLevelValue, ref ex);
		AmccException.CheckAndThrow(ex);
	}
}

} // namespace Interop.AnyModalCaptureCLR
