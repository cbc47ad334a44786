/*
 * Implements ICdsFactory by building author-set and user-manager services for the given server
 * connection through their static construct methods.
 */
using Interop.AnyModalCaptureCLR;

namespace ApplicationControl.Core.CDS
{
  public class CdsFactory : ICdsFactory
  {
    public IAuthorSetService GetAuthorSetService(IServerConnection serverConnection)
    {
      return AuthorSetService.construct(serverConnection);
    }

    public IUserManagerService GetUserManagerService(IServerConnection serverConnection)
    {
      return UserManagerService.construct(serverConnection);
    }
  }
}
