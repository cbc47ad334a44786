using System;
using System.Collections.Generic;
using System.Reflection;
using ApplicationControl.Core;
using ApplicationControl.Core.Macros;
using ApplicationControl.Core.Recording;
using Interop.AnyModalCaptureCLR;
using log4net;
using ResourceManagement;

namespace SelsaLia.Core.RecognizerMonitoring
{
    /// <summary>
    /// Defers a command until the recognizer has processed the audio up to the moment the command
    /// was given. When the source asks for a marker, one is placed in the audio; when the recognizer
    /// reaches it, the source is told to run the command. Without a recognizer or while not
    /// recording, no audio is pending and the source is told at once.
    /// </summary>
    public class AudioMarkerManager : ICommonResourceSubscriber
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IAudioMarkerUtilizer _sourceClass;
        private readonly IRecordingControl _recordingControl;
        private readonly object _lock = new object();
        private readonly Dictionary<string, MacroExecutionDetails> _pendingMarkers = new Dictionary<string, MacroExecutionDetails>();
        private IAsyncRecognizer _recognizer;

        /// <summary>
        /// Only recognizer changes are of interest.
        /// </summary>
        public CommonResources DesiredResources => CommonResources.AsyncRecognizer;

        public AudioMarkerManager(IAudioMarkerUtilizer sourceClass, IRecordingControl recordingControl)
        {
            _sourceClass = sourceClass;
            _recordingControl = recordingControl;

            _sourceClass.AudioMarkerRequested += SourceClass_AudioMarkerRequested;
            CommonResourceProvider.Instance.Subscribe(this);
        }

        void ICommonResourceSubscriber.UpdateCommonResources(CommonResourcesBundle bundle)
        {
            List<MacroExecutionDetails> orphaned;
            lock (_lock)
            {
                // The same recognizer keeps its pending markers and its handler. A settings-only
                // update is one such case.
                if (bundle.AsyncRecognizer == _recognizer)
                {
                    return;
                }
                if (_recognizer != null)
                {
                    // This is unhooked so the old recognizer's late marker events are not handled.
                    _recognizer.audioMarkerReached -= Recognizer_AudioMarkerReached;
                }
                _recognizer = bundle.AsyncRecognizer;
                if (_recognizer != null)
                {
                    _recognizer.audioMarkerReached += Recognizer_AudioMarkerReached;
                }

                // Markers placed in the old recognizer's audio will never be reached.
                orphaned = new List<MacroExecutionDetails>(_pendingMarkers.Values);
                _pendingMarkers.Clear();
            }

            // Orphaned commands run now rather than never. This happens outside the lock, so a
            // slow source does not hold up marker events.
            orphaned.ForEach(NotifySource);
        }

        private void SourceClass_AudioMarkerRequested(MacroExecutionDetails macroExecutionDetails)
        {
            IAsyncRecognizer recognizer;
            lock (_lock)
            {
                // The recognizer is read under the lock and then used outside it.
                recognizer = _recognizer;
            }

            if (recognizer == null || !_recordingControl.IsCurrentlyRecording())
            {
                NotifySource(macroExecutionDetails);
                return;
            }

            // A GUID per request, so marker ids never collide.
            var markerId = Guid.NewGuid().ToString();
            lock (_lock)
            {
                // The entry is stored before the marker is added, so a marker reached at once is
                // still found.
                _pendingMarkers[markerId] = macroExecutionDetails;
            }

            try
            {
                _log.Info($"markerId={markerId} command={macroExecutionDetails?.CommandName}");
                recognizer.addAudioMarker(markerId);
            }
            catch (Exception ex)
            {
                // The entry is removed and the source told, so the command runs even though no
                // marker was placed.
                _log.Error($"failed to add markerId={markerId}", ex);
                lock (_lock)
                {
                    _pendingMarkers.Remove(markerId);
                }
                NotifySource(macroExecutionDetails);
            }
        }

        private void Recognizer_AudioMarkerReached(IAsyncRecognizer source, string markerId)
        {
            MacroExecutionDetails macroExecutionDetails;
            lock (_lock)
            {
                // Unknown ids are ignored. These are markers already handled or cleared by a
                // recognizer change. Lookup and removal share one lock, so each command is handed
                // to the source once.
                if (!_pendingMarkers.TryGetValue(markerId, out macroExecutionDetails))
                {
                    return;
                }
                _pendingMarkers.Remove(markerId);
            }

            NotifySource(macroExecutionDetails);
        }

        /// <summary>
        /// Errors from the source are logged and swallowed. They never reach the recognizer's event
        /// or the resource provider.
        /// </summary>
        private void NotifySource(MacroExecutionDetails macroExecutionDetails)
        {
            try
            {
                _sourceClass.AudioMarkerReached(macroExecutionDetails);
            }
            catch (Exception ex)
            {
                _log.Error("audio marker handling failed", ex);
            }
        }
    }
}
