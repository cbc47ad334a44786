// Stand-in for the speech engine's CDS classes (the server's user directory and author profiles),
// which the tree names (ApplicationControl.Core.CDS) and does not hold. The directory lives in the
// profile server stand-in's folder (ProfileServer.cs), in its "accounts" subfolder, one JSON file
// per login name (the name escaped for a file name, plus ".json"):
//   { "loginName": "alice", "objectId": "2.16.840.1.113883.3.7.1.42", "enabled": true,
//     "language": "en-US", "passwordExpiration": 0, "passwords": [ "<newest>", "<older>", ... ],
//     "preferences": [ { "name": "CDS_KEY_USRMAPPING", "type": "STRING", "value": "..." } ] }
// A password is kept only as the lower-case hex SHA-256 of "loginName:password"; the first entry is
// the current password, the rest its history. Every call of the user manager service checks the
// connection's userName and password against that directory first, and throws as the engine does
// when they are refused. What nothing in the program calls reports that the engine is not available.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace Interop.AnyModalCaptureCLR
{
    /// <summary>
    /// An object id: a dotted OID (the root), optionally with a prefix (the nid) before it. The text
    /// form is the prefix followed by the OID, as construct takes it.
    /// </summary>
    public class ObjectId : IObjectId
    {
        private readonly string _oid;
        private readonly string _nid;

        private ObjectId(string oid, string nid)
        {
            _oid = oid ?? string.Empty;
            _nid = nid ?? string.Empty;
        }

        public static IObjectId construct(string oid)
        {
            return new ObjectId(oid, null);
        }

        public static IObjectId construct(string oid, string nid)
        {
            return new ObjectId(oid, nid);
        }

        public string root => _oid;

        public string extension => _nid;

        /// <summary>
        /// The same OID, or one below it in the tree ("1.2.3.4" is a branch of "1.2.3").
        /// </summary>
        public bool isBranchOf(string otherCdsRoot)
        {
            return !string.IsNullOrEmpty(otherCdsRoot) && (_oid == otherCdsRoot || _oid.StartsWith(otherCdsRoot + ".", StringComparison.Ordinal));
        }

        /// <summary>
        /// The stand-in's directory holds user accounts only, so no id names a group.
        /// </summary>
        public bool isGroup()
        {
            return false;
        }

        public override string ToString()
        {
            return _nid + _oid;
        }

        public override bool Equals(object obj)
        {
            return obj is IObjectId other && other.ToString() == ToString();
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }

        public IntPtr GetObjectPtr()
        {
            return IntPtr.Zero;
        }

        public void Dispose()
        {
        }
    }

    public class CdsProperty : ICdsProperty
    {
        public CdsProperty(string name, CdsPropertyTypes type, string value)
        {
            this.name = name;
            this.type = type;
            this.value = value;
        }

        public string name { get; }
        public CdsPropertyTypes type { get; private set; }
        public string value { get; set; }

        public int getIntValue() => int.Parse(value);
        public float getFloatValue() => float.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
        public bool getBooleanValue() => bool.Parse(value);
        public IObjectId getObjectIdValue() => string.IsNullOrEmpty(value) ? null : ObjectId.construct(value);

        public void setValue(int value) => Set(CdsPropertyTypes.INT, value.ToString());
        public void setValue(float value) => Set(CdsPropertyTypes.FLOAT, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        public void setValue(bool value) => Set(CdsPropertyTypes.BOOLEAN, value.ToString());
        public void setObjectIdValue(IObjectId value) => Set(CdsPropertyTypes.OBJECT, value?.ToString());

        private void Set(CdsPropertyTypes type, string value)
        {
            this.type = type;
            this.value = value;
        }

        public IntPtr GetObjectPtr() => IntPtr.Zero;

        public void Dispose()
        {
        }
    }

    public class UserAccount : IUserAccount
    {
        public bool enabled { get; set; }
        public string loginName { get; set; }
        public IObjectId objectId { get; set; }
        public int passwordExpiration { get; set; }
        public ICdsProperty[] preferences { get; set; }

        public IntPtr GetObjectPtr() => IntPtr.Zero;

        public void Dispose()
        {
        }
    }

    public class AuthorProfile : IAuthorProfile
    {
        public static IAuthorProfile construct()
        {
            return new AuthorProfile();
        }

        public string alias { get; set; }
        public ICdsProperty[] content { get; set; }
        public string externalId { get; set; }
        public IEntityName name { get; set; }
        public IObjectId objectId { get; set; }
        public string nativeLanguage { get; set; }

        public IntPtr GetObjectPtr() => IntPtr.Zero;

        public void Dispose()
        {
        }
    }

    public class UserManagerService : IUserManagerService
    {
        private readonly IServerConnection _connection;

        private UserManagerService(IServerConnection connection)
        {
            _connection = connection;
        }

        public static IUserManagerService construct(IServerConnection serverConnection)
        {
            return new UserManagerService(serverConnection);
        }

        /// <summary>
        /// The account of the connection's user.
        /// </summary>
        public IUserAccount getUserAccountForCurrentUserJSON()
        {
            return UserDirectory.ToAccount(UserDirectory.Authenticate(_connection));
        }

        /// <summary>
        /// Null when the directory has no such login name, or when its id is not below the given
        /// user manager's id (a null user manager means the whole directory).
        /// </summary>
        public IUserAccount getUserAccountFor(IObjectId arg1, string arg2)
        {
            UserDirectory.Authenticate(_connection);
            JsonObject entry = UserDirectory.Read(_connection, arg2);
            IUserAccount account = entry == null ? null : UserDirectory.ToAccount(entry);
            return account == null || (arg1 != null && !account.objectId.isBranchOf(arg1.root)) ? null : account;
        }

        /// <summary>
        /// Whether the password is among the user's last reuseLimit passwords (the current one
        /// included).
        /// </summary>
        public bool isPasswordUsed(IObjectId arg1, string arg2, int arg3)
        {
            UserDirectory.Authenticate(_connection);
            JsonObject entry = UserDirectory.ReadById(_connection, arg1);
            string hash = UserDirectory.Hash((string)entry["loginName"], arg2);
            return UserDirectory.Passwords(entry).Take(arg3).Contains(hash);
        }

        /// <summary>
        /// The new password becomes the user's current one; the old ones stay as its history.
        /// </summary>
        public void resetPassword(IObjectId arg1, string arg2)
        {
            UserDirectory.Authenticate(_connection);
            JsonObject entry = UserDirectory.ReadById(_connection, arg1);
            var passwords = UserDirectory.Passwords(entry).ToList();
            passwords.Insert(0, UserDirectory.Hash((string)entry["loginName"], arg2));
            entry["passwords"] = new JsonArray(passwords.Select(p => (JsonNode)p).ToArray());
            UserDirectory.Write(_connection, entry);
        }

        public string serviceVersion => throw EngineStandIn.Unavailable();
        public IObjectId getObjectId(IObjectId arg1) => throw EngineStandIn.Unavailable();
        public string getSerialNumber(IObjectId arg1, int arg2) => throw EngineStandIn.Unavailable();
        public IObjectId retrieveDefaultUserManager() => throw EngineStandIn.Unavailable();
        public IObjectId saveUserAccount(IObjectId arg1, IUserAccount arg2) => throw EngineStandIn.Unavailable();

        public IntPtr GetObjectPtr() => IntPtr.Zero;

        public void Dispose()
        {
        }
    }

    public class AuthorSetService : IAuthorSetService
    {
        private AuthorSetService()
        {
        }

        public static IAuthorSetService construct(IServerConnection serverConnection)
        {
            return new AuthorSetService();
        }

        public string serviceVersion => throw EngineStandIn.Unavailable();
        public void deleteAuthorProfile(IObjectId arg1) => throw EngineStandIn.Unavailable();
        public IAuthorProfile getAuthorProfile(IObjectId arg1) => throw EngineStandIn.Unavailable();
        public IPartitionValue getAuthorProfileFor(IObjectId arg1) => throw EngineStandIn.Unavailable();
        public IAuthorProfile getAuthorProfileForExternalId(IObjectId arg1, string arg2) => throw EngineStandIn.Unavailable();
        public ICdsProperty[] getMergedAuthorSettings(IObjectId arg1) => throw EngineStandIn.Unavailable();
        public IAuthorDescriptor[] listAuthorContent(IObjectId arg1) => throw EngineStandIn.Unavailable();
        public string listContentJson(IObjectId arg1, int arg2, string arg3) => throw EngineStandIn.Unavailable();
        public IAuthorProfile[] lookup(IObjectId arg1, bool arg2, IAuthorProfile arg3) => throw EngineStandIn.Unavailable();
        public IObjectId saveAuthorProfile(IObjectId arg1, IAuthorProfile arg2) => throw EngineStandIn.Unavailable();

        public IntPtr GetObjectPtr() => IntPtr.Zero;

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The accounts folder of the profile server stand-in (see the top of this file).
    /// </summary>
    internal static class UserDirectory
    {
        internal static string Hash(string loginName, string password)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(loginName + ":" + password))).ToLowerInvariant();
        }

        /// <summary>
        /// The entry of the connection's user; throws when the server cannot be reached or refuses
        /// the credentials.
        /// </summary>
        internal static JsonObject Authenticate(IServerConnection connection)
        {
            JsonObject entry = Read(connection, connection.userName);
            if (entry == null || Passwords(entry).FirstOrDefault() != Hash(connection.userName, connection.password))
            {
                throw new AmccException("The profile server refused the credentials.");
            }
            return entry;
        }

        internal static IEnumerable<string> Passwords(JsonObject entry)
        {
            return ((JsonArray)entry["passwords"])?.Select(n => (string)n) ?? Enumerable.Empty<string>();
        }

        /// <summary>
        /// Null when the directory has no such login name.
        /// </summary>
        internal static JsonObject Read(IServerConnection connection, string loginName)
        {
            string path = PathFor(connection, loginName);
            return string.IsNullOrEmpty(loginName) || !File.Exists(path) ? null : JsonNode.Parse(File.ReadAllText(path)).AsObject();
        }

        /// <summary>
        /// Throws as the engine does when no account has that id.
        /// </summary>
        internal static JsonObject ReadById(IServerConnection connection, IObjectId objectId)
        {
            foreach (JsonObject entry in All(connection))
            {
                if ((string)entry["objectId"] == objectId?.ToString())
                {
                    return entry;
                }
            }
            throw new AmccException($"The profile server has no account with id {objectId}.");
        }

        internal static IEnumerable<JsonObject> All(IServerConnection connection)
        {
            string folder = Folder(connection);
            foreach (string path in Directory.Exists(folder) ? Directory.GetFiles(folder, "*.json") : new string[0])
            {
                yield return JsonNode.Parse(File.ReadAllText(path)).AsObject();
            }
        }

        internal static void Write(IServerConnection connection, JsonObject entry)
        {
            string path = PathFor(connection, (string)entry["loginName"]);
            string temp = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
            File.WriteAllText(temp, entry.ToJsonString());
            File.Move(temp, path, true);
        }

        internal static IUserAccount ToAccount(JsonObject entry)
        {
            return new UserAccount
            {
                loginName = (string)entry["loginName"],
                objectId = ObjectId.construct((string)entry["objectId"]),
                enabled = (bool?)entry["enabled"] ?? true,
                passwordExpiration = (int?)entry["passwordExpiration"] ?? 0,
                preferences = ((JsonArray)entry["preferences"] ?? new JsonArray())
                    .Select(p => (ICdsProperty)new CdsProperty((string)p["name"], Enum.Parse<CdsPropertyTypes>((string)p["type"] ?? "STRING"), (string)p["value"]))
                    .ToArray(),
            };
        }

        private static string Folder(IServerConnection connection)
        {
            return Path.Combine(ProfileServer.FolderOf(connection), "accounts");
        }

        private static string PathFor(IServerConnection connection, string loginName)
        {
            return Path.Combine(Folder(connection), Uri.EscapeDataString(loginName ?? string.Empty) + ".json");
        }
    }
}
