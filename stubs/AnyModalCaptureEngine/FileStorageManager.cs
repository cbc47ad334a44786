// Stand-in for the speech engine's local storage (what constructStorageManager2 gives): a folder on
// disk, under which the engine caches speaker profiles, one JSON file per speaker (UserSettings.toJson).
using System;
using System.Collections.Generic;
using System.IO;

namespace Interop.AnyModalCaptureCLR
{
    public class FileStorageManager : IStorageManager
    {
        public FileStorageManager(string basePath)
        {
            this.basePath = basePath;
            profileCacheDirectory = Path.Combine(basePath, "ProfileCache");
        }

        public string basePath { get; }

        /// <summary>
        /// Where the cached speaker profiles are kept; made on the first write.
        /// </summary>
        public string profileCacheDirectory { get; }

        public IntPtr GetObjectPtr()
        {
            return IntPtr.Zero;
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A folder of speaker profiles, one file per speaker, as the cache and the profile server
    /// stand-in keep them. The file name is the speaker id, escaped for a file name, plus ".json".
    /// </summary>
    internal static class ProfileFiles
    {
        private const string Extension = ".json";

        internal static string PathFor(string folder, string speakerId)
        {
            return Path.Combine(folder, Uri.EscapeDataString(speakerId) + Extension);
        }

        /// <summary>
        /// Null when the folder has no file for this speaker.
        /// </summary>
        internal static UserSettings Read(string folder, string speakerId)
        {
            string path = PathFor(folder, speakerId);
            if (!File.Exists(path))
            {
                return null;
            }

            UserSettings settings = UserSettings.FromJson(File.ReadAllText(path));
            if (string.IsNullOrEmpty(settings.speakerId))
            {
                settings.speakerId = speakerId;
            }
            return settings;
        }

        /// <summary>
        /// Written beside the file first and then moved over it, so a reader never sees half a file.
        /// </summary>
        internal static void Write(string folder, IUserSettings settings)
        {
            Directory.CreateDirectory(folder);
            string path = PathFor(folder, settings.speakerId);
            string temp = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
            File.WriteAllText(temp, settings.toJson());
            File.Move(temp, path, true);
        }

        internal static string[] SpeakerIds(string folder)
        {
            var ids = new List<string>();
            if (Directory.Exists(folder))
            {
                foreach (string path in Directory.GetFiles(folder, "*" + Extension))
                {
                    ids.Add(Uri.UnescapeDataString(Path.GetFileNameWithoutExtension(path)));
                }
            }
            ids.Sort(StringComparer.Ordinal);
            return ids.ToArray();
        }
    }
}
