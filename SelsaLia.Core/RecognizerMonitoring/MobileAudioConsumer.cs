using System.Reflection;
using DesktopDictation.Config;
using Interop.AnyModalCaptureCLR;
using log4net;
using ResourceManagement;

namespace SelsaLia.Core.RecognizerMonitoring
{
    /// <summary>
    /// The phone used as a microphone: its audio and buttons come through the audio relay server
    /// set in the app settings. Without a relay server, mobile microphones are not enabled.
    /// </summary>
    public class MobileAudioConsumer : BaseAudioConsumer
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public bool IsEnabled => !string.IsNullOrEmpty(RelayServerAddress);

        private static string RelayServerAddress => AppSettings.Get(SettingKeys.RemoteHid_Relay_Address);

        private static int RelayServerPort => AppSettings.Get(SettingKeys.RemoteHid_Relay_Port, 0);

        /// <summary>
        /// Connects the signed-in speaker to the relay server, on the recognizer of the bundle
        /// (null: the current bundle). Does nothing when not enabled, when nobody is signed in or
        /// when already connected.
        /// </summary>
        public void Connect(CommonResourcesBundle bundle, IObjectId speakerOid, string loginName)
        {
            var recognizer = (bundle ?? CommonResourceProvider.Instance.GetBundle()).AsyncRecognizer;
            if (!IsEnabled || recognizer == null || speakerOid == null || IsConnected)
            {
                return;
            }

            try
            {
                Attach(recognizer, consumer => consumer.connectToAudioRelayServer(speakerOid.ToString(), loginName, RelayServerAddress, RelayServerPort, 0, null));
                _log.Info($"connected to the audio relay server {RelayServerAddress}:{RelayServerPort}");
            }
            catch (System.Exception e)
            {
                _log.Error("connecting to the audio relay server failed", e);
                Disconnect();
            }
        }
    }
}
