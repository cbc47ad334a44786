/*
 * An account with login name, enabled flag, IObjectId, int passwordExpiration and ICdsProperty
 * preferences; IUserManagerService loads and saves these.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop.AnyModalCaptureCLR
{
    [ComVisible(true)]
    [Guid("9FE65FCD-4417-4C03-AC58-01A00817CEE8")]
    public interface IUserAccount : IRefObject, IDisposable
    {
        bool enabled { get; set; }
        string loginName { get; set; }
        IObjectId objectId { get; set; }
        int passwordExpiration { get; set; }
        ICdsProperty[] preferences { get; set; }
    }
}
