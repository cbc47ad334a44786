/*
 * Settings provider that only reads the user manager's cache, keyed by the speaker id's string
 * form. RetrievedFromServer is always false.
 */
using Interop.AnyModalCaptureCLR;

namespace SelsaLia.Core
{
    public class UserSettingsFromCache : IUserSettingsProvider
    {
        public bool RetrievedFromServer => false;

        public IUserSettings GetSettings(IUserManager userManager, IObjectId speakerOId)
        {
            return userManager.getCachedSettings(speakerOId.ToString());
        }
    }
}
