using ApplicationControl.Core.CDS;
using Interop.AnyModalCaptureCLR;

namespace SelsaLia.Core.Profiles
{
    /// <summary>
    /// The user accounts of the server's directory (CDS), through a user manager service made for
    /// each call.
    /// </summary>
    public class CdsUserAccountProvider : IUserAccountProvider
    {
        private readonly ICdsFactory _cdsFactory;

        public CdsUserAccountProvider(ICdsFactory cdsFactory)
        {
            _cdsFactory = cdsFactory;
        }

        /// <summary>
        /// Looked up under the connection's user manager (its CDS home), or the whole directory
        /// when the connection has none.
        /// </summary>
        public IUserAccount GetUserAccountFor(IServerConnection connection, string loginName)
        {
            using (IUserManagerService service = _cdsFactory.GetUserManagerService(connection))
            {
                IUserAccount account = service.getUserAccountFor(connection.getCdsHome(), loginName);
                if (account != null && !account.enabled)
                {
                    throw new UserDisabledException(loginName);
                }
                return account;
            }
        }

        public void ResetPassword(IServerConnection connection, string newPassword)
        {
            using (IUserManagerService service = _cdsFactory.GetUserManagerService(connection))
            {
                IUserAccount account = service.getUserAccountForCurrentUserJSON();
                service.resetPassword(account.objectId, newPassword);
            }
        }
    }
}
