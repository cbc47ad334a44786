/*
 * Managed wrapper over one native name part with two string properties, text and partType, which
 * EntityName reads when it filters parts for given and family names. Each getter lets native code
 * fill a SingleStringStruct in a scratch buffer, checks the exception slot through
 * AmccException.CheckAndThrow, decodes the UTF-8 text and wraps the returned owner in a
 * GenericRefObject. Each setter passes a temporary UTF-8 copy that is freed after the call. An
 * absent string comes back as an empty string.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
namespace Interop.AnyModalCaptureCLR;

[ComVisible(true)]
[Guid("5B45591E-0826-4C6E-ADC6-153B7F4A2892")]
[ClassInterface(ClassInterfaceType.None)]
public class EntityNamePart : RefObject, IEntityNamePart
{
    [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
    private static extern void EntityNamePart_GetText(nint self, nint pValue, ref nint pEx);
    [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
    private static extern void EntityNamePart_SetText(nint self, nint value, ref nint pEx);
    [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
    private static extern void EntityNamePart_GetPartType(nint self, nint pValue, ref nint pEx);
    [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
    private static extern void EntityNamePart_SetPartType(nint self, nint value, ref nint pEx);

    /// <summary>
    /// Called by EntityName for each pointer in its native part array; no native call is made here.
    /// </summary>
    public EntityNamePart(nint objP)
        : base(objP)
    {
    }
    /// <summary>
    /// The finalizer runs Dispose(false) when the wrapper is collected without being disposed.
    /// </summary>
    ~EntityNamePart() { Dispose(false); }
    
    public string text {
        get {

            nint exceptionPtr = IntPtr.Zero;
            string retVal = "";
            nint nativePSTR = IntPtr.Zero;
            try {

                // Scratch space for one SingleStringStruct, owned and freed by this method even
                // when CheckAndThrow throws.
                nativePSTR = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SingleStringStruct)));
                EntityNamePart_GetText(GetObjectPtr(), nativePSTR, ref exceptionPtr);
                AmccException.CheckAndThrow(exceptionPtr);

                // Marshal data from the native memory block to a managed object.
                SingleStringStruct strStruct = (SingleStringStruct)Marshal.PtrToStructure(nativePSTR, typeof(SingleStringStruct));
                // pData is decoded only when a result owner came back; otherwise the empty default
                // is returned.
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
        // The UTF-8 copy lives only for the call, so native code must copy the text to keep it.
        set {
            nint exceptionPtr = IntPtr.Zero;
            nint valuePtr = IntPtr.Zero;
            try {
                valuePtr = NativeStringHelper.NativeUtf8FromString(value);
                EntityNamePart_SetText(GetObjectPtr(), valuePtr, ref exceptionPtr);
                AmccException.CheckAndThrow(exceptionPtr);
            }
            finally {
                if (valuePtr != IntPtr.Zero) Marshal.FreeHGlobal(valuePtr);
            }
        }
    }
    
    /// <summary>
    /// EntityName matches this text exactly against GIV and FAM, so any other value, or one cased
    /// differently, is ignored by its name getters.
    /// </summary>
    public string partType {
        get {

            nint exceptionPtr = IntPtr.Zero;
            // An empty string rather than null when no string comes back, so an unset type matches
            // neither GIV nor FAM.
            string retVal = "";
            nint nativePSTR = IntPtr.Zero;
            try {

                nativePSTR = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SingleStringStruct)));
                EntityNamePart_GetPartType(GetObjectPtr(), nativePSTR, ref exceptionPtr);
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
        // Changing the type changes which EntityName getter, if any, reports this part's text.
        set {
            nint exceptionPtr = IntPtr.Zero;
            nint valuePtr = IntPtr.Zero;
            try {
                valuePtr = NativeStringHelper.NativeUtf8FromString(value);
                EntityNamePart_SetPartType(GetObjectPtr(), valuePtr, ref exceptionPtr);
                AmccException.CheckAndThrow(exceptionPtr);
            }
            finally {
                if (valuePtr != IntPtr.Zero) Marshal.FreeHGlobal(valuePtr);
            }
        }
    }
    
}
