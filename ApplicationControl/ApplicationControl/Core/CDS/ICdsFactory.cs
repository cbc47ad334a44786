/*
 * Creates user-manager and author-set services, each bound to a supplied server connection.
 */
using Interop.AnyModalCaptureCLR;

namespace ApplicationControl.Core.CDS
{
    public interface ICdsFactory
    {
        IUserManagerService GetUserManagerService(IServerConnection serverConnection);
        IAuthorSetService GetAuthorSetService(IServerConnection serverConnection);
    }
}
