/*
 * Verifies a connection's authenticated user and maps a login name to an author id;
 * PasswordExpiration is a flags enum where NotExpired is zero.
 */
using System;
using Interop.AnyModalCaptureCLR;


namespace ApplicationControl.Core.Profile
{
    [Flags]
    public enum PasswordExpiration
    {
        NotExpired = 0x00000000,
        WithinGracePeriod = 0x00000001,
        RequiredImmediately = 0x00000002
    }

    public interface ICredentialVerifier
    {
        bool IsUserAuthenticated(IServerConnection connection);
        IObjectId GetAuthorIdForLoginName(IServerConnection serverConnection, string loginName);
    }
}
