using Interop.AnyModalCaptureCLR;

namespace SelsaLia.Core.Profiles
{
    /// <summary>
    /// The server's user accounts, reached with the credentials of the given connection.
    /// </summary>
    public interface IUserAccountProvider
    {
        /// <summary>
        /// Null when the server has no account for the login name; throws UserDisabledException when
        /// the account is disabled.
        /// </summary>
        IUserAccount GetUserAccountFor(IServerConnection connection, string loginName);

        /// <summary>
        /// Gives the connection's user the new password.
        /// </summary>
        void ResetPassword(IServerConnection connection, string newPassword);
    }
}
