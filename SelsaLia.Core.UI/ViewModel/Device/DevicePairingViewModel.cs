using System;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using ApplicationControl.Core;
using Interop.AnyModalCaptureCLR;
using log4net;
using SelsaLia.Core.RecognizerMonitoring;
using ResourceManagement;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.ViewModel.Device
{
    /// <summary>
    /// Pairs the mobile app as a microphone: a one-time code is sent to the audio relay as the
    /// pairing secret and shown to the user, who enters it in the app. Once the app reports its
    /// recording device, the pairing is stored in the user's settings and the device is handed
    /// to onPaired.
    /// </summary>
    public class DevicePairingViewModel : BaseViewModel, IDisposable
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly Random _random = new Random();

        public event EventHandler CloseWindow;

        private readonly MobileAudioConsumer _mobileAudioConsumer;
        private readonly Action<string> _onPaired;
        private readonly UserSessionDetails _sessionDetails;
        private readonly IAudioConsumer _audioConsumer;
        private bool _paired;

        public DevicePairingViewModel(MobileAudioConsumer mobileAudioConsumer, Action<string> onPaired, UserSessionDetails sessionDetails)
        {
            _mobileAudioConsumer = mobileAudioConsumer;
            _onPaired = onPaired;
            _sessionDetails = sessionDetails;
            _audioConsumer = mobileAudioConsumer.AudioConsumer;

            PairingCode = _random.Next(0, 1000000).ToString("000000");
            if (_audioConsumer == null)
            {
                _log.Warn("the mobile audio consumer is not connected; pairing is not possible");
                return;
            }

            _audioConsumer.responseToConnectedDeviceListRequest += AudioConsumer_ResponseToConnectedDeviceListRequest;
            _audioConsumer.sendSecretForInitialPairing(PairingCode);
        }

        public string PairingCode { get; }

        public ICommand CloseCommand => new Command(() => CloseWindow?.Invoke(this, EventArgs.Empty));

        public void Dispose()
        {
            if (_audioConsumer != null)
            {
                _audioConsumer.responseToConnectedDeviceListRequest -= AudioConsumer_ResponseToConnectedDeviceListRequest;
            }
        }

        /// <summary>
        /// The consumer has already taken the new device list when this runs (it subscribed
        /// first).
        /// </summary>
        private void AudioConsumer_ResponseToConnectedDeviceListRequest(IAudioConsumer source, string json)
        {
            var device = _mobileAudioConsumer.ConnectedRecordingDevices.FirstOrDefault();
            if (device == null || _paired)
            {
                return;
            }
            _paired = true;

            UiThreadUtil.BeginInvokeIfRequired(() =>
            {
                var bundle = CommonResourceProvider.Instance.GetBundle();
                if (bundle.UserSettings != null)
                {
                    bundle.UserSettings.setProperty(UserSettingsConstants.LastPairedMobileDate, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString());
                    bundle.UserManager.AsyncSaveSettings(bundle.UserSettings, _sessionDetails);
                }
                _log.Info($"paired mobile device {device.Name}");
                _onPaired?.Invoke(device.Name);
            });
        }
    }
}
