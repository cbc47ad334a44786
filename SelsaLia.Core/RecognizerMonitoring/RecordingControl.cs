using System;
using System.Collections.Generic;
using System.Reflection;
using ApplicationControl.Core;
using ApplicationControl.Core.Extensions;
using ApplicationControl.Core.Recording;
using Interop.AnyModalCaptureCLR;
using log4net;
using ResourceManagement;
using SelsaLia.Core.DictationTarget;

namespace SelsaLia.Core.RecognizerMonitoring
{
    /// <summary>
    /// Starts and stops recording on the signed-in user's recognizer and keeps the recording group
    /// (which fields the recognizer listens to). Recording can be disabled for a reason (a key
    /// capture box has focus, ...); it cannot start again until every reason is enabled again.
    /// Each change is shown in the RecordingState (Recording, NotRecording, Failure). Finalized
    /// results go to the DictationResultManager with the group that was in force when their audio
    /// began.
    /// </summary>
    public class RecordingControl : IRecordingControl, ICommonResourceSubscriber
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// How many group changes are kept to find the group of a result's audio.
        /// </summary>
        private const int GroupChangeHistorySize = 20;

        private readonly object _lock = new object();
        private readonly FieldManagers _fieldManagers;
        private readonly RecordingDevicesMonitor _devicesMonitor;
        private readonly UserSessionDetails _sessionDetails;
        private readonly RecordingState _recordingState;
        private readonly DictationResultManager _dictationResultManager;

        private readonly HashSet<string> _disableReasons = new HashSet<string>();
        /// <summary>
        /// Once 20 changes are held, the oldest drops out.
        /// </summary>
        private readonly RollingList<RecordingGroupChange> _groupChanges = new RollingList<RecordingGroupChange>(GroupChangeHistorySize);

        private IAsyncRecognizer _recognizer;
        private bool _isRecording;
        private RecordingGroup _activeGroup = RecordingGroup.All;
        private RecordingGroup? _formerGroup;
        private RecordingGroup? _forcedGroup;
        private RecordingGroup _groupBeforeForce = RecordingGroup.All;

        public event EventHandler ReportRecognizerDownloadProgress;
        public event EventHandler ShowMicConfigWindow;
        public event EventHandler RecordingStateChangeError;
        public event EventHandler<RecordingStateChangedArgs> RecordingStateChanged;
        public event EventHandler<RecordingGroupChangedArgs> RecordingGroupChanged;

        public CommonResources DesiredResources => CommonResources.AsyncRecognizer;

        public RecordingControl(FieldManagers fieldManagers, RecordingDevicesMonitor devicesMonitor, UserSessionDetails sessionDetails,
            RecordingState recordingState, DictationResultManager dictationResultManager)
        {
            _fieldManagers = fieldManagers;
            _devicesMonitor = devicesMonitor;
            _sessionDetails = sessionDetails;
            _recordingState = recordingState;
            _dictationResultManager = dictationResultManager;

            // Starts the history with the initial group All, so a result always has a group to go
            // by.
            _groupChanges.Add(new RecordingGroupChange(_activeGroup));

            CommonResourceProvider.Instance.Subscribe(this);
        }

        public void UpdateCommonResources(CommonResourcesBundle bundle)
        {
            IAsyncRecognizer recognizer;
            lock (_lock)
            {
                if (_recognizer != null)
                {
                    // Detached under the lock, so results from a replaced recognizer stop reaching
                    // the DictationResultManager.
                    _recognizer.resultFinalized -= Recognizer_ResultFinalized;
                }

                _recognizer = bundle.AsyncRecognizer;
                recognizer = _recognizer;
                if (recognizer != null)
                {
                    recognizer.resultFinalized += Recognizer_ResultFinalized;
                    // A new recognizer gets the group already active here, including one set while
                    // there was no recognizer.
                    recognizer.activeGroup = _activeGroup.ToRecognizerFieldGroup();
                }
            }

            // A new recognizer starts paused, and without a recognizer nothing records.
            SetIsRecording(false);
        }

        public void CommitChanges()
        {
            _recognizer?.commitChanges();
        }

        public void EnableRecording(string reason)
        {
            lock (_lock)
            {
                // Removing a reason that was never added does nothing. Enabling does not resume;
                // ResumeRecordingForFieldGroup has to be called again.
                _disableReasons.Remove(reason);
            }
            _log.Info($"recording enabled: {reason}");
        }

