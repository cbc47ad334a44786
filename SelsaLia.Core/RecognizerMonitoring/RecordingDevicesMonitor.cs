using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using ApplicationControl.Core;
using ApplicationControl.Core.Recording;
using Configuration.Core;
using HidControl;
using HidControl.Core;
using Interop.AnyModalCaptureCLR;
using log4net;
using ResourceManagement;
using SelsaLia.Core.DictationTarget;

namespace SelsaLia.Core.RecognizerMonitoring
{
    public delegate void SelectedDeviceChangedHandler(RecordingDevice previousDevice, RecordingDevice selectedDevice);

    public delegate void DevicePluggedInHandler(RecordingDevicesMonitor devicesMonitor, RecordingDevice recordingDevice);

    public delegate void DeviceUnpluggedHandler(RecordingDevice device, bool wasSelectedDevice);

    /// <summary>
    /// Watches the recording devices the engine offers (and the remote ones a paired phone
    /// reports), keeps the selected one and puts it on the recognizer. When the selected device is
    /// unplugged, another one is selected; when none is left, the microphone setup is asked for.
    /// </summary>
    public class RecordingDevicesMonitor : ICommonResourceSubscriber
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// How often the engine's device list is read for plugged and unplugged devices.
        /// </summary>
        private const int PollIntervalMs = 2000;

        private readonly object _lock = new object();
        private readonly UserSettingsMonitor _settingsMonitor;
        private readonly UserSessionDetails _sessionDetails;
        private readonly IUnifiedHidHandler _hidHandler;
        private readonly IEnvironmentExt _environment;
        private readonly DictationResultManager _dictationResultManager;
        private readonly ICaptureFactory _captureFactory;

        private List<RecordingDevice> _availableDevices = new List<RecordingDevice>();
        private IAsyncRecognizer _recognizer;
        private Timer _pollTimer;

        public event SelectedDeviceChangedHandler SelectedDeviceChanged;
        public event DevicePluggedInHandler DevicePluggedIn;
        public event DeviceUnpluggedHandler DeviceUnplugged;
        public event EventHandler ShowMicConfigWindow;

        public RecordingDevice SelectedDevice { get; private set; }

        public MobileAudioConsumer MobileAudioConsumer { get; } = new MobileAudioConsumer();

        public CommonResources DesiredResources => CommonResources.AsyncRecognizer;

        public RecordingDevicesMonitor(UserSettingsMonitor settingsMonitor, UserSessionDetails sessionDetails, IUnifiedHidHandler hidHandler,
            IEnvironmentExt environment, DictationResultManager dictationResultManager, ICaptureFactory captureFactory)
        {
            _settingsMonitor = settingsMonitor;
            _sessionDetails = sessionDetails;
            _hidHandler = hidHandler;
            _environment = environment;
            _dictationResultManager = dictationResultManager;
            _captureFactory = captureFactory;
        }

        /// <summary>
        /// Reads the devices, selects one, and from then on follows plugging, HID devices and the
        /// recognizer.
        /// </summary>
        public void Start()
        {
            // A device is chosen before subscribing, so the bundle that arrives applies it right
            // away.
            Refresh();
            if (_hidHandler != null)
            {
                // Plugging a HID device reads the list at once instead of waiting for the next
                // poll.
                _hidHandler.DeviceConnected += (s, a) => Refresh();
                _hidHandler.DeviceDisconnected += (s, a) => Refresh();
            }
            CommonResourceProvider.Instance.Subscribe(this);
            // Refresh runs on timer threads as well as HID event threads and may overlap itself;
            // the device list is swapped under the lock.
            _pollTimer = new Timer(DesktopDictation.ExceptionSafeDelegates.CreateTimerCallback(state => Refresh()), null, PollIntervalMs, PollIntervalMs);
        }

        public void UpdateCommonResources(CommonResourcesBundle bundle)
        {
            lock (_lock)
            {
                _recognizer = bundle.AsyncRecognizer;
            }
            // Gain 0 and a null playback device leave both as they are; only the device moves to
            // the new recognizer. Nothing happens while no device is selected.
            ApplyToRecognizer(SelectedDevice, 0, null);
        }

        /// <summary>
        /// The local devices of the engine followed by the remote ones of a connected phone.
        /// </summary>
        public List<RecordingDevice> GetAvailableRecordingDevices()
        {
            lock (_lock)
            {
                // A copy, so callers cannot change the list the monitor compares against.
                return _availableDevices.ToList();
            }
        }

        public bool IsCurrentRecordingDeviceConnected()
        {
            var selected = SelectedDevice;
            lock (_lock)
            {
                // Compared by name only, so a local and a remote device with the same name count
                // as the same.
                return selected != null && _availableDevices.Any(d => d.Name == selected.Name);
            }
        }

        /// <summary>
        /// Selects the named device and records from it. A gain above 0 is set on the device; a
        /// playback device, when given, is used for playback.
        /// </summary>
        public void ChangeRecordingDevice(string deviceName, int gain, string playbackDevice, bool isRemote)
        {
            RecordingDevice device;
            lock (_lock)
            {
                // Matched by name and remoteness. An unknown name is still selected: a remote one
                // typed Mobile, a local one typed by its HID model number, with the name as full
                // name.
                device = _availableDevices.FirstOrDefault(d => d.Name == deviceName && d.IsRemote == isRemote)
                    ?? RecordingDevice.ConstructNonVirtual(deviceName, isRemote ? RecordingDeviceType.Mobile : GetDeviceType(deviceName), null, isRemote);
            }
            Select(device, gain, playbackDevice);
        }

