using System.Reflection;
using ApplicationControl.Core.CDS;
using ApplicationControl.Core.Profile;
using Interop.AnyModalCaptureCLR;
using log4net;

namespace SelsaLia.Core.Profiles
{
    /// <summary>
    /// Checks a connection's credentials against the server's directory (CDS).
    /// </summary>
    public class CdsCredentialVerifier : ICredentialVerifier
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly ICdsFactory _cdsFactory;

        public CdsCredentialVerifier(ICdsFactory cdsFactory)
        {
            _cdsFactory = cdsFactory;
        }

        /// <summary>
        /// True when the server gives the connection's user its own account; a refusal (the engine
        /// throws) is false.
        /// </summary>
        public bool IsUserAuthenticated(IServerConnection connection)
        {
            try
            {
                using (IUserManagerService service = _cdsFactory.GetUserManagerService(connection))
                {
                    return service.getUserAccountForCurrentUserJSON() != null;
                }
            }
            catch (AmccException ex)
            {
                _log.Info($"credentials not accepted for user '{connection.userName}': {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// The author the account maps to (its CDS_KEY_USRMAPPING preference), else the account's own
        /// id; null when the server has no account for the login name.
        /// </summary>
        public IObjectId GetAuthorIdForLoginName(IServerConnection serverConnection, string loginName)
        {
            IUserAccount account = new CdsUserAccountProvider(_cdsFactory).GetUserAccountFor(serverConnection, loginName);
            if (account == null)
            {
                return null;
            }
            return account.GetAuthorOid() ?? account.objectId;
        }
    }
}
