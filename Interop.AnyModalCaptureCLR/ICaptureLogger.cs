/*
 * Declares logging setup with one enable call per target: environment, plain file, rotated file
 * and encrypted rotated file, with console variants of the rotated forms. It also has an int
 * threshold and writeLine.
 */
namespace Interop.AnyModalCaptureCLR;

[System.Runtime.InteropServices.ComVisible(true)]
[System.Runtime.InteropServices.Guid("4F05651D-CD62-4B20-9DC7-9F7A7EC33941")]
public interface ICaptureLogger
{
    void enableLoggingByEncryptedFileWithRotation(string arg1, string arg2, string arg3, long arg5, long arg6, string arg7);
    void enableLoggingByEncryptedFileWithRotation_DebugAndInfoLogsToConsole(string arg1, string arg2, string arg3, long arg5, long arg6, string arg7);
    void enableLoggingByEnvironment();
    void enableLoggingByFile(string arg1);
    /// <summary>
    /// The rotation variants take two longs after the path, and the encrypted variants put two more
    /// strings between the path and those longs. Each _DebugAndInfoLogsToConsole twin has the same
    /// parameters as its base.
    /// </summary>
    void enableLoggingByFileWithRotation(string arg1, long arg3, long arg4, string arg5);
    void enableLoggingByFileWithRotation_DebugAndInfoLogsToConsole(string arg1, long arg3, long arg4, string arg5);
    void setLogThreshold(int arg1);
    void writeLine(string arg1);
}
