/*
 * Declares an author profile that extends IPartitionValue with one settable string,
 * nativeLanguage.
 */
namespace Interop.AnyModalCaptureCLR;

[System.Runtime.InteropServices.ComVisible(true)]
[System.Runtime.InteropServices.Guid("BB34D569-EA1B-41C8-A1B7-A954647FC3E9")]
public interface IAuthorProfile : IPartitionValue, IRefObject, System.IDisposable
{
    string nativeLanguage { get; set; }
}
