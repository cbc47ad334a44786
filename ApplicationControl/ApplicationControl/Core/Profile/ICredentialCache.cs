/*
 * Returns the CdsHome object id for an account and login name.
 */
using Interop.AnyModalCaptureCLR;

namespace ApplicationControl.Core.Profile
{
    public interface ICredentialCache
    {
        IObjectId GetCdsHome(string account, string loginName);
    }
}
