/*
 * Declares a collection of IAsyncResult objects with addResult and clear, exposing the contents as
 * an array through results and one item through lastAddedResult.
 */
namespace Interop.AnyModalCaptureCLR;

[System.Runtime.InteropServices.ComVisible(true)]
[System.Runtime.InteropServices.Guid("B88E26E5-58C4-4018-A6E8-34C2BE38A2FA")]
public interface IAsyncResultSet : IRefObject, System.IDisposable
{
    Interop.AnyModalCaptureCLR.IAsyncResult lastAddedResult { get; }
    Interop.AnyModalCaptureCLR.IAsyncResult[] results { get; }
    void addResult(Interop.AnyModalCaptureCLR.IAsyncResult arg1);
    void clear();
}
