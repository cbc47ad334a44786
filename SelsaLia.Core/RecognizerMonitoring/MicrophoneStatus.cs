/*
 * Tracks microphone level and clipping for the async recognizer supplied by the common resource
 * provider, and rate-limits feedback logging for audio alerts. Each UpdateCommonResources call
 * first unhooks the previous audio source and disposes the timer. It then hooks the new source's
 * alert and level events and creates a new clipping timer. Level events are clamped to -60..0 and
 * raised only when the value changes. A clipping alert raises ClippingStateChanged(true) and
 * starts a 100 ms timer, which raises false once two seconds pass without another clipping alert.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using ApplicationControl.Core;
using Interop.AnyModalCaptureCLR;
using log4net;
using ResourceManagement;

namespace SelsaLia.Core.RecognizerMonitoring
{
    public class MicrophoneStatus : ICommonResourceSubscriber
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Minimum gap between two feedback entries of the same alert kind. The last-sent fields
        /// start at DateTime.MinValue, so the first alert of each kind always qualifies.
        /// </summary>
        private const int MAX_SEND_FEEDBACK_FREQUENCY = 60 * 1000; // one minute in milliseconds

        private IAsyncRecognizer _recognizer;
        private IAudioEventSource _audioEventSource = null;

        private float _audioLevel = 0.0f;
        /// <summary>
        /// Starts at DateTime.MinValue, so IsClipping reports false until the first clipping alert
        /// arrives.
        /// </summary>
        private DateTime _lastClippingEventTime;
        private DateTime _lastDataLossFbkTime;
        private DateTime _lastRecordingDeviceStalledFbkTime;
        private DateTime _lastExcessiveSamplingRateDeviationFbkTime;

        public delegate void AudioLevelChangedArgs(float value);

        public delegate void ClippingStateChangedArgs(bool value);

        public event AudioLevelChangedArgs AudioLevelChanged;

        public event ClippingStateChangedArgs ClippingStateChanged;

        private System.Threading.Timer _removeClippingTimer;

        public ResourceManagement.CommonResources DesiredResources => ResourceManagement.CommonResources.AsyncRecognizer;

        public MicrophoneStatus()
        {
            CommonResourceProvider.Instance.Subscribe(this);

            UpdateStatusFlags();
        }

        /// <summary>
        /// Returns yes/no for whether the device is in the recording state.
        /// </summary>
        public static bool IsRecording(IAudioEventSource audioEventSource)
        {
            return IsRecording(audioEventSource.getDeviceState());
        }

        public static bool IsRecording(int audioSource_deviceState)
        {
            // Bit value 2 of the device state marks recording. For example, state 3 gives 3 & 2 =
            // 2, so true; state 1 gives 0, so false.
            return ((audioSource_deviceState & 2) != 0);
        }

        public float GetAudioLevel()
        {
            return _audioLevel;
        }

        public bool IsClipping()
        {
            // Clipping counts as active for 2000 ms after the latest clipping alert. An alert 1.5
            // s ago still reports true; one 2.5 s ago reports false.
            return DateTime.Now.Subtract(_lastClippingEventTime).TotalMilliseconds < 2000;
        }

        private void EventConnect()
        {
            if (_audioEventSource != null)
            {
                _audioEventSource.audioAlert += audioSource_audioAlert;
                _audioEventSource.audioLevel += audioSource_audioLevel;

                _audioEventSource.requireAudioLevelEvents(100);
            }

            // The timer is created unstarted, and it is created even when there is no audio
            // source. This way it exists whenever the alert handler can call Change on it.
            _removeClippingTimer = new System.Threading.Timer(DesktopDictation.ExceptionSafeDelegates.CreateTimerCallback(removeClippingTimer_Tick));
        }
        private void EventDisconnect()
        {
            if (_removeClippingTimer != null)
            {
                // The timer is disposed before the source is unhooked, and the field is nulled, so
                // a later EventConnect always starts from a fresh timer.
                _removeClippingTimer.Dispose();
                _removeClippingTimer = null;
            }

            if (_audioEventSource != null)
            {
                _audioEventSource.audioAlert -= audioSource_audioAlert;
                _audioEventSource.audioLevel -= audioSource_audioLevel;
                _audioEventSource = null;
            }

            // With no recognizer, SendFeedback returns false until the next bundle supplies one.
            _recognizer = null;
        }

        private void audioSource_audioAlert(IAudioEventSource audioEventSource, int alert)
        {
            // Every alert code is logged, including those the switch ignores.
            _log.Info(alert);
            switch (alert)
            {
                // A lost device is only traced; it is neither rate-limited nor sent as feedback.
                case 202: Trace.WriteLine("AUDIO ALERT: RECORDING_DEVICE_LOST"); break;
                case 203:
                    // The timestamp advances only when feedback was actually sent. Suppressed or
                    // failed sends therefore do not push back the next allowed send.
                    if (SendFeedback("DATA_LOSS", _lastDataLossFbkTime))
                    {
                        _lastDataLossFbkTime = DateTime.Now;
                    }
                    break;
                case 204:
                    if (SendFeedback("RECORDING_DEVICE_STALLED", _lastRecordingDeviceStalledFbkTime))
                    {
                        _lastRecordingDeviceStalledFbkTime = DateTime.Now;
                    }
                    break;
                case 205:
                    if (SendFeedback("EXCESSIVE_SAMPLING_RATE_DEVIATION", _lastExcessiveSamplingRateDeviationFbkTime))
                    {
                        _lastExcessiveSamplingRateDeviationFbkTime = DateTime.Now;
                    }
                    break;
                case 210:
                    // A repeated clipping alert refreshes this timestamp, which extends the
                    // two-second window that the timer checks.
                    _lastClippingEventTime = DateTime.Now;

                    if (ClippingStateChanged != null)
                        ClippingStateChanged(true);

                    // Due time 0 with a 100 ms period makes the tick run at once and then every
                    // 100 ms. Each tick tests IsClipping, so false is raised at most about 100 ms
                    // after the two-second window ends.
                    _removeClippingTimer.Change(0, 100);
                    break;
                default: break;
            }
        }

        private void audioSource_audioLevel(IAudioEventSource audioEventSource, float level)
        {
            // Clamps to the -60..0 range. For example, 5 becomes 0 and -75 becomes -60.
            if (level > 0)
                level = 0;
            if (level < -60)
                level = -60;

            // Exact float comparison, so only a changed clamped value raises AudioLevelChanged.
            if (_audioLevel != level)
            {
                _audioLevel = level;
                if (AudioLevelChanged != null)
                {
                    AudioLevelChanged(level);
                }
            }
        }

        private void UpdateStatusFlags()
        {
            // If no audio source is set at this point, the level resets to 0 instead of being
            // read.
            if (_audioEventSource != null)
            {
                _audioLevel = _audioEventSource.getInputLevel();
            }
            else
            {
                _audioLevel = 0;
            }
        }

        /// <summary>
        /// Returns true only when a recognizer is present, at least a minute has passed since
        /// lastFbkTime, and AddLog did not throw. lastFbkTime is passed by value, so the caller
        /// must store the new time itself.
        /// </summary>
        private bool SendFeedback(string msg, DateTime lastFbkTime)
        {
            if (_recognizer == null)
            {
                return false;
            }

            if (DateTime.Now.Subtract(lastFbkTime).TotalMilliseconds >= MAX_SEND_FEEDBACK_FREQUENCY)
            {
                try
                {
                    ApplicationControl.Core.OfflineResultAnnotationLog.Singleton.AddLog(1, "DD.AutomatedFeedback.AudioAlert", msg);

                    // ideally AddLog would tell us whether this worked. In the meantime it's
                    // safe to assume it did.
                    return true;
                }
                catch
                {
                }
            }

            return false;
        }

        void removeClippingTimer_Tick(object state)
        {
            if (!IsClipping())
            {
                if (ClippingStateChanged != null)
                {
                    ClippingStateChanged(false);
                }

                // Once clipping has ended, the timer is stopped until the next clipping alert
                // restarts it.
                _removeClippingTimer.Change(Timeout.Infinite, Timeout.Infinite);
            }
        }

        void ICommonResourceSubscriber.UpdateCommonResources(CommonResourcesBundle bundle)
        {
            // Disconnecting first means a bundle without a recognizer leaves no handlers or timer
            // attached. It also prevents handlers from being added twice to the same source.
            EventDisconnect();

            _recognizer = bundle.AsyncRecognizer;

            if (_recognizer == null)
            {
                return;
            }

            _audioEventSource = _recognizer.getAudioEventSource();

            EventConnect();
        }
    }
}
