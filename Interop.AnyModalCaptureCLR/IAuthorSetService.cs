/*
 * Declares an author profile service in which every method but serviceVersion takes an IObjectId
 * first. Profiles are read, looked up, saved and deleted, and merged settings and content are
 * listed. saveAuthorProfile returns an IObjectId.
 */
namespace Interop.AnyModalCaptureCLR;

[System.Runtime.InteropServices.ComVisible(true)]
[System.Runtime.InteropServices.Guid("36639566-2487-4E98-9F36-1B4BD6544CA4")]
public interface IAuthorSetService : IRefObject, System.IDisposable
{
    string serviceVersion { get; }
    void deleteAuthorProfile(Interop.AnyModalCaptureCLR.IObjectId arg1);
    Interop.AnyModalCaptureCLR.IAuthorProfile getAuthorProfile(Interop.AnyModalCaptureCLR.IObjectId arg1);
    /// <summary>
    /// getAuthorProfileFor returns the base IPartitionValue rather than IAuthorProfile, so reading
    /// nativeLanguage needs a type test or cast first.
    /// </summary>
    Interop.AnyModalCaptureCLR.IPartitionValue getAuthorProfileFor(Interop.AnyModalCaptureCLR.IObjectId arg1);
    Interop.AnyModalCaptureCLR.IAuthorProfile getAuthorProfileForExternalId(Interop.AnyModalCaptureCLR.IObjectId arg1, string arg2);
    Interop.AnyModalCaptureCLR.ICdsProperty[] getMergedAuthorSettings(Interop.AnyModalCaptureCLR.IObjectId arg1);
    Interop.AnyModalCaptureCLR.IAuthorDescriptor[] listAuthorContent(Interop.AnyModalCaptureCLR.IObjectId arg1);
    string listContentJson(Interop.AnyModalCaptureCLR.IObjectId arg1, int arg2, string arg3);
    /// <summary>
    /// lookup takes an id, a bool and an IAuthorProfile, and it returns an array, so it can hand
    /// back zero or many profiles.
    /// </summary>
    Interop.AnyModalCaptureCLR.IAuthorProfile[] lookup(Interop.AnyModalCaptureCLR.IObjectId arg1, bool arg2, Interop.AnyModalCaptureCLR.IAuthorProfile arg3);
    Interop.AnyModalCaptureCLR.IObjectId saveAuthorProfile(Interop.AnyModalCaptureCLR.IObjectId arg1, Interop.AnyModalCaptureCLR.IAuthorProfile arg2);
}
