using System;
using ApplicationControl.Core;
using ApplicationControl.Core.Extensions;
using ApplicationControl.Core.Recording;
using DesktopDictation.DictationTarget;
using SelsaLia.Core.RecognizerMonitoring;
using Interop.AnyModalCaptureCLR;
using RecordingState = SelsaLia.Core.RecognizerMonitoring.RecordingState;
using log4net;
using ResourceManagement;
using IAsyncResult = Interop.AnyModalCaptureCLR.IAsyncResult;

namespace SelsaLia.Core.UI.Spinner
{
    /// <summary>
    /// Decides whether the recognition-activity indicator and a recently recognized command are
    /// shown. It subscribes to the async recognizer through the common resource provider and times
    /// partial and final results.
    /// </summary>
    public class Spinner : ICommonResourceSubscriber
    {
        private readonly object _lock = new object();

        private IApplicationTextFieldMonitor _appMonitor;
        private RecordingDevicesMonitor _deviceMonitor;
        private RecordingState _recordingState;
        private RecordingControl _recordingControl;
        private IAsyncRecognizer _recognizer;

        private bool _enabled = true;

        private string _commandText = string.Empty;

        // Used to keep the command text present on screen for a little bit
        private DateTime _lastCommandTextSet;

        // Used to track whether results are being provided from reco
        private DateTime _lastPartialResult;
        private DateTime _lastFinalResult;

        // Number of milliseconds to display the command text
        private const int DisplayCommandTime = 1000;

        public bool Visible { get; set; }

        public Spinner(IApplicationTextFieldMonitor applicationMonitor, RecordingControl recordingControl,
            RecordingDevicesMonitor recordingDevicesMonitor, RecordingState recordingState)
        {
            _appMonitor = applicationMonitor;
            _recordingControl = recordingControl;
            _deviceMonitor = recordingDevicesMonitor;
            _recordingState = recordingState;

            CommonResourceProvider.Instance.Subscribe(this);
        }

        public CommonResources DesiredResources => CommonResources.AsyncRecognizer;

        /// <summary>
        /// Return the command text that should be displayed
        /// </summary>
        public string GetCommandText()
        {
            return _commandText;
        }

        /// <summary>
        /// True if the command text should be displayed
        /// </summary>
        public bool ShouldCommandBeVisible()
        {
            lock (_lock)
            {
                // _lastCommandTextSet holds an expiry, not a set time: text finalized at t shows
                // until t + 1000 ms.
                return _lastCommandTextSet > DateTime.Now && !string.IsNullOrEmpty(_commandText);
            }
        }

        /// <summary>
        /// Determine whether the spinner should be shown based on the state of the results
        /// being sent to the server.
        /// </summary>
        public bool ShouldSpinnerBeVisible(bool commandVisible)
        {
            // Checked outside the lock; these cases hide without logging.
            if (!_enabled || !_appMonitor.IsDictationEnabled)
            {
                return false;
            }

            // Order matters: missing recognizer, missing microphone, error state and secure field
            // hide even a visible command. A command then shows even in CommandAndControl, which
            // otherwise hides.
            lock (_lock) {
                if (_recognizer == null)
                {
                    LogIfVisibleMatches(true, "Hiding due to null recoginizer");
                    return false;
                }

                if (_deviceMonitor.SelectedDevice == null || !_deviceMonitor.IsCurrentRecordingDeviceConnected())
                {
                    LogIfVisibleMatches(true, "Hiding due to no microphone");
                    return false;
                }

                var recordingStatus = _recordingState.RecordingStatus;
                if (recordingStatus == RecordingStatusType.Error || recordingStatus == RecordingStatusType.Failure)
                {
                    LogIfVisibleMatches(true, "Hiding due to eror state in reco");
                    return false;
                }

                var recordingGroup = _recordingControl.GetActiveRecordingGroup();
                if (recordingGroup == RecordingGroup.SecureField)
                {
                    LogIfVisibleMatches(true, $"Hiding due to group being set to {recordingGroup}");
                    return false;
                }

                if (commandVisible)
                {
                    LogIfVisibleMatches(false, "Showing due to command text");
                    return true;
                }

                if (recordingGroup == RecordingGroup.CommandAndControl)
                {
                    LogIfVisibleMatches(true, $"Hiding due to group being set to {recordingGroup}");
                    return false;
                }

                if (_recordingControl.GetRecognizerState() != RecognizerState.Processing)
                {
                    LogIfVisibleMatches(true, "Hiding due to reco no longer processing");
                    return false;
                }

                // No partial newer than the last final result means nothing is pending. Both
                // stamps start at DateTime.MinValue, so the spinner stays hidden before any result
                // arrives.
                if (_lastFinalResult >= _lastPartialResult)
                {
                    LogIfVisibleMatches(true, "Hiding due to receiving final text");
                    return false;
                }
            }

            // Reached only while processing with a partial newer than the last final result.
            LogIfVisibleMatches(false, "Showing due to fall through (partial dictation & processing)");
            return true;
        }

