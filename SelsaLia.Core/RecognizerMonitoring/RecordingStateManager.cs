using System;
using System.Reflection;
using ApplicationControl.Core.Recording;
using HidControl;
using HidControl.Core;
using log4net;

namespace SelsaLia.Core.RecognizerMonitoring
{
    /// <summary>
    /// Keeps the recording status right when the microphone goes away (Error while the selected
    /// device is missing) and shows the status on the dictation microphone's LED: red while
    /// recording, off otherwise.
    /// </summary>
    public class RecordingStateManager
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const int RecordLedIndex = 0;

        private readonly RecordingState _recordingState;
        private readonly RecordingDevicesMonitor _devicesMonitor;
        private readonly RecordingControl _recordingControl;
        private readonly MicrophoneStatus _microphoneStatus;
        private readonly IUnifiedHidHandler _hidHandler;

        public RecordingStateManager(RecordingState recordingState, RecordingDevicesMonitor devicesMonitor, RecordingControl recordingControl,
            MicrophoneStatus microphoneStatus, IUnifiedHidHandler hidHandler)
        {
            _recordingState = recordingState;
            _devicesMonitor = devicesMonitor;
            _recordingControl = recordingControl;
            _microphoneStatus = microphoneStatus;
            _hidHandler = hidHandler;

            _recordingState.RecordingStatusChanged += RecordingState_RecordingStatusChanged;
            _devicesMonitor.SelectedDeviceChanged += (previousDevice, selectedDevice) => UpdateDeviceStatus();
            _devicesMonitor.DeviceUnplugged += (device, wasSelectedDevice) => UpdateDeviceStatus();
            _devicesMonitor.DevicePluggedIn += (monitor, device) => UpdateDeviceStatus();
            UpdateDeviceStatus();
        }

        /// <summary>
        /// Without a connected device, recording stops and the status is Error; when a device is
        /// back, the status follows the recording control again.
        /// </summary>
        private void UpdateDeviceStatus()
        {
            if (!_devicesMonitor.IsCurrentRecordingDeviceConnected())
            {
                _recordingControl.PauseRecording("no recording device");
                _recordingState.RecordingStatus = RecordingStatusType.Error;
            }
            else if (_recordingState.RecordingStatus == RecordingStatusType.Error)
            {
                _recordingState.RecordingStatus = _recordingControl.IsCurrentlyRecording() ? RecordingStatusType.Recording : RecordingStatusType.NotRecording;
            }
        }

        private void RecordingState_RecordingStatusChanged(RecordingStatusType status)
        {
            try
            {
                if (status == RecordingStatusType.Recording)
                {
                    _hidHandler?.SetLed(RecordLedIndex, HidLedColor.Red, HidLedState.On);
                }
                else
                {
                    _hidHandler?.SetLed(RecordLedIndex, HidLedColor.Red, HidLedState.AllOff);
                }
            }
            catch (Exception e)
            {
                _log.Error($"setting the LED for {status} failed", e);
            }
        }
    }
}
