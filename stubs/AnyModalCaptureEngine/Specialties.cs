// Stand-in for the speech engine's specialty lists (the recognizer domains a user can dictate in).
// The profile server stand-in's folder (ProfileServer.cs) holds them in specialties.json:
//   { "Cardiology": { "domain": "cardiology", "applications": [ "SelsaLia" ],
//                     "displayNames": { "en-US": "Cardiology" } }, ... }
// A specialty without "applications" is offered to every application. The list and the domains are
// the same in every locale; the display names are given per locale. Making a recognizer
// configuration for a storage folder brings the server's list into that folder, as the engine keeps
// the server's resources locally; asked without a server connection, the engine answers from the
// storage folder's copy.
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace Interop.AnyModalCaptureCLR
{
    internal static class Specialties
    {
        private const string FileName = "specialties.json";

        /// <summary>
        /// Copies the server's list into the storage folder; a server without one leaves the
        /// storage as it is.
        /// </summary>
        internal static void Download(IStorageManager storage, IServerConnection serverConnection)
        {
            string source = Path.Combine(ProfileServer.FolderOf(serverConnection), FileName);
            if (File.Exists(source))
            {
                string basePath = ((FileStorageManager)storage).basePath;
                Directory.CreateDirectory(basePath);
                File.Copy(source, Path.Combine(basePath, FileName), true);
            }
        }

        internal static string[] Names(IStorageManager storage, IServerConnection serverConnection, string applicationName)
        {
            JsonObject list = Read(storage, serverConnection);
            return list
                .Where(p => !(p.Value?["applications"] is JsonArray applications) || applications.Any(a => (string)a == applicationName))
                .Select(p => p.Key)
                .OrderBy(n => n, StringComparer.Ordinal)
                .ToArray();
        }

        /// <summary>
        /// Null when the list has no such specialty or no domain for it.
        /// </summary>
        internal static string Domain(IStorageManager storage, IServerConnection serverConnection, string specialty)
        {
            return (string)Read(storage, serverConnection)[specialty]?["domain"];
        }

        /// <summary>
        /// Null when the specialty has no display name for the locale.
        /// </summary>
        internal static string DisplayName(IStorageManager storage, IServerConnection serverConnection, string specialty, string locale)
        {
            return (string)Read(storage, serverConnection)[specialty]?["displayNames"]?[locale];
        }

        /// <summary>
        /// From the server when a connection is given, else from the storage folder; empty when
        /// there is none.
        /// </summary>
        private static JsonObject Read(IStorageManager storage, IServerConnection serverConnection)
        {
            if (serverConnection != null)
            {
                UserDirectory.Authenticate(serverConnection);
            }
            string folder = serverConnection != null ? ProfileServer.FolderOf(serverConnection) : ((FileStorageManager)storage).basePath;
            string path = Path.Combine(folder, FileName);
            return File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path)).AsObject() : new JsonObject();
        }
    }
}
