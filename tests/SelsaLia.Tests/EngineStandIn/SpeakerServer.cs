using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using ApplicationControl.Core;
using ApplicationInterfaceLib.Core;
using Interop.AnyModalCaptureCLR;
using ResourceManagement;
using SelsaLia.Core.Profiles;

namespace SelsaLia.Tests.EngineStandIn
{
    /// <summary>
    /// A profile server folder (see stubs/AnyModalCaptureEngine/ProfileServer.cs) with one user, an
    /// utterance file for the stand-in microphone, and sign-in through the program's LoginManager.
    /// </summary>
    public sealed class SpeakerServer : IDisposable
    {
        public const string LoginName = "alice";
        public const string Password = "secret-1";
        public const string SpeakerId = "2.16.840.1.113883.3.7.42";

        /// <summary>
        /// A fresh folder for each instance keeps tests from seeing each other's accounts.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "SelsaLiaSpeakers-" + Guid.NewGuid().ToString("N"));
        public readonly string UtteranceFile;
        /// <summary>
        /// Saved so Dispose can restore the variable to its previous value.
        /// </summary>
        readonly string _previousUtteranceFile = Environment.GetEnvironmentVariable("ANY_MODAL_CAPTURE_UTTERANCES");

        public SpeakerServer(params (string Key, string Value)[] settings)
        {
            Directory.CreateDirectory(Path.Combine(Folder, "accounts"));
            // The stored password is the lowercase hex SHA-256 of "loginName:password", so any
            // other password gives a different hash.
            string hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(LoginName + ":" + Password))).ToLowerInvariant();
            File.WriteAllText(Path.Combine(Folder, "accounts", LoginName + ".json"), new JsonObject
            {
                ["loginName"] = LoginName, ["objectId"] = SpeakerId, ["enabled"] = true, ["language"] = "en-US", ["passwords"] = new JsonArray(hash),
            }.ToJsonString());
            var properties = new JsonObject();
            foreach (var (key, value) in settings)
            {
                properties[key] = value;
            }
            // The profile file is named after the escaped speaker id.
            File.WriteAllText(Path.Combine(Folder, Uri.EscapeDataString(SpeakerId) + ".json"),
                new JsonObject { ["speakerId"] = SpeakerId, ["version"] = 1, ["properties"] = properties }.ToJsonString());

            UtteranceFile = Path.Combine(Folder, "utterances.txt");
            // Starts empty, so the microphone hears nothing until Say.
            File.WriteAllText(UtteranceFile, string.Empty);
            Environment.SetEnvironmentVariable("ANY_MODAL_CAPTURE_UTTERANCES", UtteranceFile);
        }

        /// <summary>
        /// The server endpoint is the folder's file URI.
        /// </summary>
        public string Endpoint => new Uri(Folder).AbsoluteUri;

        public void Login(LoginManager loginManager, string password)
        {
            var connection = AmccFactories.ServerConnectionFactory.constructServerConnection(Endpoint, LoginName, password, "acme");
            loginManager.Login(new LoginAttempt(connection, null, ObjectId.construct(SpeakerId), LoginOrigin.NetLogin) { LoginName = LoginName });
        }

        public void Say(string utterance)
        {
            // One utterance per line.
            File.AppendAllText(UtteranceFile, utterance + "\n");
        }

        public void Dispose()
        {
            // Disposing the recognizer and resetting to an empty bundle leaves the next test
            // signed out, with no current recognizer.
            CommonResourceProvider.Instance.GetBundle().AsyncRecognizer?.Dispose();
            CommonResourceProvider.Instance.SetBundle(new CommonResourcesBundle(null, null, null));
            Environment.SetEnvironmentVariable("ANY_MODAL_CAPTURE_UTTERANCES", _previousUtteranceFile);
        }
    }
}
