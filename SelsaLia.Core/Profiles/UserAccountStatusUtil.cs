using ApplicationControl.Core.CDS;
using Interop.AnyModalCaptureCLR;

namespace SelsaLia.Core.Profiles
{
    public static class UserAccountStatusUtil
    {
        /// <summary>
        /// Whether the server finds the password among the user's last reuseLimit passwords.
        /// </summary>
        public static bool IsPasswordAlreadyUsed(ICdsFactory cdsFactory, IServerConnection connection, IObjectId userOid, string password, int reuseLimit)
        {
            using (IUserManagerService service = cdsFactory.GetUserManagerService(connection))
            {
                return service.isPasswordUsed(userOid, password, reuseLimit);
            }
        }
    }
}
