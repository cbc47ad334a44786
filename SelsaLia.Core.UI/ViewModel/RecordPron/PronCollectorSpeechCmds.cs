/*
 * Collects one spoken pronunciation for a written word through the shared asynchronous recognizer.
 * Connect pauses recording, registers a uniquely named pronunciation field and hooks recognizer
 * events, and Disconnect undoes those steps. A finalized result for its own field supplies the
 * pronunciation. A timer that starts when the recognizer begins settling reports null if no result
 * comes first. The _eventFired flag lets the first of these win, PronCollected is raised on the UI
 * thread, and the collector then disconnects itself.
 */
using System;
using System.Reflection;
using System.Timers;
using ApplicationControl.Core;
using ApplicationControl.Core.Recording;
using SelsaLia.Core.RecognizerMonitoring;
using Interop.AnyModalCaptureCLR;
using log4net;
using ResourceManagement;
using WelreVan.Common;
using ApplicationControl.Core.Extensions;

namespace SelsaLia.Core.UI.ViewModel.RecordPron
{
    public class PronCollectorSpeechCmds : ICommonResourceSubscriber
    {
        private static readonly ILog _log = LogManager.GetLogger(
                MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Every FieldId starts with this prefix, which is what IsPronunciationField tests for.
        /// </summary>
        private const string PronFieldNamePrefix = "DesktopDictation.PronCollector";

        private readonly RecordingControl _recordingControl;
        private IAsyncRecognizer _recognizer;
        private readonly Timer _timer = new Timer();
        /// <summary>
        /// Milliseconds the timer waits after settling begins before reporting no pronunciation, so
        /// 6000 gives six seconds.
        /// </summary>
        private int TIMER_INTERVAL = 6000;
        /// <summary>
        /// Set once a result or timeout has been reported and cleared only by a successful Connect,
        /// so each connection reports at most one pronunciation.
        /// </summary>
        private bool _eventFired;

        public event EventHandler<EventArgs<string>> PronCollected;

        private void OnPronCollected(string pron)
        {
            // Both the timer thread and recognizer callbacks can reach this point; once the flag
            // is set, later calls return at once.
            if (_eventFired) return;

            _eventFired = true;
            // The handler runs later on the UI thread, while Disconnect below runs at once on the
            // calling thread.
            UiThreadUtil.BeginInvoke(() =>
            {
                PronCollected?.Invoke(this, new EventArgs<string>(pron));
            });

            Disconnect();
        }

        public string WrittenForm { get; set; }
        public CommonResources DesiredResources => CommonResources.Recognizer;
        public string FieldId { get; }


        public PronCollectorSpeechCmds(string writtenForm, RecordingControl recordingControl)
        {
            WrittenForm = writtenForm;
            _recordingControl = recordingControl;
            _timer.Interval = TIMER_INTERVAL;
            _timer.Elapsed += timerTick;
            // The unique suffix keeps the fields of several collectors apart in the recognizer.
            FieldId = PronFieldNamePrefix + Util.GetNextUniqueFieldId();
            // The recognizer arrives through UpdateCommonResources; until it does, Connect returns
            // false.
            CommonResourceProvider.Instance.Subscribe(this);
        }

        public static bool IsPronunciationField(string fieldId)
        {
            var isPronField = false;
            if (!string.IsNullOrEmpty(fieldId))
            {
                // A FieldId built by the constructor matches here. Null or empty input returns
                // false without calling StartsWith.
                isPronField = fieldId.StartsWith(PronFieldNamePrefix, System.StringComparison.CurrentCulture);
            }
            return isPronField;
        }

        public bool Connect()
        {
            try
            {
                if (_recognizer == null) return false;

                _log.Info("Pron collector connecting");
                _recordingControl.RecordingStateChangeError += RecordingControl_RecordingStateChangeError;
                // Recording is paused and the field is added and committed before the result
                // handlers are attached.
                _recordingControl.PauseRecording("Pron collector connecting");
                AddPronunciationField();
                _recognizer.resultFinalized += ResultFinalized;
                _recognizer.recognizerStateChanged += recognizerStateChanged;
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                return false;
            }
            // Reached only when every step succeeded, which re-arms OnPronCollected for a new
            // result.
            _eventFired = false;
            return true;
        }

        public void Disconnect()
        {
            try
            {
                _log.Info("");
                _recordingControl.RecordingStateChangeError -= RecordingControl_RecordingStateChangeError;
                // Without a recognizer only the recording handler is detached, and the timer and
                // field are left as they are.
                if (_recognizer == null) return;

                _recognizer.resultFinalized -= ResultFinalized;
                _recognizer.recognizerStateChanged -= recognizerStateChanged;
                _timer.Stop();
                RemovePronunciationField();
                _recordingControl.PauseRecording("Pron collector disconnecting");

            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }

        private void RecordingControl_RecordingStateChangeError(object sender, EventArgs args)
        {
        }

        private void AddPronunciationField()
        {
            _log.Info("fieldId=" + FieldId + " writtenForm=" + WrittenForm);
            _recognizer.addPronunciationField(FieldId, true, WrittenForm);
            _recordingControl.CommitChanges();
        }

        private void RemovePronunciationField()
        {
            _recognizer.removeField(FieldId);
            _recordingControl.CommitChanges();

            _log.Info("fieldId=" + FieldId);
        }

        private void recognizerStateChanged(IAsyncRecognizer rec, int newState, int oldState)
        {
            // Only the Stable-to-Settling transition starts the countdown. A running timer is not
            // restarted, so repeated transitions do not extend the wait.
            if (oldState == (int)RecognizerState.Stable && newState == (int)RecognizerState.Settling)
            {
                if (!_timer.Enabled)
                    _timer.Start();
            }
        }

        private void timerTick(object sender, EventArgs e)
        {
            // Stopped first because a System.Timers.Timer repeats by default. The timeout reports
            // null as the pronunciation.
            _timer.Stop();
            if (_eventFired) return;
            try
            {
                OnPronCollected(null);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
            finally
            {
                // Runs whenever the timeout is reported, including when that report throws.
                _recognizer.continueRecognition();
            }
        }

        private void ResultFinalized(IAsyncRecognizer rec, Interop.AnyModalCaptureCLR.IAsyncResult result)
        {
            var best = result.getBestAlternative();

            // Results for other fields return here, before the try, so this handler does not
            // resume recognition for them.
            if (best.fieldId != FieldId) return;

            try
            {
                // The insts value from the JSON detail is what gets reported as the pronunciation.
                var instances = best.detail.getStringValueFromJsonDetail("insts");

                _log.Info("text=" + best.text + " detail=" + instances);

                // An empty value leaves the timer running so the timeout can still report; the
                // finally block still resumes recognition.
                if (string.IsNullOrEmpty(instances))
                    return;

                _timer.Stop();
                OnPronCollected(instances);

            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
            finally
            {
                _recognizer.continueRecognition();
            }
        }

        void ICommonResourceSubscriber.UpdateCommonResources(CommonResourcesBundle bundle)
        {
            // A replaced bundle first detaches from the old recognizer. The new one is only
            // stored, so Connect must be called again to use it.
            if (_recognizer != null)
                Disconnect();

            _recognizer = bundle.AsyncRecognizer;
        }
    }
}
