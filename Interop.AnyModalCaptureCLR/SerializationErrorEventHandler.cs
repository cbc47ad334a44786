/*
 * Signature of IJobStorageManager.serializationError, taking a string and a bool.
 */
namespace Interop.AnyModalCaptureCLR
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public delegate void SerializationErrorEventHandler(string arg1, bool arg2);
}