        public void DisableRecording(string reason)
        {
            lock (_lock)
            {
                // A set: disabling twice for the same reason needs only one EnableRecording.
                _disableReasons.Add(reason);
            }
            _log.Info($"recording disabled: {reason}");
            // Without force, this pauses only when recording is on.
            PauseRecording(reason);
        }

        public bool IsCurrentlyRecording()
        {
            return _isRecording;
        }

        /// <summary>
        /// Stops recording. Without force nothing is asked of the recognizer when it is not
        /// recording.
        /// </summary>
        public void PauseRecording(string reason, bool force = false)
        {
            var recognizer = _recognizer;
            if (recognizer == null || (!_isRecording && !force))
            {
                return;
            }

            _log.Info($"pausing recording: {reason}");
            try
            {
                recognizer.pauseRecording();
            }
            catch (Exception e)
            {
                _log.Error($"pausing recording failed: {reason}", e);
                // After a failed pause, _isRecording keeps its value while the status shows
                // Failure.
                HandleRecordingStateChangeError();
                return;
            }
            SetIsRecording(false);
        }

        public void ResumeRecordingForFieldGroup(RecordingGroup fieldGroup, string reason)
        {
            var recognizer = _recognizer;
            lock (_lock)
            {
                // Any remaining reason blocks resuming. No error state is set, only a log line.
                if (_disableReasons.Count > 0)
                {
                    _log.Info($"not recording ({reason}), recording is disabled by: {string.Join(", ", _disableReasons)}");
                    return;
                }
            }

            if (recognizer == null)
            {
                _log.Warn($"cannot record ({reason}) without a recognizer");
                HandleRecordingStateChangeError();
                return;
            }

            // The group is set before resuming, so recording starts in it. The result is not
            // checked: with another group forced, recording resumes in the forced group.
            SetRecordingGroup(fieldGroup);
            _log.Info($"resuming recording for {fieldGroup}: {reason}");
            bool resumed;
            try
            {
                resumed = recognizer.resumeRecording();
            }
            catch (Exception e)
            {
                _log.Error($"resuming recording failed: {reason}", e);
                // An exception is treated the same as a false return from resumeRecording.
                resumed = false;
            }

            if (!resumed)
            {
                HandleRecordingStateChangeError();
                return;
            }
            SetIsRecording(true);
        }

        /// <summary>
        /// Stops recording when it records into this group, otherwise records into it.
        /// </summary>
        public void ToggleRecordingForFieldGroup(RecordingGroup fieldGroup, string reason)
        {
            // Recording in another group, or paused in this one, leads to resuming in this group.
            if (_isRecording && _activeGroup == fieldGroup)
            {
                PauseRecording(reason);
            }
            else
            {
                ResumeRecordingForFieldGroup(fieldGroup, reason);
            }
        }

        public void RestoreFormerGroup(string reason)
        {
            // Every group change sets _formerGroup, so restoring switches between the last two
            // groups. E.g. All to X then restore gives All, and restoring again gives X.
            if (_formerGroup.HasValue)
            {
                _log.Info($"restoring {_formerGroup.Value}: {reason}");
                SetRecordingGroup(_formerGroup.Value);
            }
        }

        /// <summary>
        /// Only the forced group can be set until the restriction is cleared.
        /// </summary>
        public void ForceRecordingGroupTo(RecordingGroup fieldGroup)
        {
            lock (_lock)
            {
                // Only the first force stores the return group; forcing again while forced keeps
                // the group from before the first one.
                if (!_forcedGroup.HasValue)
                {
                    _groupBeforeForce = _activeGroup;
                }
                // Cleared so SetRecordingGroup accepts the new group even while a different one is
                // forced.
                _forcedGroup = null;
            }
            SetRecordingGroup(fieldGroup);
            // Set only after the change, so from here on only this group is accepted.
            _forcedGroup = fieldGroup;
        }

        /// <summary>
        /// Clears the restriction only when it is the expected one, and goes back to the group that
        /// was in force before it.
        /// </summary>
        public void ClearRecordingGroupRestriction(RecordingGroup expectedGroupThatWasForced)
        {
            // With nothing forced, null never equals the group, so this returns without change.
            if (_forcedGroup != expectedGroupThatWasForced)
            {
                return;
            }

            // Cleared before the change, otherwise the return group would be refused as not the
            // forced one.
            _forcedGroup = null;
            SetRecordingGroup(_groupBeforeForce);
        }

        public string GetRecordingDevice()
        {
            return _recognizer?.getAudioEventSource()?.getDeviceName();
        }

