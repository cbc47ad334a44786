/*
 * Manages IUserSettings alongside an exposed server connection and storage manager. It returns
 * cached, effective or client-info-tagged settings, saves them with a client-info JSON string, and
 * schedules profile downloads and updates that return strings, with float progress queries that
 * take string arguments.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop.AnyModalCaptureCLR
{
    [ComVisible(true)]
    [Guid("2588F978-F4B2-4447-BA64-1DD9F2264659")]
    public interface IUserManager : IRefObject, IDisposable
    {
        IServerConnection serverConnection { get; }
        IStorageManager storageManager { get; }
        IUserSettings getCachedSettings(string speakerId);
        IUserSettings getEffectiveSettings2(IUserSettings ineffectiveSettings);
        float getProfileDownloadProgress(string arg1);
        float getProfileUpdateProgress(string arg1, string arg2);
        IUserSettings getUserSettingsWithClientInfo(string speakerId, string clientInfoJson);
        string[] listCachedUserProfiles();
        void saveUserSettingsWithClientInfo(IUserSettings settings, string clientInfoJson);
        /// <summary>
        /// Takes the same arguments as saveUserSettingsWithClientInfo.
        /// </summary>
        void retrySaveUserSettingsWithClientInfo(IUserSettings settings, string clientInfoJson);

        /// <summary>
        /// Each schedule method has an overload that adds one trailing string.
        /// </summary>
        string scheduleProfileDownload(string arg1, string arg2, int arg3);
        string scheduleProfileDownload(string arg1, string arg2, int arg3, string arg4);
        string scheduleProfileUpdate(string arg1);
        string scheduleProfileUpdate(string arg1, string arg2);
        void setSyncSettingsWithServer(bool syncSettings);
        string[] updateUserSettingsCacheForWithClientInfo(string arg1, string arg2);
    }
}
