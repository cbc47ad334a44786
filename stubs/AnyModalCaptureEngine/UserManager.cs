// Stand-in for the speech engine's user manager, which the tree names and does not hold: it asks the
// profile server stand-in (ProfileServer.cs) for a speaker's settings, keeps a copy in the storage
// folder's profile cache (FileStorageManager.cs), and saves settings back to both. What nothing in
// the program calls reports that the engine is not available.
using System;
using System.Collections.Generic;

namespace Interop.AnyModalCaptureCLR
{
    public partial class UserManager : IUserManager
    {
        private readonly FileStorageManager _storage;

        public UserManager(IStorageManager storage, IServerConnection serverConnection)
        {
            _storage = (FileStorageManager)storage;
            this.serverConnection = serverConnection;
        }

        public IServerConnection serverConnection { get; }

        public IStorageManager storageManager => _storage;

        /// <summary>
        /// Null when the cache has no copy for this speaker.
        /// </summary>
        public IUserSettings getCachedSettings(string speakerId)
        {
            return ProfileFiles.Read(_storage.profileCacheDirectory, speakerId);
        }

        /// <summary>
        /// Throws when the server cannot be reached or does not know the speaker; otherwise the
        /// settings are cached and returned.
        /// </summary>
        public IUserSettings getUserSettingsWithClientInfo(string speakerId, string clientInfoJson)
        {
            UserSettings settings = ProfileServer.Download(serverConnection, speakerId);
            ProfileFiles.Write(_storage.profileCacheDirectory, settings);
            return settings;
        }

        /// <summary>
        /// The server keeps the settings as its next version, then the cache gets the same copy and
        /// the caller's settings take the new version. Throws, changing nothing, when the server
        /// cannot be reached.
        /// </summary>
        public void saveUserSettingsWithClientInfo(IUserSettings settings, string clientInfoJson)
        {
            IUserSettings saved = settings.deepCopy();
            saved.version = settings.version + 1;
            ProfileServer.Upload(serverConnection, saved);
            ProfileFiles.Write(_storage.profileCacheDirectory, saved);
            settings.version = saved.version;
        }

        public string[] listCachedUserProfiles()
        {
            return ProfileFiles.SpeakerIds(_storage.profileCacheDirectory);
        }

        /// <summary>
        /// A copy of the settings with their parents' settings (group, account) merged in, each parent
        /// itself made effective first; the first parent listed wins over later ones, and a parent
        /// that neither the server nor the cache has is left out.
        /// </summary>
        public IUserSettings getEffectiveSettings2(IUserSettings ineffectiveSettings)
        {
            return Effective(ineffectiveSettings, new HashSet<string>());
        }

        private IUserSettings Effective(IUserSettings settings, HashSet<string> seen)
        {
            seen.Add(settings.speakerId);
            IUserSettings effective = settings.deepCopy();
            foreach (string parentId in settings.parentIds)
            {
                if (!seen.Contains(parentId))
                {
                    IUserSettings parent = LoadParent(parentId);
                    if (parent != null)
                    {
                        effective.mergeParentSettings(Effective(parent, seen));
                    }
                }
            }
            return effective;
        }

        /// <summary>
        /// From the server, or from the cache when the server cannot give them.
        /// </summary>
        private IUserSettings LoadParent(string speakerId)
        {
            try
            {
                return getUserSettingsWithClientInfo(speakerId, null);
            }
            catch (AmccException)
            {
                return getCachedSettings(speakerId);
            }
        }

        public float getProfileDownloadProgress(string arg1) => throw EngineStandIn.Unavailable();
        public float getProfileUpdateProgress(string arg1, string arg2) => throw EngineStandIn.Unavailable();
        public void retrySaveUserSettingsWithClientInfo(IUserSettings settings, string clientInfoJson) => throw EngineStandIn.Unavailable();
        public string scheduleProfileDownload(string arg1, string arg2, int arg3) => throw EngineStandIn.Unavailable();
        public string scheduleProfileDownload(string arg1, string arg2, int arg3, string arg4) => throw EngineStandIn.Unavailable();
        public string scheduleProfileUpdate(string arg1) => throw EngineStandIn.Unavailable();
        public string scheduleProfileUpdate(string arg1, string arg2) => throw EngineStandIn.Unavailable();
        public void setSyncSettingsWithServer(bool syncSettings) => throw EngineStandIn.Unavailable();
        public string[] updateUserSettingsCacheForWithClientInfo(string arg1, string arg2) => throw EngineStandIn.Unavailable();

        public IntPtr GetObjectPtr()
        {
            return IntPtr.Zero;
        }

        public void Dispose()
        {
        }
    }
}
