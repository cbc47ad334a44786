/*
 * Declares a per-author summary with a settable float authorQScore and int authorStatus, which
 * IAuthorSetService.listAuthorContent returns in arrays.
 */
namespace Interop.AnyModalCaptureCLR;

[System.Runtime.InteropServices.ComVisible(true)]
[System.Runtime.InteropServices.Guid("5E2DEC77-6282-4BC9-B1E0-933681C7692D")]
public interface IAuthorDescriptor : IRefObject, System.IDisposable
{
    float authorQScore { get; set; }
    int authorStatus { get; set; }
}