        public string GetPlaybackDevice()
        {
            return _recognizer?.getAudioEventSource()?.playbackDevice;
        }

        public RecordingGroup GetActiveRecordingGroup()
        {
            return _activeGroup;
        }

        /// <summary>
        /// False when another group is forced.
        /// </summary>
        public bool SetRecordingGroup(RecordingGroup recordingGroup)
        {
            RecordingGroupChangedArgs args;
            lock (_lock)
            {
                // Setting the forced group itself is still allowed.
                if (_forcedGroup.HasValue && _forcedGroup.Value != recordingGroup)
                {
                    _log.Info($"{recordingGroup} not set, the group is forced to {_forcedGroup.Value}");
                    return false;
                }

                // An unchanged group adds no history entry and raises no event, but counts as
                // success.
                if (_activeGroup == recordingGroup)
                {
                    return true;
                }

                args = new RecordingGroupChangedArgs(_activeGroup, recordingGroup);
                _formerGroup = _activeGroup;
                _activeGroup = recordingGroup;
                // Each real change is recorded, so results can be matched to the group in force
                // when their audio began.
                _groupChanges.Add(new RecordingGroupChange(recordingGroup));
                if (_recognizer != null)
                {
                    _recognizer.activeGroup = recordingGroup.ToRecognizerFieldGroup();
                }
            }

            // Logged and raised without the lock held.
            _log.Info(args.ToString());
            RecordingGroupChanged?.Invoke(this, args);
            return true;
        }

        public RecognizerState GetRecognizerState()
        {
            var recognizer = _recognizer;
            if (recognizer == null)
            {
                return RecognizerState.noRecognizer;
            }

            // A recognizer with an empty or null session id counts as having no session.
            if (string.IsNullOrEmpty(recognizer.currentSessionId))
            {
                return RecognizerState.noSession;
            }

            return _isRecording ? RecognizerState.processing : RecognizerState.idle;
        }

        /// <summary>
        /// Whether the recognizer recognizes in the cloud, i.e. it was built with a cloud
        /// connection (its connection detail names one). A null recognizer means the current one.
        /// </summary>
        public bool IsCloudRecognizer(IAsyncRecognizer recognizer)
        {
            recognizer = recognizer ?? _recognizer;
            // Cloud means only that the connection detail is not empty.
            var isCloud = recognizer != null && !string.IsNullOrEmpty(recognizer.connectionDetailJson);
            _log.Info($"cloud recognizer: {isCloud}");
            return isCloud;
        }

        public bool IsRecognizerConnected()
        {
            return _recognizer != null && _sessionDetails.IsUserLoggedIn;
        }

        /// <summary>
        /// Tells the listeners that recording could not change state and, when the recording device
        /// is missing, asks for the microphone setup.
        /// </summary>
        public void HandleRecordingStateChangeError()
        {
            _log.Warn("recording state could not be changed");
            _recordingState.RecordingStatus = RecordingStatusType.Failure;
            RecordingStateChangeError?.Invoke(this, System.EventArgs.Empty);

            // The microphone setup is asked for only when no device is selected or the selected
            // one is not in the available list.
            if (_devicesMonitor.SelectedDevice == null || !_devicesMonitor.IsCurrentRecordingDeviceConnected())
            {
                ShowMicConfigWindow?.Invoke(this, System.EventArgs.Empty);
            }
        }

        private void SetIsRecording(bool isRecording)
        {
            bool former;
            lock (_lock)
            {
                former = _isRecording;
                _isRecording = isRecording;
            }

            // Status and event follow every call, also when the value did not change; the event
            // args then hold two equal values.
            _recordingState.RecordingStatus = isRecording ? RecordingStatusType.Recording : RecordingStatusType.NotRecording;

            RecordingStateChanged?.Invoke(this, new RecordingStateChangedArgs(former, isRecording));
        }

        private void Recognizer_ResultFinalized(IAsyncRecognizer source, Interop.AnyModalCaptureCLR.IAsyncResult result)
        {
            try
            {
                ResultFinalizedEventArgs args;
                lock (_lock)
                {
                    // Built under the lock, so no group change is added while the args are made
                    // from the history.
                    args = new ResultFinalizedEventArgs(source, result, _groupChanges);
                }
                _dictationResultManager.FireResultFinalized(args);
            }
            catch (Exception e)
            {
                // Errors in result handling are logged and do not reach the recognizer's event.
                _log.Error("handling a finalized result failed", e);
            }
        }
    }
}
