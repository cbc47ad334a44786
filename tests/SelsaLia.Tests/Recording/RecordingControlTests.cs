using System.Collections.Generic;
using System.Linq;
using ApplicationControl.Core;
using ApplicationControl.Core.Recording;
using Interop.AnyModalCaptureCLR;
using ResourceManagement;
using SelsaLia.Core.DictationTarget;
using SelsaLia.Core.RecognizerMonitoring;
using Xunit;
using RecordingState = SelsaLia.Core.RecognizerMonitoring.RecordingState;

namespace SelsaLia.Tests.Recording
{
    [Collection("settings")]
    public class RecordingControlTests
    {
        [Fact]
        public void RecordingTurnsOnAndOffOnTheRecognizerAndStaysOffWhileDisabled()
        {
            var recognizer = Fake.Create<IAsyncRecognizer>(out var engine);
            // The fake recognizer answers true to resumeRecording.
            engine.Answers[nameof(IAsyncRecognizer.resumeRecording)] = args => true;
            CommonResourceProvider.Instance.SetBundle(new CommonResourcesBundle(recognizer, null, null));
            try
            {
                var results = new DictationResultManager();
                var session = new UserSessionDetails();
                var devices = new RecordingDevicesMonitor(null, session, null, null, results, Fake.Create<ICaptureFactory>(out _));
                var state = new RecordingState();
                // The control gets the same RecordingState the test listens on, so its status
                // changes are observed here.
                var control = new RecordingControl(null, devices, session, state, results);
                var changes = new List<RecordingStateChangedArgs>();
                var statuses = new List<RecordingStatusType>();
                control.RecordingStateChanged += (s, a) => changes.Add(a);
                state.RecordingStatusChanged += statuses.Add;

                control.ResumeRecordingForFieldGroup(RecordingGroup.DictationOnly, "test");
                Assert.True(control.IsCurrentlyRecording());
                Assert.Contains(engine.Calls, c => c.Name == nameof(IAsyncRecognizer.resumeRecording));
                // The DictationOnly group is sent to the recognizer as the active group
                // "dictation".
                Assert.Contains(engine.Calls, c => c.Name == "set_activeGroup" && (string)c.Args[0] == "dictation");
                Assert.Equal(RecordingGroup.DictationOnly, control.GetActiveRecordingGroup());
                Assert.True(changes.Last().NewIsRecording && changes.Last().IsRecordingChanged);
                Assert.Equal(RecordingStatusType.Recording, state.RecordingStatus);

                control.PauseRecording("test");
                Assert.False(control.IsCurrentlyRecording());
                Assert.Contains(engine.Calls, c => c.Name == nameof(IAsyncRecognizer.pauseRecording));
                Assert.False(changes.Last().NewIsRecording);
                // Exactly two status changes are expected, one for resume and one for pause, so
                // neither transition may raise twice.
                Assert.Equal(new[] { RecordingStatusType.Recording, RecordingStatusType.NotRecording }, statuses);

                control.DisableRecording("key map textbox");
                // The call log is cleared after disabling so the next check sees only calls made
                // while disabled.
                engine.Calls.Clear();
                // While disabled, a resume neither starts recording nor reaches the recognizer.
                control.ResumeRecordingForFieldGroup(RecordingGroup.All, "button");
                Assert.False(control.IsCurrentlyRecording());
                Assert.DoesNotContain(engine.Calls, c => c.Name == nameof(IAsyncRecognizer.resumeRecording));

                // Enabling with the same reason lifts the block, and a resume works again.
                control.EnableRecording("key map textbox");
                control.ResumeRecordingForFieldGroup(RecordingGroup.All, "button");
                Assert.True(control.IsCurrentlyRecording());
                Assert.Equal(RecordingStatusType.Recording, state.RecordingStatus);
            }
            finally
            {
                CommonResourceProvider.Instance.SetBundle(new CommonResourcesBundle(null, null, null));
            }
        }
    }
}
