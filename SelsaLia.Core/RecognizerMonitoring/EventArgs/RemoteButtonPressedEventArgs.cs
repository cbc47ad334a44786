using HidControl;

namespace SelsaLia.Core.RecognizerMonitoring.EventArgs
{
    /// <summary>
    /// A button pressed on a device attached to a remote audio producer (phone, remote client).
    /// </summary>
    public class RemoteButtonPressedEventArgs : System.EventArgs
    {
        public HidButton Button { get; }

        public HidInfo DeviceInfo { get; }

        public RemoteButtonPressedEventArgs(HidButton button, HidInfo deviceInfo)
        {
            Button = button;
            DeviceInfo = deviceInfo;
        }
    }
}