        public void DisconnectMobileAudioConsumerForShutdown()
        {
            // The timer stops first, so no poll selects a device while the consumer is going away.
            _pollTimer?.Dispose();
            _pollTimer = null;
            MobileAudioConsumer.Disconnect();
        }

        private void Select(RecordingDevice device, int gain, string playbackDevice)
        {
            var previous = SelectedDevice;
            SelectedDevice = device;
            _log.Info($"recording device: {device}");
            ApplyToRecognizer(device, gain, playbackDevice);
            SelectedDeviceChanged?.Invoke(previous, device);
        }

        private void ApplyToRecognizer(RecordingDevice device, int gain, string playbackDevice)
        {
            IAsyncRecognizer recognizer;
            lock (_lock)
            {
                recognizer = _recognizer;
            }
            if (recognizer == null || device == null)
            {
                return;
            }

            try
            {
                var source = recognizer.getAudioEventSource();
                var consumer = MobileAudioConsumer.AudioConsumer;
                // A remote device with no connected consumer goes the local way, by name.
                if (device.IsRemote && consumer != null)
                {
                    // The consumer is made the source's input before it is told which remote
                    // device to use.
                    source?.selectAudioConsumer(consumer);
                    consumer.selectRecordingDevice(device.Name);
                }
                else
                {
                    recognizer.setAudioEventSourceRecordingDevice(device.Name);
                }

                // Gain and playback device apply to remote and local devices alike; a gain of 0 or
                // less is left unchanged.
                if (source != null && gain > 0)
                {
                    source.setRecordingGain(gain);
                }
                if (source != null && playbackDevice != null)
                {
                    source.playbackDevice = playbackDevice;
                }
            }
            catch (Exception e)
            {
                // On failure SelectedDevice still holds the new device.
                _log.Error($"setting the recording device {device} failed", e);
            }
        }

        /// <summary>
        /// Reads the device list again and raises plugged and unplugged events for the
        /// differences.
        /// </summary>
        private void Refresh()
        {
            List<RecordingDevice> devices;
            try
            {
                // A null list from the factory counts as empty. Remote devices come after the
                // local ones, so reselection picks a local device first.
                devices = (_captureFactory.getAvailableRecordingDevices() ?? new string[0])
                    .Select(name => RecordingDevice.ConstructNonVirtual(name, GetDeviceType(name), _captureFactory.getFullRecordingDeviceName(name), false))
                    .Concat(MobileAudioConsumer.ConnectedRecordingDevices
                        .Select(info => RecordingDevice.ConstructNonVirtual(info.Name, RecordingDeviceType.Mobile, info.FullName, true)))
                    .ToList();
            }
            catch (Exception e)
            {
                _log.Error("reading the recording devices failed", e);
                return;
            }

            List<RecordingDevice> pluggedIn;
            List<RecordingDevice> unplugged;
            lock (_lock)
            {
                // Compared by name only. E.g. old A, B and new B, C: C is plugged in, A unplugged,
                // and B raises nothing even if its type changed.
                pluggedIn = devices.Where(d => !_availableDevices.Any(a => a.Name == d.Name)).ToList();
                unplugged = _availableDevices.Where(a => !devices.Any(d => d.Name == a.Name)).ToList();
                _availableDevices = devices;
            }

            // Read once, so all events of this pass use the selection as it was before them.
            var selected = SelectedDevice;
            foreach (var device in unplugged)
            {
                var wasSelected = selected != null && selected.Name == device.Name;
                _log.Info($"unplugged: {device}");
                DeviceUnplugged?.Invoke(device, wasSelected);
            }
            foreach (var device in pluggedIn)
            {
                _log.Info($"plugged in: {device}");
                DevicePluggedIn?.Invoke(this, device);
            }

            // With nothing left and nothing selected, nothing is raised, so polls do not keep
            // asking for the microphone setup.
            if (selected == null || unplugged.Any(d => d.Name == selected.Name))
            {
                var next = devices.FirstOrDefault();
                if (next != null)
                {
                    Select(next, 0, null);
                }
                else if (selected != null)
                {
                    // A null device is not applied, so the recognizer keeps its last device while
                    // SelectedDevice is null.
                    Select(null, 0, null);
                    ShowMicConfigWindow?.Invoke(this, System.EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// A device that a HID handler knows (it has a model number) is a dictation microphone with
        /// buttons; any other one is a plain microphone.
        /// </summary>
        private RecordingDeviceType GetDeviceType(string deviceName)
        {
            try
            {
                // Without a HID handler, or when it throws, the device is a plain microphone.
                return !string.IsNullOrEmpty(_hidHandler?.GetModelNumber(deviceName)) ? RecordingDeviceType.SpeechMike : RecordingDeviceType.Microphone;
            }
            catch (Exception e)
            {
                _log.Warn($"no model number for {deviceName}", e);
                return RecordingDeviceType.Microphone;
            }
        }
    }
}
