// Stand-in for the profile server that the speech engine asks for speaker settings. The server
// itself cannot be had: a folder of speaker profiles (one JSON file per speaker, the same JSON as
// UserSettings.toJson) takes its place. The ServerConnection's baseEndpoint points at that folder as
// a file:// URL (for example file:///tmp/profiles); any other endpoint, or a folder that does not
// exist, counts as a server that cannot be reached. Like the server, it answers only a connection
// whose user name and password its user directory accepts (the accounts subfolder, see Cds.cs);
// a user's account there also gives the speaker's language ("language", for example "en-US"),
// for the speaker that is the account itself or the author it maps to (CDS_KEY_USRMAPPING).
// The annotations a recognizer logs for its speaker are kept in annotations/<speakerId>.jsonl.
using System;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Interop.AnyModalCaptureCLR
{
    internal static class ProfileServer
    {
        /// <summary>
        /// Throws as the engine does when the server does not know the speaker.
        /// </summary>
        internal static UserSettings Download(IServerConnection connection, string speakerId)
        {
            UserDirectory.Authenticate(connection);
            UserSettings settings = ProfileFiles.Read(FolderOf(connection), speakerId);
            if (settings == null)
            {
                throw new AmccException($"The profile server has no settings for speakerId={speakerId}.");
            }
            return settings;
        }

        internal static void Upload(IServerConnection connection, IUserSettings settings)
        {
            UserDirectory.Authenticate(connection);
            ProfileFiles.Write(FolderOf(connection), settings);
        }

        /// <summary>
        /// Throws as the engine does when the server does not know the speaker's language.
        /// </summary>
        internal static string Language(IServerConnection connection, string speakerId)
        {
            UserDirectory.Authenticate(connection);
            IUserAccount account = UserDirectory.All(connection).Select(UserDirectory.ToAccount)
                .FirstOrDefault(a => a.objectId.ToString() == speakerId
                                     || a.preferences.Any(p => p.name == "CDS_KEY_USRMAPPING" && p.value == speakerId));
            string language = account == null ? null : (string)UserDirectory.Read(connection, account.loginName)?["language"];
            if (string.IsNullOrEmpty(language))
            {
                throw new AmccException($"The profile server has no language for speakerId={speakerId}.");
            }
            return language;
        }

        /// <summary>
        /// One JSON line per annotation: the recognizer's session, the annotation's id, key and value.
        /// </summary>
        internal static void AddAnnotation(IServerConnection connection, string speakerId, string sessionId, int id, string key, string value)
        {
            string folder = Directory.CreateDirectory(Path.Combine(FolderOf(connection), "annotations")).FullName;
            File.AppendAllText(Path.Combine(folder, speakerId + ".jsonl"), JsonSerializer.Serialize(new { sessionId, id, key, value }) + "\n");
        }

        /// <summary>
        /// Throws as the engine does when the server cannot be reached.
        /// </summary>
        internal static string FolderOf(IServerConnection connection)
        {
            string endpoint = connection?.baseEndpoint;
            // A bare path also parses as a file URI, so the scheme is checked on the text itself.
            if (endpoint != null && endpoint.StartsWith("file://", StringComparison.OrdinalIgnoreCase)
                && Uri.TryCreate(endpoint, UriKind.Absolute, out Uri uri) && Directory.Exists(uri.LocalPath))
            {
                return uri.LocalPath;
            }
            throw new AmccException($"The profile server at '{endpoint}' cannot be reached.");
        }
    }
}
