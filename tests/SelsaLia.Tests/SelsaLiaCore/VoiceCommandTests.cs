using System.Linq;
using ApplicationControl.Core.Recording;
using Interop.AnyModalCaptureCLR;
using ResourceManagement;
using SelsaLia.Core.DictationTarget;
using SelsaLia.Core.DictationTarget.DictationResultGenerator;
using Xunit;

namespace SelsaLia.Tests.SelsaLiaCore
{
    [Collection("settings")]
    public class VoiceCommandTests
    {
        /// <summary>
        /// Builds a finalized result with a single alternative for the given field id.
        /// </summary>
        static ResultFinalizedEventArgs Result(IAsyncRecognizer recognizer, string fieldId, string text)
        {
            var result = new DictationResult();
            result.AddResultAlternative(new DictationResultAlternative { fieldId = fieldId, text = text });
            return new ResultFinalizedEventArgs(recognizer, result, RecordingGroup.All);
        }

        [Fact]
        public void RecognizedCommandRunsItsActionOnlyForItsField()
        {
            var recognizer = Fake.Create<IAsyncRecognizer>(out var engine);
            // removeField answers true so that Remove can complete.
            engine.Answers[nameof(IAsyncRecognizer.removeField)] = args => true;
            var recording = Fake.Create<IRecordingControl>(out var recordingCalls);
            var results = new DictationResultManager();
            CommonResourceProvider.Instance.SetBundle(new CommonResourcesBundle(recognizer, null, null));
            var manager = new FieldManagerGeneric(recording, results, FieldCommand.Priority.High);
            try
            {
                object heard = null;
                // The callback receives the finalized result event for the command's field.
                var command = new FieldCommand("#JSGF V1.0;\npublic <c> = show alerts;", "echo.showAlerts", r => heard = r);
                manager.Add(command);

                var added = engine.Calls.Single(c => c.Name == nameof(IAsyncRecognizer.addGrammarField) && Equals(c.Args[0], "echo.showAlerts"));
                Assert.Equal("echo.showAlerts", added.Args[0]);
                // The grammar goes to the recognizer unchanged as the third argument, and the
                // priority follows as an int.
                Assert.Equal(command.Grammar, added.Args[2]);
                var priority = engine.Calls.Single(c => c.Name == nameof(IAsyncRecognizer.setFieldPriority) && Equals(c.Args[0], "echo.showAlerts"));
                Assert.Equal((int)FieldCommand.Priority.High, priority.Args[1]);
                // Adding a field is committed through the recording control.
                Assert.Contains(recordingCalls.Calls, c => c.Name == nameof(IRecordingControl.CommitChanges));

                // The same words on another field must not fire the command, because routing is by
                // field id and not by text.
                results.FireResultFinalized(Result(recognizer, "dictation", "show alerts"));
                Assert.Null(heard);
                var spoken = Result(recognizer, "echo.showAlerts", "show alerts");
                results.FireResultFinalized(spoken);
                // The callback receives the very event args object that was fired.
                Assert.Same(spoken, heard);

                heard = null;
                manager.Remove("echo.showAlerts");
                Assert.Contains(engine.Calls, c => c.Name == nameof(IAsyncRecognizer.removeField));
                // Once the field is removed, results for its id are ignored.
                results.FireResultFinalized(Result(recognizer, "echo.showAlerts", "show alerts"));
                Assert.Null(heard);
            }
            finally
            {
                // Disposing the manager in finally keeps its field out of the recognizers of later
                // tests.
                manager.Dispose();
                CommonResourceProvider.Instance.SetBundle(new CommonResourcesBundle(null, null, null));
            }
        }
    }
}
