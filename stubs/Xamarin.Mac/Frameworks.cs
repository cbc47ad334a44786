// Stand-in for Xamarin.Mac (macOS host): CoreText, CoreVideo, AVFoundation and Security, as far
// as the project uses them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Foundation;

namespace CoreText
{
    /// <summary>Text attributes for CoreText; here just a dictionary.</summary>
    public class CTStringAttributes
    {
        public CTStringAttributes() { Dictionary = new NSMutableDictionary(); }
        public CTStringAttributes(NSDictionary dictionary) { Dictionary = dictionary ?? new NSMutableDictionary(); }
        public NSDictionary Dictionary { get; }
    }
}

namespace CoreVideo
{
    public class CVDisplayLink
    {
    }
}

namespace AVFoundation
{
    public enum AVAuthorizationStatus : long { NotDetermined = 0, Restricted = 1, Denied = 2, Authorized = 3 }

    public enum AVAuthorizationMediaType { Video = 0, Audio = 1 }

    public static class AVMediaType
    {
        public static readonly NSString Audio = new NSString("soun");
        public static readonly NSString Video = new NSString("vide");
    }

    /// <summary>Capture devices: access to the microphone is granted.</summary>
    public class AVCaptureDevice : NSObject
    {
        /// <summary>
        /// Always Authorized in this stub, unlike Xamarin.Mac, which reports the user's real
        /// privacy setting for the device type.
        /// </summary>
        public static AVAuthorizationStatus GetAuthorizationStatus(AVAuthorizationMediaType mediaType) => AVAuthorizationStatus.Authorized;
        public static AVAuthorizationStatus GetAuthorizationStatus(NSString mediaType) => AVAuthorizationStatus.Authorized;
        /// <summary>
        /// Grants access at once without asking, unlike Xamarin.Mac, where the system may prompt
        /// the user.
        /// </summary>
        public static Task<bool> RequestAccessForMediaTypeAsync(NSString mediaType) => Task.FromResult(true);
        public static Task<bool> RequestAccessForMediaTypeAsync(AVAuthorizationMediaType mediaType) => Task.FromResult(true);
        /// <summary>
        /// Calls the completion synchronously with true, unlike Xamarin.Mac, which calls it later
        /// on another thread once the user has answered.
        /// </summary>
        public static void RequestAccessForMediaType(NSString mediaType, Action<bool> completion) => completion?.Invoke(true);
    }
}

namespace Security
{
    public enum SecStatusCode
    {
        Success = 0,
        Param = -50,
        Allocate = -108,
        AuthFailed = -25293,
        NoSuchKeyChain = -25294,
        DuplicateItem = -25299,
        ItemNotFound = -25300,
    }

    public enum SecKind { InternetPassword, GenericPassword, Certificate, Key, Identity }

    /// <summary>A keychain item: for generic passwords, a service, an account and the secret bytes.</summary>
    public class SecRecord : IDisposable
    {
        public SecRecord() : this(SecKind.GenericPassword) { }
        public SecRecord(SecKind kind) { Kind = kind; }
        public SecKind Kind { get; }
        public string Service { get; set; }
        public string Account { get; set; }
        public string Label { get; set; }
        public string Description { get; set; }
        public NSData Generic { get; set; }
        public NSData ValueData { get; set; }
        public void Dispose() { }
    }

    /// <summary>
    /// The keychain: generic passwords, kept in the user's keychain file
    /// (~/Library/Keychains/stand-in.keychain, JSON, readable by the user only), so they outlive the
    /// program as a keychain does. Each call reads the file, so other processes' changes are seen.
    /// </summary>
    public static class SecKeyChain
    {
        public static readonly string FileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Library", "Keychains", "stand-in.keychain");
        static readonly object gate = new object();

        static Dictionary<(string, string), byte[]> Read()
        {
            var items = new Dictionary<(string, string), byte[]>();
            if (File.Exists(FileName))
                foreach (var item in JsonNode.Parse(File.ReadAllText(FileName)).AsArray())
                    items[((string)item["service"], (string)item["account"])] = Convert.FromBase64String((string)item["password"]);
            return items;
        }

        static SecStatusCode Write(Dictionary<(string, string), byte[]> items)
        {
            var list = new JsonArray();
            foreach (var item in items)
                list.Add(new JsonObject { ["service"] = item.Key.Item1, ["account"] = item.Key.Item2, ["password"] = Convert.ToBase64String(item.Value) });
            Directory.CreateDirectory(Path.GetDirectoryName(FileName));
            File.WriteAllText(FileName, list.ToJsonString());
            File.SetUnixFileMode(FileName, UnixFileMode.UserRead | UnixFileMode.UserWrite);
            return SecStatusCode.Success;
        }

        public static SecStatusCode FindGenericPassword(string serviceName, string accountName, out byte[] password)
        {
            lock (gate)
            {
                if (Read().TryGetValue((serviceName ?? "", accountName ?? ""), out password))
                    return SecStatusCode.Success;
            }
            password = null;
            return SecStatusCode.ItemNotFound;
        }

        public static SecStatusCode AddGenericPassword(string serviceName, string accountName, byte[] password)
        {
            lock (gate)
            {
                var items = Read();
                var key = (serviceName ?? "", accountName ?? "");
                if (items.ContainsKey(key)) return SecStatusCode.DuplicateItem;
                items[key] = (byte[])(password ?? new byte[0]).Clone();
                return Write(items);
            }
        }

        /// <summary>
        /// Only generic passwords are stored; any other kind gives Param, though the real keychain
        /// takes them.
        /// </summary>
        public static SecStatusCode Add(SecRecord record)
        {
            if (record?.Kind != SecKind.GenericPassword) return SecStatusCode.Param;
            return AddGenericPassword(record.Service, record.Account, record.ValueData?.ToArray());
        }

        public static SecStatusCode Remove(SecRecord record)
        {
            lock (gate)
            {
                var items = Read();
                return items.Remove((record?.Service ?? "", record?.Account ?? "")) ? Write(items) : SecStatusCode.ItemNotFound;
            }
        }

        /// <summary>
        /// Only the secret bytes are replaced; label, description and other attributes of
        /// attributesToUpdate are ignored, unlike the real keychain.
        /// </summary>
        public static SecStatusCode Update(SecRecord query, SecRecord attributesToUpdate)
        {
            lock (gate)
            {
                var items = Read();
                var key = (query?.Service ?? "", query?.Account ?? "");
                if (!items.ContainsKey(key)) return SecStatusCode.ItemNotFound;
                items[key] = attributesToUpdate?.ValueData?.ToArray() ?? new byte[0];
                return Write(items);
            }
        }

        public static SecRecord QueryAsRecord(SecRecord query, out SecStatusCode result)
        {
            result = FindGenericPassword(query?.Service, query?.Account, out var p);
            return result == SecStatusCode.Success
                ? new SecRecord(SecKind.GenericPassword) { Service = query.Service, Account = query.Account, ValueData = NSData.FromArray(p) }
                : null;
        }

        public static NSData QueryAsData(SecRecord query)
        {
            return FindGenericPassword(query?.Service, query?.Account, out var p) == SecStatusCode.Success ? NSData.FromArray(p) : null;
        }
    }
}
