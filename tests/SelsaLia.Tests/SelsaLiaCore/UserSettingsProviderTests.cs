using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using ApplicationControl.Core;
using Interop.AnyModalCaptureCLR;
using SelsaLia.Core;
using Xunit;

namespace SelsaLia.Tests.SelsaLiaCore
{
    [Collection("settings")]
    public class UserSettingsProviderTests
    {
        /// <summary>
        /// A fixed speaker id shared by the admin and client user managers, so both address the
        /// same settings.
        /// </summary>
        class SpeakerId : IObjectId
        {
            public string extension => "spk";
            public string root => "root";
            public bool isBranchOf(string otherCdsRoot) => false;
            public bool isGroup() => false;
            public IntPtr GetObjectPtr() => IntPtr.Zero;
            public void Dispose() { }
            public override string ToString() => "spk";
        }

        /// <summary>
        /// A fresh temp root per run keeps caches and the server folder from colliding with earlier
        /// runs.
        /// </summary>
        static readonly string Root = Path.Combine(Path.GetTempPath(), "SelsaLiaProfiles-" + Guid.NewGuid().ToString("N"));

        /// <summary>A user manager of the engine, with its own cache, on the given profile server.</summary>
        static IUserManager UserManager(string cache, string endpoint)
        {
            var factory = AmccFactories.RecognizerFactory;
            var connection = new ServerConnection(IntPtr.Zero) { baseEndpoint = endpoint, userName = "admin", password = "secret" };
            // Each user manager gets its own cache folder under the root, so admin and client
            // caches stay separate.
            return factory.constructUserManager(factory.constructStorageManager2(Path.Combine(Root, cache)), connection);
        }

        static void PutOnServer(IUserManager server, string value)
        {
            var settings = AmccFactories.RecognizerFactory.constructUserSettings("spk");
            settings.setProperty("DD.Key", value);
            server.saveUserSettingsWithClientInfo(settings, "{}");
        }

        [Fact]
        public void ProvidersTakeCacheOrServerAsTheirNamesSay()
        {
            // The profile server is the folder itself, given as a file URI.
            string server = new Uri(Directory.CreateDirectory(Path.Combine(Root, "server")).FullName).AbsoluteUri;
            // The server answers only a user of its directory (stubs/AnyModalCaptureEngine/Cds.cs).
            string hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes("admin:secret"))).ToLowerInvariant();
            Directory.CreateDirectory(Path.Combine(Root, "server", "accounts"));
            File.WriteAllText(Path.Combine(Root, "server", "accounts", "admin.json"), $"{{ \"loginName\": \"admin\", \"passwords\": [ \"{hash}\" ] }}");
            var admin = UserManager("admin", server);
            var client = UserManager("client", server);
            var speaker = new SpeakerId();
            PutOnServer(admin, "first");

            var fromCache = new UserSettingsFromCache();
            // The client's cache is empty at first, so the cache-only provider returns null.
            Assert.Null(fromCache.GetSettings(client, speaker));

            var ifNotCached = new UserSettingsFromServerOnlyIfNotCached();
            // The first fetch comes from the server and fills the client's cache.
            Assert.Equal("first", ifNotCached.GetSettings(client, speaker).getProperty("DD.Key"));
            Assert.True(ifNotCached.RetrievedFromServer);

            PutOnServer(admin, "second");
            var cachedNow = new UserSettingsFromServerOnlyIfNotCached();
            // After the server changes, this provider still returns the cached "first" and does
            // not go to the server.
            Assert.Equal("first", cachedNow.GetSettings(client, speaker).getProperty("DD.Key"));
            Assert.False(cachedNow.RetrievedFromServer);
            Assert.Equal("first", fromCache.GetSettings(client, speaker).getProperty("DD.Key"));

            var withFallback = new UserSettingsFromServerWithCacheFallback();
            // With the server reachable, the fallback provider fetches "second" and stores it in
            // the client's cache.
            Assert.Equal("second", withFallback.GetSettings(client, speaker).getProperty("DD.Key"));
            Assert.True(withFallback.RetrievedFromServer);

            var offline = new UserSettingsFromServerWithCacheFallback();
            // With the server unreachable, the same client cache folder serves "second" and
            // RetrievedFromServer stays false.
            Assert.Equal("second", offline.GetSettings(UserManager("client", "https://unreachable.invalid/"), speaker).getProperty("DD.Key"));
            Assert.False(offline.RetrievedFromServer);
        }
    }
}
