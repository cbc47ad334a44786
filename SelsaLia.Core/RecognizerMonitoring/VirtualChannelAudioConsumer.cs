using System.Reflection;
using Interop.AnyModalCaptureCLR;
using log4net;

namespace SelsaLia.Core.RecognizerMonitoring
{
    /// <summary>
    /// Devices of the client machine when the program runs in a remote session (RDP, Citrix,
    /// VMware): their audio and buttons come through the session's virtual channel.
    /// </summary>
    public class VirtualChannelAudioConsumer : BaseAudioConsumer
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public void Connect(IAsyncRecognizer recognizer, string channelName, string clientMachineName)
        {
            if (recognizer == null || IsConnected)
            {
                return;
            }

            try
            {
                Attach(recognizer, consumer => consumer.connectToVirtualChannel(channelName, clientMachineName));
                _log.Info($"connected to the virtual channel {channelName} of {clientMachineName}");
            }
            catch (System.Exception e)
            {
                _log.Error("connecting to the virtual channel failed", e);
                Disconnect();
            }
        }
    }
}
