/*
 * Lets any IUserManager queue a background settings save through the shared UserSettingsSaverAsync
 * instance.
 */
using Interop.AnyModalCaptureCLR;

namespace ApplicationControl.Core
{
    public static class UserManagerExtension
    {
        public static void AsyncSaveSettings(this IUserManager userManager, IUserSettings settings, UserSessionDetails sessionDetails)
        {
            UserSettingsSaverAsync.GetSingleton().AsyncSaveSettings(userManager, settings, sessionDetails);
        }
    }
}
