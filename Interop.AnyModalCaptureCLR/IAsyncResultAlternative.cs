/*
 * Declares one alternative within a result: text, confidence, detail, fieldId and fieldType are
 * settable, while fieldIdForPartialResult is read-only.
 */
namespace Interop.AnyModalCaptureCLR;

[System.Runtime.InteropServices.ComVisible(true)]
[System.Runtime.InteropServices.Guid("5FB76F3F-170E-4189-A0B5-91CCD2F53F39")]
public interface IAsyncResultAlternative : IRefObject, System.IDisposable
{
    float confidence { get; set; }
    string detail { get; set; }
    string fieldId { get; set; }
    string fieldIdForPartialResult { get; }
    string fieldType { get; set; }
    string text { get; set; }
    string toString();
}