        /// <summary>
        /// Update when notified of a new async recognizer object.
        /// </summary>
        public void UpdateCommonResources(CommonResourcesBundle bundle)
        {
            // Detaches from the old recognizer before attaching the new one, so a replaced
            // recognizer no longer updates state; a null recognizer leaves it detached.
            lock (_lock) {
                if (_recognizer != null)
                {
                    _recognizer.resultFinalized -= Recognizer_ResultFinalized;
                }

                _recognizer = bundle.AsyncRecognizer;
                if (_recognizer != null)
                {
                    _recognizer.resultFinalized += Recognizer_ResultFinalized;
                }
            }
        }

        /// <summary>
        /// Handle result finalization from reco so we know to display the reco command result
        /// </summary>
        private void Recognizer_ResultFinalized(IAsyncRecognizer source, IAsyncResult result)
        {
            // Exceptions are logged and swallowed so a bad result can't escape into the
            // recognizer's event.
            try {
                // clear anything left from a previous result
                _commandText = string.Empty;

                var bestAlt = result.getBestAlternative();
                bool isEmpty = string.IsNullOrEmpty(bestAlt.text);
                bool isPartial = bestAlt.isPartial();
                // Only non-empty, non-partial results of field type GRAMMAR or TEXTSELECTION count
                // as commands.
                bool isCommand = !isEmpty && !isPartial && (bestAlt.fieldType == "GRAMMAR" ||
                                                            bestAlt.fieldType == "TEXTSELECTION");

                // Empty results update no timestamp, so spinner state stays as it was.
                if (isEmpty)
                {
                    // an empty result is probably related to silence, so move along
                    return;
                }

                if (isCommand)
                {
                    // A command also counts as a final result, ending the partial-dictation state
                    // that shows the spinner.
                    _lastFinalResult = DateTime.Now;

                    // SAFETY: TL;DR is that reco sometimes sends up `text` values that don't represent the command if the
                    // user dictation includes backspace. As a workaround, commands that are empty or contain the
                    // backspace indicator read the JSON value of `detail` to determine a better value
                    string commandText = bestAlt.text;
                    if (string.IsNullOrWhiteSpace(commandText)
                        || commandText.Contains("\r"))
                    {
                        commandText = bestAlt.detail.getValueFromJsonDetail();
                    }

                    _commandText = commandText;
                    // Stores the expiry moment that ShouldCommandBeVisible compares against the
                    // current time.
                    _lastCommandTextSet = DateTime.Now.AddMilliseconds(DisplayCommandTime);
                }
                else if (isPartial)
                {
                    // A partial newer than the last final result keeps the spinner showing while
                    // processing.
                    _lastPartialResult = DateTime.Now;
                }
                else
                {
                    // keep track of the fact that result processing didn't result in a command.
                    _lastFinalResult = DateTime.Now;
                }
            }
            catch (Exception e)
            {
                _log.Error("Spinner Error", e);
            }
        }

        /// <summary>
        /// Logs only when the reason contradicts the current Visible value, so each state change is
        /// logged once rather than on every poll.
        /// </summary>
        private void LogIfVisibleMatches(bool visibleStateToMatch, string message) {
            if (Visible == visibleStateToMatch) {
                _log.Info(message);
            }
        }

        private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);
    }
}
