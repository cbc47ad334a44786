// Stand-in for the speech engine's factories, which the tree names (ApplicationControl.Core.AmccFactories)
// and does not hold. The storage folder, user manager and user settings are built (FileStorageManager.cs,
// UserManager.cs, UserSettings.cs), the recognizer with its configuration (Recognizer.cs), the editor
// speech control (AmeSpeechControl.cs), the recording devices (Microphone.cs), the specialty lists
// (Specialties.cs) and the remote-audio consumer (AudioRelay.cs); what nothing in the program calls reports that the engine is not available.
using System;
using System.Text.Json.Nodes;

namespace Interop.AnyModalCaptureCLR
{
    public partial class AsyncRecognizerFactory : IAsyncRecognizerFactory
    {
        public IAmeSpeechControl constructAmeSpeechControl() => new AmeSpeechControl();
        public IAsyncResultAlternative constructAsyncResultAlternative() => throw EngineStandIn.Unavailable();
        public IAsyncResultSet constructAsyncResultSet() => throw EngineStandIn.Unavailable();
        public IAudioConsumer constructAudioConsumer(string channel) => new AudioRelayConsumer(channel);
        public IAudioProducer constructAudioProducer() => throw EngineStandIn.Unavailable();
        public ICiaeDocument constructCiaeDocument(IAsyncResultSet arg1, string arg2, string arg3) => throw EngineStandIn.Unavailable();
        public IAsyncRecognizer constructLocalRecognizer4(int recordingDevice, IServerConnection servConn, ILocalRecognizerConfiguration config, IUserManager manager, string speakerId) =>
            new AsyncRecognizer(recordingDevice, (LocalRecognizerConfiguration)config, manager, speakerId);
        public ILocalRecognizerConfiguration constructLocalRecognizerConfiguration2(string modeName, IStorageManager storage, string baseEndpoint, string userName, string password, string account) => throw EngineStandIn.Unavailable();
        // The server's resources for the mode come into the storage folder (Specialties.cs).
        public ILocalRecognizerConfiguration constructLocalRecognizerConfiguration4(string modeName, IStorageManager storage, IServerConnection iServerConnection)
        {
            UserDirectory.Authenticate(iServerConnection);
            Specialties.Download(storage, iServerConnection);
            return new LocalRecognizerConfiguration();
        }
        public IRecognizerModeProvider constructRecognizerModeProvider(IStorageManager arg1, IServerConnection arg2, IUserManager arg3) => throw EngineStandIn.Unavailable();
        public IReplacementRule constructReplacementRule(string arg1, string arg2) => new PlainReplacementRule { sourceText = arg1, targetText = arg2 };
        public IInteractiveTools constructInteractiveTools() => throw EngineStandIn.Unavailable();
        public IStorageManager constructStorageManager2(string basePath) => new FileStorageManager(basePath);
        public IAsyncRecognizer constructTestRecognizer() => throw EngineStandIn.Unavailable();
        public IUserManager constructUserManager(IStorageManager storage, IServerConnection serverConnection) => new UserManager(storage, serverConnection);
        public IUserSettings constructUserSettings(string speakerId) => new UserSettings(speakerId);
        // A word kept in the user settings: internal form, spoken form, written form and word cost (arg4 is not kept).
        public IUserWord constructWord(string arg1, string arg2, string arg3, string arg4, float arg5) =>
            PlainUserWord.FromJson(new JsonObject { ["internalForm"] = arg1, ["spokenForm"] = arg2, ["writtenForm"] = arg3, ["wordCost"] = arg5 });
        public string getRecognizerChannel(IStorageManager arg1, IServerConnection arg2, string arg3) => throw EngineStandIn.Unavailable();
        public string getSpeakerLanguage(string arg1, IStorageManager arg2, IServerConnection arg3) => ProfileServer.Language(arg3, arg1);
        public string getSpecialtyDisplayName(IStorageManager storage, IServerConnection serverConnection, string specialty, string locale) => Specialties.DisplayName(storage, serverConnection, specialty, locale);
        public string getSpecialtyDomain(IStorageManager storage, IServerConnection serverConnection, string specialty) => throw EngineStandIn.Unavailable();
        public string getSpecialtyDomainWithLocale(IStorageManager storage, IServerConnection serverConnection, string specialty, string locale) => Specialties.Domain(storage, serverConnection, specialty);
        public string[] getSpecialtyNames(IStorageManager storage, IServerConnection serverConnection, string applicationName) => throw EngineStandIn.Unavailable();
        public string[] getSpecialtyNamesWithLocale(IStorageManager storage, IServerConnection serverConnection, string applicationName, string locale) => Specialties.Names(storage, serverConnection, applicationName);
        public string[] getSpecialtyNamesWithLocale2(IStorageManager storage, IServerConnection serverConnection, string locale) => throw EngineStandIn.Unavailable();
        public void setRecognizerDefaultChannel(string newDefaultChannel) => throw EngineStandIn.Unavailable();
        public void setRecognizerDefaultLanguage(string newDefaultLanguage) => throw EngineStandIn.Unavailable();
    }

