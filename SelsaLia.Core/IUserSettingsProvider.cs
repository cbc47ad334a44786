/*
 * Supplies a speaker's user settings and reports whether they came from a server.
 */
using Interop.AnyModalCaptureCLR;

namespace SelsaLia.Core
{
    public interface IUserSettingsProvider
    {
        IUserSettings GetSettings(IUserManager userManager, IObjectId speakerOId);
        bool RetrievedFromServer { get; }
    }
}
