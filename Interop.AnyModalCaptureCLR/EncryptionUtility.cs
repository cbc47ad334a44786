/*
 * Managed front end to native file and string encryption. None of the four native calls takes an
 * object handle, so results do not depend on which wrapped instance is used. The file methods pass
 * both paths as temporary UTF-8 buffers and return the native bool. The string methods pass the
 * input as UTF-8, let native code fill a SingleStringStruct, decode its text and wrap the returned
 * owner for release. After each call the exception slot goes through AmccException.CheckAndThrow,
 * and every temporary buffer is freed in finally.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
namespace Interop.AnyModalCaptureCLR;

[ComVisible(true)]
[Guid("BF70DFAA-F199-41AA-A4A1-65D96885A5C9")]
[ClassInterface(ClassInterfaceType.None)]
public class EncryptionUtility : RefObject
{
    /// <summary>
    /// The bool return uses default bool marshaling, a 4-byte Win32 BOOL where zero means false.
    /// </summary>
    [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
    private static extern bool EncryptionUtility_EncryptFile(nint inputFilename, nint outputFilename, ref nint ex);
    [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
    private static extern bool EncryptionUtility_DecryptFile(nint inputFilename, nint outputFilename, ref nint ex);
    [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
    private static extern void EncryptionUtility_EncryptString(nint stringToEncrypt, nint pValue, ref nint pEx);
    [DllImport("AnyModalCaptureCLR", CallingConvention = CallingConvention.Cdecl)]
    private static extern void EncryptionUtility_DecryptString(nint stringToDecrypt, nint pValue, ref nint pEx);

    /// <summary>
    /// The wrapped pointer goes to the RefObject base; the methods below never pass it to native
    /// code.
    /// </summary>
    public EncryptionUtility(nint objP)
        : base(objP)
    {
    }
    ~EncryptionUtility() { Dispose(false); }
    
    /// <summary>
    /// Returns the native result only when no exception was reported; both path buffers are
    /// released in finally even if the second conversion or the call throws.
    /// </summary>
    public bool encryptFile(string inputFilename, string outputFilename) {

        bool retVal = false;
        nint exceptionPtr = IntPtr.Zero;
        nint inputFilenamePtr = IntPtr.Zero;
        nint outputFilenamePtr = IntPtr.Zero;
        try {
            inputFilenamePtr = NativeStringHelper.NativeUtf8FromString(inputFilename);
            outputFilenamePtr = NativeStringHelper.NativeUtf8FromString(outputFilename);
            retVal = EncryptionUtility_EncryptFile(inputFilenamePtr, outputFilenamePtr, ref exceptionPtr);
            AmccException.CheckAndThrow(exceptionPtr);
        }
        finally {
            // Each buffer is freed only if its conversion completed, since both pointers start at
            // zero.
            if (inputFilenamePtr != IntPtr.Zero) Marshal.FreeHGlobal(inputFilenamePtr);
            if (outputFilenamePtr != IntPtr.Zero) Marshal.FreeHGlobal(outputFilenamePtr);
        }
        return retVal;
    }

    /// <summary>
    /// Same buffer handling as encryptFile, calling the decrypt export instead.
    /// </summary>
    public bool decryptFile(string inputFilename, string outputFilename) {

        bool retVal = false;
        nint exceptionPtr = IntPtr.Zero;
        nint inputFilenamePtr = IntPtr.Zero;
        nint outputFilenamePtr = IntPtr.Zero;
        try {
            inputFilenamePtr = NativeStringHelper.NativeUtf8FromString(inputFilename);
            outputFilenamePtr = NativeStringHelper.NativeUtf8FromString(outputFilename);
            retVal = EncryptionUtility_DecryptFile(inputFilenamePtr, outputFilenamePtr, ref exceptionPtr);
            AmccException.CheckAndThrow(exceptionPtr);
        }
        finally {
            if (inputFilenamePtr != IntPtr.Zero) Marshal.FreeHGlobal(inputFilenamePtr);
            if (outputFilenamePtr != IntPtr.Zero) Marshal.FreeHGlobal(outputFilenamePtr);
        }
        return retVal;
    }

    /// <summary>
    /// Returns an empty string when native code supplies no result owner; otherwise it decodes the
    /// UTF-8 text and wraps the owner for release.
    /// </summary>
    public string encryptString(string stringToEncrypt) {

        nint exceptionPtr = IntPtr.Zero;
        nint stringToEncryptPtr = IntPtr.Zero;
        string retVal = "";
        nint nativePstr = IntPtr.Zero;
        try {
            stringToEncryptPtr = NativeStringHelper.NativeUtf8FromString(stringToEncrypt);  

            // Allocated after the input conversion, so if that conversion throws this pointer is
            // still zero and finally skips it.
            nativePstr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SingleStringStruct)));
            EncryptionUtility_EncryptString(stringToEncryptPtr, nativePstr, ref exceptionPtr);
            AmccException.CheckAndThrow(exceptionPtr);

            // Marshal data from the native memory block to a managed object.
            SingleStringStruct strStruct = (SingleStringStruct)Marshal.PtrToStructure(nativePstr, typeof(SingleStringStruct));
            // The owner pointer, not pData, decides whether a result exists.
            if (strStruct.pRefObject != IntPtr.Zero) {
              retVal = NativeStringHelper.StringFromNativeUtf8(strStruct.pData);
              new GenericRefObject(strStruct.pRefObject);  //Transfer ownership of the object to GC. It should already be 1 for any incoming struct. Doing this to cleanup the reference count.
            }
        }
        finally {
            // Both the input copy and the result buffer are freed on success and on failure.
            if (stringToEncryptPtr != IntPtr.Zero) Marshal.FreeHGlobal(stringToEncryptPtr);
            // Free the unmanaged memory.
            if (nativePstr != IntPtr.Zero) Marshal.FreeHGlobal(nativePstr);
        }
        return retVal;
    }

    /// <summary>
    /// Mirrors encryptString with the decrypt export, including the empty-string result when no
    /// owner comes back.
    /// </summary>
    public string decryptString(string stringToDecrypt) {

        nint exceptionPtr = IntPtr.Zero;
        nint stringToDecryptPtr = IntPtr.Zero;
        string retVal = "";
        nint nativePstr = IntPtr.Zero;
        try {
            stringToDecryptPtr = NativeStringHelper.NativeUtf8FromString(stringToDecrypt);  

            nativePstr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SingleStringStruct)));
            EncryptionUtility_DecryptString(stringToDecryptPtr, nativePstr, ref exceptionPtr);
            AmccException.CheckAndThrow(exceptionPtr);

            // Marshal data from the native memory block to a managed object.
            SingleStringStruct strStruct = (SingleStringStruct)Marshal.PtrToStructure(nativePstr, typeof(SingleStringStruct));
            if (strStruct.pRefObject != IntPtr.Zero) {
              retVal = NativeStringHelper.StringFromNativeUtf8(strStruct.pData);
              new GenericRefObject(strStruct.pRefObject);  //Transfer ownership of the object to GC. It should already be 1 for any incoming struct. Doing this to cleanup the reference count.
            }
        }
        finally {
            if (stringToDecryptPtr != IntPtr.Zero) Marshal.FreeHGlobal(stringToDecryptPtr);
            // Free the unmanaged memory.
            if (nativePstr != IntPtr.Zero) Marshal.FreeHGlobal(nativePstr);
        }
        return retVal;
    }
}