    public partial class CaptureFactory : ICaptureFactory
    {
        public ICaptureProcessor construct(int arg1, int arg2) => throw EngineStandIn.Unavailable();
        public ICaptureJob constructJob(IAction[] arg1) => throw EngineStandIn.Unavailable();
        public LocalStorageAction constructLocalStorageAction(string arg1, string arg2, string arg3, string arg4) => throw EngineStandIn.Unavailable();
        public IJobStorageManager constructLocalStorageManager(string arg1, string arg2, string arg3) => throw EngineStandIn.Unavailable();
        public IPatientInfo constructPatientInfo(string arg1, string arg2, string arg3, string arg4, string arg5, int arg6, string arg7, string arg8) => throw EngineStandIn.Unavailable();
        public string[] getAvailablePlaybackDevices() => throw EngineStandIn.Unavailable();
        public string[] getAvailableRecordingDevices() => StandInMicrophone.Devices;
        public string getFullRecordingDeviceName(string arg1) =>
            StandInMicrophone.IsDevice(arg1) ? StandInMicrophone.FullName : throw new AmccException($"No recording device named '{arg1}'.");
        public IInputStream getWavStreamForEncryptedWavFile(string arg1, string arg2, string arg3) => throw EngineStandIn.Unavailable();
        // The stand-in microphone is not a Bluetooth device, and no other device is known.
        public bool isBluetoothDevice(string arg1) => false;
    }

    public partial class CloudFactory : ICloudFactory
    {
        public IClientDetails constructClientDetails(string arg1, string arg2) => throw EngineStandIn.Unavailable();
        public IClientDetails constructClientDetails(string arg1, string arg2, string arg3, string arg4) => throw EngineStandIn.Unavailable();
        public IAsyncRecognizer constructCloudRecognizer(int arg1, ICloudRecognizerConfiguration arg2) => throw EngineStandIn.Unavailable();
        public IAsyncRecognizer constructCloudRecognizer2(int arg1, ICloudRecognizerConfiguration arg2, string arg3) => throw EngineStandIn.Unavailable();
        public ICloudRecognizerConfiguration constructCloudRecognizerConfiguration(IDictationEngineInfo[] arg1, string arg2) => throw EngineStandIn.Unavailable();
        public ICloudRecognizerConfiguration constructCloudRecognizerConfiguration(IDictationEngineInfo[] arg1, string arg2, string arg3) => throw EngineStandIn.Unavailable();
        public ICloudRecognizerConfiguration constructCloudRecognizerConfiguration(IServerConnection arg1, string arg2, string arg3, IStorageManager arg4) => throw EngineStandIn.Unavailable();
        public ICloudRecognizerConfiguration constructCloudRecognizerConfiguration(string arg1, int arg2, string arg3, string arg4) => throw EngineStandIn.Unavailable();
        public ICloudRecognizerConfiguration constructCloudRecognizerConfiguration(IDictationEngineInfo[] arg1, string arg2, string arg3, IServerConnection arg4, IStorageManager arg5) => throw EngineStandIn.Unavailable();
        public IDictationEngineInfo constructDictationEngineInfo(string arg1, int arg2) => throw EngineStandIn.Unavailable();
        public IDictationEngineInfo constructDictationEngineInfo(string arg1, int arg2, string arg3) => throw EngineStandIn.Unavailable();
    }

    internal static class EngineStandIn
    {
        internal static NotSupportedException Unavailable()
        {
            return new NotSupportedException("The speech engine is not available (stand-in).");
        }
    }
}
