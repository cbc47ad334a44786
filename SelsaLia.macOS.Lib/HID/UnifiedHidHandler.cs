/*
 * Combines the vendor-specific microphone handlers behind one interface. Initialize creates the
 * Philips, Olympus and Normenex handlers that the settings allow, subscribes to their events and
 * keeps the ones that initialized in _activeHandlers. Their events return through the HidHandler_*
 * methods, which record the last-used device and handler and re-raise the event with this object
 * as sender. Queries for button mode, recording mode and model number pick a handler from the
 * device name, while SetLed uses the last-used handler. Dispose undoes Initialize and must run
 * before Initialize can create handlers again.
 */
using DesktopDictation.Config;
using HidControl;
using HidControl.Core;
using log4net;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace SelsaLia.macOS.Lib.HID
{
    public class UnifiedHidHandler : IUnifiedHidHandler
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Each event is re-raised after the last-used device is updated, and only while
        /// EventsEnabled is true.
        /// </summary>
        public event EventHandler<HidConnectedEventArgs> DeviceConnected;
        public event EventHandler<HidDisconnectedEventArgs> DeviceDisconnected;
        public event EventHandler<HidBarcodeScannedEventArgs> BarcodeScanned;
        public event EventHandler<HidButtonPressedEventArgs> ButtonPressed;
        public event EventHandler<PreviewHidButtonPressedEventArgs> PreviewButtonPressed;

        private bool _isInitialized;
        /// <summary>
        /// Each vendor field is null while its handler is disabled and after Dispose. The field is
        /// assigned before the handler's Initialize runs, so if that call throws the field stays
        /// set while the handler is absent from _activeHandlers. Dispose still unsubscribes and
        /// disposes it.
        /// </summary>
        private PhilipsSpeechMikeProHandler _philipsHandler;
        private OlympusRecMicHandler _olympusHandler;
        private NormenexPowerMicHandler _normenexHandler;

        /// <summary>
        /// Holds only handlers whose Initialize completed. It is null until the first Initialize,
        /// which GetAllDevices tolerates with ?.
        /// </summary>
        private List<IHidHandler> _activeHandlers;

        /// <summary>
        /// The device and handler that last connected or produced a button or barcode event. SetLed
        /// targets them, and they are cleared when that device disconnects.
        /// </summary>
        private HidInfo _lastUsedDeviceInfo;
        private IHidHandler _lastUsedHidHandler;

        private bool PhilipsDeviceHandlerEnabled
        {
            get { return AppSettings.Get(SettingKeys.PhilipsDeviceHandlerEnabled, true); }
        }
        /// <summary>
        /// Off unless the setting is true, unlike the other handler flags, which default to on.
        /// </summary>
        private bool OlympusCustomHandlerEnabled
        {
            get { return AppSettings.Get(SettingKeys.OlympusCustomHandlerEnabled, false); }
        }
        /// <summary>
        /// Settings are read on each access. When the custom flag is true, this is false even if
        /// its own setting is true. Initialize still creates the Olympus handler in that case, but
        /// every name-based query below tests this property and so skips Olympus.
        /// </summary>
        private bool OlympusDeviceHandlerEnabled
        {
            get { return !OlympusCustomHandlerEnabled && AppSettings.Get(SettingKeys.OlympusDeviceHandlerEnabled, true); }
        }
        private bool PowerMicDeviceHandlerEnabled
        {
            get { return AppSettings.Get(SettingKeys.PowerMicHandlerEnabled, true); }
        }

        public string Time2FileName { get; set; }
        /// <summary>
        /// When false, incoming events still update the last-used device but are not re-raised.
        /// </summary>
        public bool EventsEnabled { get; set; }

        public UnifiedHidHandler()
        {
            EventsEnabled = true;
        }

        /// <summary>
        /// Creates the enabled handlers in a fixed order: Philips, Olympus, Normenex. Each is
        /// subscribed before its Initialize, so events raised during initialization reach this
        /// class. A failure in one is logged without stopping the others. Later calls return at
        /// once until Dispose resets _isInitialized.
        /// </summary>
        public void Initialize()
        {
            if (_isInitialized)
            {
                return;
            }

            _activeHandlers = new List<IHidHandler>();

            _log.Info("initializing HID handlers");
            _log.Info(string.Format("PhilipsDeviceHandlerEnabled={0}", PhilipsDeviceHandlerEnabled));
            // Logs true if either Olympus setting enables the handler, matching the condition used
            // below.
            _log.Info(string.Format("OlympusDeviceHandlerEnabled={0}", OlympusDeviceHandlerEnabled || OlympusCustomHandlerEnabled));
            if (PhilipsDeviceHandlerEnabled)
            {
                try
                {
                    _philipsHandler = new PhilipsSpeechMikeProHandler();
                    _philipsHandler.DeviceConnected += HidHandler_DeviceConnected;
                    _philipsHandler.DeviceDisconnected += HidHandler_DeviceDisconnected;
                    _philipsHandler.PreviewButtonPressed += HidHandler_PreviewButtonPressed;
                    _philipsHandler.ButtonPressed += HidHandler_ButtonPressed;
                    _philipsHandler.BarcodeScanned += HidHandler_BarcodeScanned;
                    _philipsHandler.Initialize();
                    _activeHandlers.Add(_philipsHandler);
                }
                catch (System.Exception e)
                {
                    _log.Error("failed to initialize Philips device handler", e);
                }
            }
            if (OlympusCustomHandlerEnabled || OlympusDeviceHandlerEnabled)
            {
                try
                {
                    _olympusHandler = new OlympusRecMicHandler();
                    _olympusHandler.DeviceConnected += HidHandler_DeviceConnected;
                    _olympusHandler.DeviceDisconnected += HidHandler_DeviceDisconnected;
                    _olympusHandler.PreviewButtonPressed += HidHandler_PreviewButtonPressed;
                    _olympusHandler.ButtonPressed += HidHandler_ButtonPressed;
                    _olympusHandler.BarcodeScanned += HidHandler_BarcodeScanned;
                    _olympusHandler.Initialize();
                    _activeHandlers.Add(_olympusHandler);
                }
                catch (System.Exception e)
                {
                    _log.Error("failed to initialize OlympusCustom handler", e);
                }
            }
            if (PowerMicDeviceHandlerEnabled)
            {
                try
                {
                    _normenexHandler = new NormenexPowerMicHandler();
                    _normenexHandler.DeviceConnected += HidHandler_DeviceConnected;
                    _normenexHandler.DeviceDisconnected += HidHandler_DeviceDisconnected;
                    _normenexHandler.PreviewButtonPressed += HidHandler_PreviewButtonPressed;
                    _normenexHandler.ButtonPressed += HidHandler_ButtonPressed;
                    _normenexHandler.BarcodeScanned += HidHandler_BarcodeScanned;
                    _normenexHandler.Initialize();
                    _activeHandlers.Add(_normenexHandler);
                }
                catch (System.Exception e)
                {
                    _log.Error("failed to initialize Normenex device handler", e);
                }
            }
            _log.Info("initialized HID handlers");

            _isInitialized = true;
        }

        /// <summary>
        /// Unsubscribes and disposes each existing handler and logs per-handler failures, so the
        /// rest still shut down. It then lets Initialize run again. Does nothing if Initialize has
        /// not run.
        /// </summary>
        public void Dispose()
        {
            if (!_isInitialized)
            {
                return;
            }

            _log.Info("de-initializing HID handlers");

            _lastUsedDeviceInfo = null;

            if (_philipsHandler != null)
            {
                try
                {
                    _philipsHandler.DeviceConnected -= HidHandler_DeviceConnected;
                    _philipsHandler.DeviceDisconnected -= HidHandler_DeviceDisconnected;
                    _philipsHandler.PreviewButtonPressed -= HidHandler_PreviewButtonPressed;
                    _philipsHandler.ButtonPressed -= HidHandler_ButtonPressed;
                    _philipsHandler.BarcodeScanned -= HidHandler_BarcodeScanned;
                    _philipsHandler.Dispose();
                }
                catch (System.Exception e)
                {
                    _log.Error("failed to de-initialize Philips device handler", e);
                }
                _philipsHandler = null;
            }
            if (_olympusHandler != null)
            {
                try
                {
                    _olympusHandler.DeviceConnected -= HidHandler_DeviceConnected;
                    _olympusHandler.DeviceDisconnected -= HidHandler_DeviceDisconnected;
                    _olympusHandler.ButtonPressed -= HidHandler_ButtonPressed;
                    _olympusHandler.BarcodeScanned -= HidHandler_BarcodeScanned;
                    _olympusHandler.Dispose();
                }
                catch (System.Exception e)
                {
                    _log.Error("failed to de-initialize Olympus device handler", e);
                }
                _olympusHandler = null;
                // Runs after the try block, so it is attempted even when disposing the Olympus
                // handler failed.
                KillOlympusProcesses();
            }
            if (_normenexHandler != null)
            {
                try
                {
                    _normenexHandler.DeviceConnected -= HidHandler_DeviceConnected;
                    _normenexHandler.DeviceDisconnected -= HidHandler_DeviceDisconnected;
                    _normenexHandler.PreviewButtonPressed -= HidHandler_PreviewButtonPressed;
                    _normenexHandler.ButtonPressed -= HidHandler_ButtonPressed;
                    _normenexHandler.BarcodeScanned -= HidHandler_BarcodeScanned;
                    _normenexHandler.Dispose();
                }
                catch (System.Exception e)
                {
                    _log.Error("failed to de-initialize Normenex device handler", e);
                }
                _normenexHandler = null;
            }
            _log.Info("de-initialized HID handlers");

            _isInitialized = false;
        }

        /// <summary>
        /// Null until a device connects or sends an event, and again after that device disconnects
        /// or Dispose runs.
        /// </summary>
        public HidInfo GetLastUsedDeviceInfo()
        {
            return _lastUsedDeviceInfo;
        }

        /// <summary>
        /// Concatenates each active handler's devices into a new list, which is empty before
        /// Initialize.
        /// </summary>
        public List<HidInfo> GetAllDevices()
        {
            var devices = new List<HidInfo>();

            _activeHandlers?.ForEach(d => devices.AddRange(d.GetAllDevices()));

            return devices;
        }

        /// <summary>
        /// Prefers the last-used handler. Otherwise it falls back to Philips, then Olympus,
        /// whichever reports any device. The == true comparisons treat a null handler or null
        /// device list as no device. A Normenex microphone is chosen only when it was the last-used
        /// device.
        /// </summary>
        public void SetLed(int ledIndex, HidLedColor color, HidLedState state)
        {
            if (_lastUsedDeviceInfo != null && _lastUsedHidHandler != null)
            {
                _log.Info(string.Format("deviceId={0}, ledIndex={1} ledColor={2} ledState={3}",
                    _lastUsedDeviceInfo.Id, ledIndex, color, state));

                _lastUsedHidHandler.SetLed(ledIndex, color, state);

                return;
            }

            if (_philipsHandler?.GetAllDevices()?.Any() == true)
            {
                _log.Info("there isn't a recently used device, but there is a SpeechMike, so let's use it");
                _philipsHandler.SetLed(ledIndex, color, state);

                return;
            }

            if (_olympusHandler?.GetAllDevices()?.Any() == true)
            {
                _log.Info("there isn't a recently used device, but there is an Olympus mic, so let's use it");
                _olympusHandler.SetLed(ledIndex, color, state);

                return;
            }

            _log.Info("don't know which device to set LED.");
        }

        public string GetDeviceFullName(string deviceName)
        {
            // Gives the last-used Olympus device's model number, or null if there is no Olympus
            // handler or it has no last-used device. Other names are returned unchanged.
            if (OlympusDeviceHandlerEnabled && HidMicDetection.IsProbablyOlympusDirectRec(deviceName))
            {
                return _olympusHandler?.GetLastUsedDeviceInfo()?.ModelNumber;
            }
            return deviceName;
        }

        public ButtonMode GetButtonMode(string deviceName)
        {
            // Olympus is matched before Philips. An enabled handler whose construction failed
            // leaves its field null; the resulting exception is logged and the default mode
            // returned.
            try
            {
                if (OlympusDeviceHandlerEnabled && HidMicDetection.IsProbablyOlympusDirectRec(deviceName))
                {
                    return _olympusHandler.ButtonMode;
                }
                if (PhilipsDeviceHandlerEnabled && HidMicDetection.IsProbablyPhilipsSpeechMike(deviceName))
                {
                    return _philipsHandler.ButtonMode;
                }
            }
            catch (Exception e)
            {
                _log.Error(e);
            }

            return default(ButtonMode);
        }

        public void SetButtonMode(string deviceName, ButtonMode buttonMode)
        {
            try
            {
                // Any mode other than CorrectionWithBackup is stored as Tagging. The two vendor
                // checks are independent, so a name matching both updates both handlers.
                var backButton = buttonMode == ButtonMode.CorrectionWithBackup;

                if (OlympusDeviceHandlerEnabled && HidMicDetection.IsProbablyOlympusDirectRec(deviceName))
                {
                    _olympusHandler.ButtonMode = backButton ? ButtonMode.CorrectionWithBackup : ButtonMode.Tagging;
                }
                if (PhilipsDeviceHandlerEnabled && HidMicDetection.IsProbablyPhilipsSpeechMike(deviceName))
                {
                    _philipsHandler.ButtonMode = backButton ? ButtonMode.CorrectionWithBackup : ButtonMode.Tagging;
                }
            }
            catch (Exception e)
            {
                _log.Error(e);
            }
        }

        public bool IsBackButtonDisabled(string deviceName)
        {
            return true;
        }

        public void ToggleUndersideButton(string deviceName, bool disableBackButton)
        {
        }

        public RecordingMode GetRecordingMode(string deviceName)
        {
            // Only Olympus devices report a recording mode; every other name, and any exception,
            // gives the default.
            try
            {
                if (OlympusDeviceHandlerEnabled && HidMicDetection.IsProbablyOlympusDirectRec(deviceName))
                {
                    return _olympusHandler.RecordingMode;
                }
            }
            catch (Exception e)
            {
                _log.Error(e);
            }

            return default(RecordingMode);
        }

        public void SetRecordingMode(string deviceName, RecordingMode recordingMode)
        {
            // Unlike the getter, nothing is caught here, so an exception from the handler reaches
            // the caller.
            if (OlympusDeviceHandlerEnabled && HidMicDetection.IsProbablyOlympusDirectRec(deviceName))
            {
                _olympusHandler.RecordingMode = recordingMode;
            }
        }

        public string GetModelNumber(string deviceName)
        {
            try
            {
                if (OlympusDeviceHandlerEnabled && HidMicDetection.IsProbablyOlympusDirectRec(deviceName))
                {
                    // The handler is queried with an empty name. Null comes back when the matching
                    // handler field is null, and an empty string when no vendor matches or an
                    // exception is caught.
                    return _olympusHandler?.GetModelNumber("");
                }
                if (PhilipsDeviceHandlerEnabled && HidMicDetection.IsProbablyPhilipsSpeechMike(deviceName))
                {
                    return _philipsHandler?.GetModelNumber("");
                }
            }
            catch (System.Exception e)
            {
                _log.Error("Exception occurred while getting model number", e);
            }
            return string.Empty;
        }

        public void CopyToMic(FileInfo file, string pathOnDevice = "")
        {
            var h = _olympusHandler?.GetAllDevices().Any();
        }

        public void CopyToMic(DirectoryInfo directory, string pathOnDevice = "")
        {
            var h = _olympusHandler?.GetAllDevices().Any();
        }

        public void SetReadOnlyMode(bool? readOnly = null)
        {
            var h = _olympusHandler?.GetAllDevices().Count() > 0;
        }

        public static void KillOlympusProcesses()
        {
            // Compares process names lower-cased and kills each process whose name contains either
            // fragment.
            foreach (var process in Process.GetProcesses().Where(pr => pr.ProcessName.ToLower().Contains("oaolycomserverapp") || pr.ProcessName.ToLower().Contains("oaservervd")))
            {
                process.Kill();
            }
        }

        public void ToggleReadOnlyMode()
        {
        }

        public void SetReadOnlyMode(bool enabled)
        {
        }

        /// <summary>
        /// Records the device as last used before the EventsEnabled check, so SetLed can target it
        /// even while events are off. The re-raised args are built from this object and the same
        /// device info.
        /// </summary>
        private void HidHandler_DeviceConnected(object sender, HidConnectedEventArgs args)
        {
            var device = args.DeviceInfo;
            _lastUsedDeviceInfo = args.DeviceInfo;
            _lastUsedHidHandler = args.Handler;
            _log.Info($"deviceId={device.Id} manufacturer={device.Manufacturer} type={device.Type} modelNumber={device.ModelNumber} " +
                $"serialNumber={device.SerialNumber} firmwareVersion={device.FirmwareVersion} suppressButtonClicks={device.SuppressButtonClicks}");

            if (!EventsEnabled)
            {
                return;
            }
            if (!IsCurrentSessionActive())
            {
                _log.Info("suppressing event because current session is not active");
                return;
            }

            DeviceConnected?.Invoke(this, new HidConnectedEventArgs(this, _lastUsedDeviceInfo));
        }

        private void HidHandler_DeviceDisconnected(object sender, HidDisconnectedEventArgs args)
        {
            _log.Info("deviceId=" + args.DeviceId);
            // Clears the last-used device only when the disconnected id matches it, and passes
            // that outcome on so listeners know whether the active device went away.
            bool wasLastUsedDevice = false;
            if (_lastUsedDeviceInfo != null && _lastUsedDeviceInfo.Id == args.DeviceId)
            {
                wasLastUsedDevice = true;
                _lastUsedDeviceInfo = null;
                _lastUsedHidHandler = null;
            }

            if (!EventsEnabled)
            {
                return;
            }

            if (!IsCurrentSessionActive())
            {
                _log.Info("suppressing event because current session is not active");
                return;
            }
            DeviceDisconnected?.Invoke(this, new HidDisconnectedEventArgs(this, args.DeviceId, wasLastUsedDevice));
        }

        private void HidHandler_PreviewButtonPressed(object sender, PreviewHidButtonPressedEventArgs args)
        {
            var device = args.DeviceInfo;
            _log.Info(string.Format("deviceId={0} button={1} isReleased={2}", device.Id, args.Button, args.IsReleased));

            // A press from any other device switches the last-used device and its source handler,
            // which SetLed uses afterwards.
            if (_lastUsedDeviceInfo == null || _lastUsedDeviceInfo.Id != device.Id)
            {
                _lastUsedDeviceInfo = device;
                _lastUsedHidHandler = args.Handler;
            }

            if (!EventsEnabled)
            {
                return;
            }

            if (!IsCurrentSessionActive())
            {
                _log.Info("suppressing event because current session is not active");
                return;
            }

            // The original args object is forwarded, so its Handler still refers to the vendor
            // handler, unlike the new args built for ButtonPressed.
            PreviewButtonPressed?.Invoke(this, args);
        }

        private void HidHandler_ButtonPressed(object sender, HidButtonPressedEventArgs args)
        {
            var device = args.DeviceInfo;
            _log.Info(string.Format("deviceId={0} button={1} isReleased={2}", device.Id, args.Button, args.IsReleased));

            if (_lastUsedDeviceInfo == null || _lastUsedDeviceInfo.Id != device.Id)
            {
                _lastUsedDeviceInfo = device;
                _lastUsedHidHandler = args.Handler;
            }

            if (!EventsEnabled)
            {
                return;
            }

            if (!IsCurrentSessionActive())
            {
                _log.Info("suppressing event because current session is not active");
                return;
            }

            ButtonPressed?.Invoke(this, new HidButtonPressedEventArgs(this, device, args.Button, args.IsReleased));
        }

        private void HidHandler_BarcodeScanned(object sender, HidBarcodeScannedEventArgs args)
        {
            var device = args.DeviceInfo;
            _log.Info("deviceId=" + device.Id + " barcode=" + args.Barcode);

            // Applies the same last-used and suppression rules as the button forwarders.
            if (_lastUsedDeviceInfo == null || _lastUsedDeviceInfo.Id != device.Id)
            {
                _lastUsedDeviceInfo = device;
                _lastUsedHidHandler = args.Handler;
            }

            if (!EventsEnabled)
            {
                return;
            }

            if (!IsCurrentSessionActive())
            {
                _log.Info("suppressing event because current session is not active");
                return;
            }

            BarcodeScanned?.Invoke(this, new HidBarcodeScannedEventArgs(this, device, args.Barcode));
        }

        /// <summary>
        /// Returns true, so the session checks in the event forwarders never suppress an event as
        /// written.
        /// </summary>
        private bool IsCurrentSessionActive()
        {
            return true;
        }

        /// <summary>
        /// Read-only mode is reported as unknown.
        /// </summary>
        public bool? GetReadOnlyMode()
        {
            return null;
        }
    }
}
