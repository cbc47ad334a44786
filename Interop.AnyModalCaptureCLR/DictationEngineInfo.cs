/*
 * Managed wrapper over a native engine-info object whose handle is held by the RefObject base and
 * read back through GetObjectPtr on each access. Every property getter and setter calls one Cdecl
 * export, passing that handle first and a zeroed exception slot last, then hands the slot to
 * AmccException.CheckAndThrow so native errors surface as managed exceptions. String getters let
 * native code fill a SingleStringStruct in a temporary buffer, decode its UTF-8 text and wrap the
 * returned owner in a GenericRefObject for release. String setters pass a temporary UTF-8 copy
 * that is freed after the call, while the port travels as a plain int.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
namespace Interop.AnyModalCaptureCLR;

/// <summary>
/// Exposed to COM under a fixed GUID; ClassInterfaceType.None means no class interface is
/// generated, so COM clients reach the members through IDictationEngineInfo.
/// </summary>
[ComVisible(true)]
[Guid("53AE072E-6BBB-4DE4-A47D-EBA05C3A7FAC")]
[ClassInterface(ClassInterfaceType.None)]
public class DictationEngineInfo : RefObject, IDictationEngineInfo
{
    /// <summary>
    /// String getters hand native code a caller-allocated buffer to fill; setters hand it a pointer
    /// to UTF-8 text that the caller frees as soon as the call returns.
    /// </summary>
    [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
    private static extern void DictationEngineInfo_GetAddress(nint self, nint pValue, ref nint pEx);
    [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
    private static extern void DictationEngineInfo_SetAddress(nint self, nint value, ref nint pEx);
    [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
    private static extern int DictationEngineInfo_GetPort(nint self, ref nint pEx);
    [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
    private static extern void DictationEngineInfo_SetPort(nint self, int value, ref nint pEx);
    [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
    private static extern void DictationEngineInfo_GetServerName(nint self, nint pValue, ref nint pEx);
    [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
    private static extern void DictationEngineInfo_SetServerName(nint self, nint value, ref nint pEx);
    [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
    private static extern void DictationEngineInfo_GetServerId(nint self, nint pValue, ref nint pEx);
    [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
    private static extern void DictationEngineInfo_SetServerId(nint self, nint value, ref nint pEx);
    [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
    private static extern void DictationEngineInfo_GetAttributesJson(nint self, nint pValue, ref nint pEx);
    [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
    private static extern void DictationEngineInfo_SetAttributesJson(nint self, nint value, ref nint pEx);

    /// <summary>
    /// Takes an existing native object pointer and passes it to the base; no native call is made
    /// here.
    /// </summary>
    public DictationEngineInfo(nint objP)
        : base(objP)
    {
    }
    /// <summary>
    /// Runs Dispose(false), the finalizer branch of the dispose pattern, if the wrapper is
    /// collected without being disposed.
    /// </summary>
    ~DictationEngineInfo() { Dispose(false); }
    
    public string address {
        get {

            // Starts at zero so that only a value written by the native call is reported by
            // CheckAndThrow.
            nint exceptionPtr = IntPtr.Zero;
            // An empty string, not null, is returned when the native side supplies no string
            // owner.
            string retVal = "";
            nint nativePSTR = IntPtr.Zero;
            try {

                // Scratch space for one SingleStringStruct that the native call fills; it belongs
                // to this method and is freed in finally even when CheckAndThrow throws.
                nativePSTR = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SingleStringStruct)));
                DictationEngineInfo_GetAddress(GetObjectPtr(), nativePSTR, ref exceptionPtr);
                AmccException.CheckAndThrow(exceptionPtr);

                // Marshal data from the native memory block to a managed object.
                SingleStringStruct strStruct = (SingleStringStruct)Marshal.PtrToStructure(nativePSTR, typeof(SingleStringStruct));
                // A zero owner pointer means no string was supplied, so pData is read only when
                // the owner is present.
                if (strStruct.pRefObject != IntPtr.Zero) {
                  // The text is copied into a managed string before the owner is handed to the
                  // garbage-collected GenericRefObject below.
                  retVal = NativeStringHelper.StringFromNativeUtf8(strStruct.pData);
                  new GenericRefObject(strStruct.pRefObject);  //Transfer ownership of the object to GC. It should already be 1 for any incoming struct. Doing this to cleanup the reference count.
                }
            }
            finally {
                // Free the unmanaged memory.
                if (nativePSTR != IntPtr.Zero) Marshal.FreeHGlobal(nativePSTR);
            }
            return retVal;
        }
        // The value is copied into a temporary UTF-8 native buffer that is freed as soon as the
        // call returns or throws, so native code must copy the text if it keeps it.
        set {
            nint exceptionPtr = IntPtr.Zero;
            nint valuePtr = IntPtr.Zero;
            try {
                valuePtr = NativeStringHelper.NativeUtf8FromString(value);
                DictationEngineInfo_SetAddress(GetObjectPtr(), valuePtr, ref exceptionPtr);
                AmccException.CheckAndThrow(exceptionPtr);
            }
            finally {
                // Freed whether or not CheckAndThrow threw; the zero check skips the free when
                // conversion failed before the pointer was assigned.
                if (valuePtr != IntPtr.Zero) Marshal.FreeHGlobal(valuePtr);
            }
        }
    }
    
    /// <summary>
    /// Passed by value in both directions, so no buffer or ownership transfer is involved; no range
    /// check is applied on this side.
    /// </summary>
    public int port {
        get {

            nint exceptionPtr = IntPtr.Zero;
            // The returned value is used only if CheckAndThrow does not throw.
            int retValue = DictationEngineInfo_GetPort(GetObjectPtr(), ref exceptionPtr);
            AmccException.CheckAndThrow(exceptionPtr);
            return retValue;
        }
        set {
            nint exceptionPtr = IntPtr.Zero;
            DictationEngineInfo_SetPort(GetObjectPtr(), value, ref exceptionPtr);
            AmccException.CheckAndThrow(exceptionPtr);
        }
    }
    
    /// <summary>
    /// Same buffer, decode and release steps as address; a missing name comes back as an empty
    /// string.
    /// </summary>
    public string serverName {
        get {

            nint exceptionPtr = IntPtr.Zero;
            string retVal = "";
            nint nativePSTR = IntPtr.Zero;
            try {

                nativePSTR = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SingleStringStruct)));
                DictationEngineInfo_GetServerName(GetObjectPtr(), nativePSTR, ref exceptionPtr);
                AmccException.CheckAndThrow(exceptionPtr);

                // Marshal data from the native memory block to a managed object.
                SingleStringStruct strStruct = (SingleStringStruct)Marshal.PtrToStructure(nativePSTR, typeof(SingleStringStruct));
                if (strStruct.pRefObject != IntPtr.Zero) {
                  retVal = NativeStringHelper.StringFromNativeUtf8(strStruct.pData);
                  new GenericRefObject(strStruct.pRefObject);  //Transfer ownership of the object to GC. It should already be 1 for any incoming struct. Doing this to cleanup the reference count.
                }
            }
            finally {
                // Free the unmanaged memory.
                if (nativePSTR != IntPtr.Zero) Marshal.FreeHGlobal(nativePSTR);
            }
            return retVal;
        }
        // Same temporary UTF-8 copy and finally release as the address setter.
        set {
            nint exceptionPtr = IntPtr.Zero;
            nint valuePtr = IntPtr.Zero;
            try {
                valuePtr = NativeStringHelper.NativeUtf8FromString(value);
                DictationEngineInfo_SetServerName(GetObjectPtr(), valuePtr, ref exceptionPtr);
                AmccException.CheckAndThrow(exceptionPtr);
            }
            finally {
                if (valuePtr != IntPtr.Zero) Marshal.FreeHGlobal(valuePtr);
            }
        }
    }
    
    /// <summary>
    /// The identifier text is returned as the native object holds it; no format is checked here.
    /// </summary>
    public string serverId {
        get {

            nint exceptionPtr = IntPtr.Zero;
            string retVal = "";
            nint nativePSTR = IntPtr.Zero;
            try {

                nativePSTR = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SingleStringStruct)));
                DictationEngineInfo_GetServerId(GetObjectPtr(), nativePSTR, ref exceptionPtr);
                AmccException.CheckAndThrow(exceptionPtr);

                // Marshal data from the native memory block to a managed object.
                SingleStringStruct strStruct = (SingleStringStruct)Marshal.PtrToStructure(nativePSTR, typeof(SingleStringStruct));
                if (strStruct.pRefObject != IntPtr.Zero) {
                  retVal = NativeStringHelper.StringFromNativeUtf8(strStruct.pData);
                  new GenericRefObject(strStruct.pRefObject);  //Transfer ownership of the object to GC. It should already be 1 for any incoming struct. Doing this to cleanup the reference count.
                }
            }
            finally {
                // Free the unmanaged memory.
                if (nativePSTR != IntPtr.Zero) Marshal.FreeHGlobal(nativePSTR);
            }
            return retVal;
        }
        set {
            nint exceptionPtr = IntPtr.Zero;
            nint valuePtr = IntPtr.Zero;
            try {
                valuePtr = NativeStringHelper.NativeUtf8FromString(value);
                DictationEngineInfo_SetServerId(GetObjectPtr(), valuePtr, ref exceptionPtr);
                AmccException.CheckAndThrow(exceptionPtr);
            }
            finally {
                if (valuePtr != IntPtr.Zero) Marshal.FreeHGlobal(valuePtr);
            }
        }
    }
    
    /// <summary>
    /// Carried as raw text; nothing on this side parses or validates it as JSON, so a malformed
    /// value is stored and returned as is.
    /// </summary>
    public string attributesJson {
        get {

            nint exceptionPtr = IntPtr.Zero;
            string retVal = "";
            nint nativePSTR = IntPtr.Zero;
            try {

                nativePSTR = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SingleStringStruct)));
                DictationEngineInfo_GetAttributesJson(GetObjectPtr(), nativePSTR, ref exceptionPtr);
                AmccException.CheckAndThrow(exceptionPtr);

                // Marshal data from the native memory block to a managed object.
                SingleStringStruct strStruct = (SingleStringStruct)Marshal.PtrToStructure(nativePSTR, typeof(SingleStringStruct));
                if (strStruct.pRefObject != IntPtr.Zero) {
                  retVal = NativeStringHelper.StringFromNativeUtf8(strStruct.pData);
                  new GenericRefObject(strStruct.pRefObject);  //Transfer ownership of the object to GC. It should already be 1 for any incoming struct. Doing this to cleanup the reference count.
                }
            }
            finally {
                // Free the unmanaged memory.
                if (nativePSTR != IntPtr.Zero) Marshal.FreeHGlobal(nativePSTR);
            }
            return retVal;
        }
        set {
            nint exceptionPtr = IntPtr.Zero;
            nint valuePtr = IntPtr.Zero;
            try {
                valuePtr = NativeStringHelper.NativeUtf8FromString(value);
                DictationEngineInfo_SetAttributesJson(GetObjectPtr(), valuePtr, ref exceptionPtr);
                AmccException.CheckAndThrow(exceptionPtr);
            }
            finally {
                if (valuePtr != IntPtr.Zero) Marshal.FreeHGlobal(valuePtr);
            }
        }
    }
    
}
