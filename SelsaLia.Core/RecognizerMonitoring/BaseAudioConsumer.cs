using System;
using System.Collections.Generic;
using System.Reflection;
using HidControl;
using Interop.AnyModalCaptureCLR;
using log4net;
using RemoteHidMessageData;
using SelsaLia.Core.RecognizerMonitoring.EventArgs;

namespace SelsaLia.Core.RecognizerMonitoring
{
    /// <summary>
    /// Receives audio and device events from a remote audio producer through the engine's audio
    /// consumer, and hands the consumer's audio to the recognizer. Subclasses say how the consumer
    /// connects; this class keeps the remote recording devices and passes on remote button presses.
    /// </summary>
    public abstract class BaseAudioConsumer
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly object _lock = new object();
        private IAsyncRecognizer _recognizer;

        public event EventHandler<RemoteButtonPressedEventArgs> RemoteButtonPressed;

        /// <summary>
        /// The engine's consumer while connected, else null.
        /// </summary>
        public IAudioConsumer AudioConsumer { get; private set; }

        /// <summary>
        /// The recording devices the remote producer reported last. Empty while not connected.
        /// </summary>
        public List<RecordingDeviceInfo> ConnectedRecordingDevices { get; private set; } = new List<RecordingDeviceInfo>();

        public bool IsConnected
        {
            get
            {
                var consumer = AudioConsumer;
                return consumer != null && consumer.isConnected();
            }
        }

        /// <summary>
        /// Builds a consumer on the recognizer's channel, lets connect open it and adds it to the
        /// recognizer.
        /// </summary>
        protected void Attach(IAsyncRecognizer recognizer, Action<IAudioConsumer> connect)
        {
            var consumer = ApplicationControl.Core.AmccFactories.RecognizerFactory.constructAudioConsumer(recognizer.recognizerChannel);
            consumer.deviceButtonPressed += Consumer_DeviceButtonPressed;
            consumer.deviceConnected += Consumer_DeviceConnectionChanged;
            consumer.deviceDisconnected += Consumer_DeviceConnectionChanged;
            consumer.responseToConnectedDeviceListRequest += Consumer_ResponseToConnectedDeviceListRequest;

            lock (_lock)
            {
                AudioConsumer = consumer;
                _recognizer = recognizer;
            }

            connect(consumer);
            recognizer.addAudioConsumer(consumer);
            consumer.requestConnectedDeviceList(string.Empty);
        }

        public void Disconnect()
        {
            IAudioConsumer consumer;
            IAsyncRecognizer recognizer;
            lock (_lock)
            {
                consumer = AudioConsumer;
                recognizer = _recognizer;
                AudioConsumer = null;
                _recognizer = null;
                ConnectedRecordingDevices = new List<RecordingDeviceInfo>();
            }

            if (consumer == null)
            {
                return;
            }

            consumer.deviceButtonPressed -= Consumer_DeviceButtonPressed;
            consumer.deviceConnected -= Consumer_DeviceConnectionChanged;
            consumer.deviceDisconnected -= Consumer_DeviceConnectionChanged;
            consumer.responseToConnectedDeviceListRequest -= Consumer_ResponseToConnectedDeviceListRequest;
            try
            {
                recognizer?.removeAudioConsumer(consumer);
                consumer.disconnect();
            }
            catch (Exception e)
            {
                _log.Error("disconnecting the audio consumer failed", e);
            }
            consumer.Dispose();
        }

        private void Consumer_DeviceButtonPressed(IAudioConsumer source, string json)
        {
            var press = ButtonPressInfo.DeserializeJsonString(json);
            if (press == null || press.IsReleased)
            {
                return;
            }

            var device = press.SourceDeviceInfo;
            var deviceInfo = device == null ? null : new HidInfo
            {
                Id = device.Id,
                Manufacturer = (HidManufacturer)device.Manufacturer,
                Type = (HidType)device.Type,
                SerialNumber = device.SerialNumber,
                ModelNumber = device.ModelNumber,
                FirmwareVersion = device.FirmwareVersion,
                VendorId = device.VendorId,
                ProductId = device.ProductId,
                SuppressButtonClicks = device.SuppressButtonClicks
            };
            RemoteButtonPressed?.Invoke(this, new RemoteButtonPressedEventArgs((HidButton)press.ButtonId, deviceInfo));
        }

        /// <summary>
        /// A device came or went on the remote side: the list is asked for again.
        /// </summary>
        private void Consumer_DeviceConnectionChanged(IAudioConsumer source, string json)
        {
            source.requestConnectedDeviceList(string.Empty);
        }

        private void Consumer_ResponseToConnectedDeviceListRequest(IAudioConsumer source, string json)
        {
            var list = ConnectedRecordingDeviceList.DeserializeJsonString(json);
            ConnectedRecordingDevices = list?.ConnectedRecordingDevices ?? new List<RecordingDeviceInfo>();
            _log.Info($"{ConnectedRecordingDevices.Count} remote recording devices");
        }
    }
}
