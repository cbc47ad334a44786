using System;
using System.Reflection;
using System.Threading;
using ApplicationControl.Core;
using ApplicationControl.Core.Recording;
using log4net;
using SelsaLia.Core.DictationTarget;

namespace SelsaLia.Core.RecognizerMonitoring
{
    /// <summary>
    /// Watches that recording gives results: when a signed-in user records for the whole interval
    /// without any result coming back, it is logged once per silent spell, since the audio is then
    /// probably not reaching the recognizer, and ShowDeviceConfigurationWindow asks for the
    /// microphone setup to be shown.
    /// </summary>
    public class AudioMonitor : IDisposable
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly int _intervalMs;
        private readonly UserSessionDetails _sessionDetails;
        private readonly RecordingControl _recordingControl;
        private readonly DictationResultManager _dictationResultManager;
        private readonly Timer _timer;

        public event EventHandler ShowDeviceConfigurationWindow;

        public AudioMonitor(int intervalMs, UserSessionDetails sessionDetails, RecordingControl recordingControl, DictationResultManager dictationResultManager)
        {
            _intervalMs = intervalMs;
            _sessionDetails = sessionDetails;
            _recordingControl = recordingControl;
            _dictationResultManager = dictationResultManager;
            // No due time is given, so the timer stays stopped until recording starts.
            _timer = new Timer(DesktopDictation.ExceptionSafeDelegates.CreateTimerCallback(Timer_Tick));

            _recordingControl.RecordingStateChanged += RecordingControl_RecordingStateChanged;
            _dictationResultManager.ResultFinalized += DictationResultManager_ResultFinalized;
        }

        private void RecordingControl_RecordingStateChanged(object sender, RecordingStateChangedArgs args)
        {
            if (args.NewIsRecording)
            {
                // One-shot: the period is infinite. Only a result or a new recording restarts it,
                // so each silent spell warns once.
                _timer.Change(_intervalMs, Timeout.Infinite);
            }
            else
            {
                _timer.Change(Timeout.Infinite, Timeout.Infinite);
            }
        }

        /// <summary>
        /// A result starts the interval again.
        /// </summary>
        private void DictationResultManager_ResultFinalized(object sender, ResultFinalizedEventArgs args)
        {
            if (_recordingControl.IsCurrentlyRecording())
            {
                // A result that arrives while not recording does not start the timer.
                _timer.Change(_intervalMs, Timeout.Infinite);
            }
        }

        private void Timer_Tick(object state)
        {
            // This is checked again at the tick, since recording may have stopped or the user
            // signed out after the timer was armed.
            if (_sessionDetails.IsUserLoggedIn && _recordingControl.IsCurrentlyRecording())
            {
                _log.Warn($"recording from '{_recordingControl.GetRecordingDevice()}' gave no result for {_intervalMs} ms");
                // Raised on a thread-pool thread. A handler that touches a window must marshal to
                // that window's thread.
                ShowDeviceConfigurationWindow?.Invoke(this, System.EventArgs.Empty);
            }
        }

        public void Dispose()
        {
            _recordingControl.RecordingStateChanged -= RecordingControl_RecordingStateChanged;
            _dictationResultManager.ResultFinalized -= DictationResultManager_ResultFinalized;
            // The handlers are detached first, so no event can call Change on a disposed timer,
            // which would throw ObjectDisposedException.
            _timer.Dispose();
        }
    }
}
