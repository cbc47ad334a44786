using System;
using System.Linq;
using System.Threading;
using ApplicationControl.Core;
using ApplicationControl.Core.ActivityLog;
using ApplicationControl.Core.DictationHistory;
using ApplicationControl.Core.DictationTarget;
using ApplicationControl.Core.Macros;
using ApplicationControl.Core.Recording;
using ApplicationInterfaceLib.Core.Macros;
using DesktopDictation.DictationTarget;
using ResourceManagement;
using SelsaLia.Core;
using SelsaLia.Core.DictationTarget;
using SelsaLia.Core.Macros;
using SelsaLia.Core.Profiles;
using SelsaLia.Core.RecognizerMonitoring;
using SelsaLia.Tests.Engine;
using Xunit;
using RecordingState = SelsaLia.Core.RecognizerMonitoring.RecordingState;

namespace SelsaLia.Tests.EngineStandIn
{
    /// <summary>
    /// Sign-in, recording devices, dictation and voice commands through the program's own classes
    /// on the speech-engine stand-in (stubs/AnyModalCaptureEngine, stubs/AnyModalCaptureNative).
    /// </summary>
    [Collection("settings")]
    public class EngineStandInTests
    {
        /// <summary>The program's recording and dictation pieces around one focused text field.</summary>
        sealed class Dictation : IDisposable
        {
            public readonly UserSessionDetails Session = new UserSessionDetails();
            public readonly DictationResultManager Results = new DictationResultManager();
            public readonly MemoryTextControl Field;
            public readonly IApplicationTextFieldMonitor Monitor;
            public readonly RecordingDevicesMonitor Devices;
            public readonly RecordingControl Recording;
            public readonly LoginManager Login;
            readonly FieldManagers _fields;

            public Dictation(string text)
            {
                Field = new MemoryTextControl(text);
                var processing = new DictationTextProcessing();
                var textField = ApplicationTextField.GetInstance(Field, new MemoryAppWindow(), null, null, null, null, processing);
                // Every active-app lookup answers with this one memory field, so all dictation
                // lands in it.
                Monitor = Fake.Create<IApplicationTextFieldMonitor>(out var monitorFake);
                monitorFake.Answers[nameof(IApplicationTextFieldMonitor.GetActiveApp)] = args => textField;
                var inserter = new TextFieldTextInserter(processing);
                var history = new HistoryStore();
                _fields = new FieldManagers(history, Monitor, null, null, null, null, null, processing,
                    new FieldExecutorTextField(Monitor, inserter, history, null), inserter, Results, null, null);
                Devices = new RecordingDevicesMonitor(null, Session, null, null, Results, AmccFactories.CaptureFactory);
                Recording = new RecordingControl(_fields, Devices, Session, new RecordingState(), Results);
                Login = new LoginManager(Session);
            }

            /// <summary>The next tests' sign-ins do not reach these pieces.</summary>
            public void Dispose()
            {
                Devices.DisconnectMobileAudioConsumerForShutdown();
                foreach (var subscriber in new ICommonResourceSubscriber[] { _fields, Devices, Recording })
                {
                    CommonResourceProvider.Instance.Unsubscribe(subscriber);
                }
            }

            /// <summary>Records until the result of what was said has arrived.</summary>
            public void Record(SpeakerServer server, string utterance)
            {
                var heard = new ManualResetEventSlim();
                // Subscribes before the utterance is queued and recording resumes, so a fast
                // result is not missed.
                EventHandler<ResultFinalizedEventArgs> onResult = (s, a) => heard.Set();
                Results.ResultFinalized += onResult;
                server.Say(utterance);
                Recording.ResumeRecordingForFieldGroup(RecordingGroup.All, "test");
                Assert.True(heard.Wait(TimeSpan.FromSeconds(10)));
                // Pauses once the result has arrived, so callers see recording stopped. Removing
                // the handler keeps later results from signalling this call.
                Recording.PauseRecording("test");
                Results.ResultFinalized -= onResult;
            }
        }

        [Fact]
        public void SignInNeedsTheRightPasswordAndPublishesTheSettings()
        {
            // The one setting given here must be published to CurrentUserSettings by sign-in.
            using (var server = new SpeakerServer(("DD.Key", "from the server")))
            {
                var session = new UserSessionDetails();
                var login = new LoginManager(session);

                // A wrong password throws and leaves no user signed in and no recognizer.
                Assert.Throws<UnauthorizedAccessException>(() => server.Login(login, "wrong"));
                Assert.False(session.IsUserLoggedIn);
                Assert.Null(CommonResourceProvider.CurrentRecognizer);

                server.Login(login, SpeakerServer.Password);
                Assert.True(session.IsUserLoggedIn);
                Assert.Equal(SpeakerServer.LoginName, session.ServerConnection.userName);
                Assert.Equal(SpeakerServer.SpeakerId, session.SpeakerOid.ToString());
                Assert.Equal("from the server", CommonResourceProvider.CurrentUserSettings.getProperty("DD.Key"));
                // The recognizer created at sign-in carries the signed-in speaker's id.
                Assert.Equal(SpeakerServer.SpeakerId, CommonResourceProvider.CurrentRecognizer.speakerId);
            }
        }

        [Fact]
        public void StandInMicrophoneIsListedAndRecordedFrom()
        {
            using (var server = new SpeakerServer())
            using (var dictation = new Dictation(string.Empty))
            {
                dictation.Devices.Start();
                Assert.Equal(new[] { "Stand-in microphone" }, dictation.Devices.GetAvailableRecordingDevices().Select(d => d.Name));
                Assert.Equal("Stand-in microphone", dictation.Devices.SelectedDevice.Name);
                Assert.True(dictation.Devices.IsCurrentRecordingDeviceConnected());

                // After sign-in the recording control reports the same device.
                server.Login(dictation.Login, SpeakerServer.Password);
                Assert.Equal("Stand-in microphone", dictation.Recording.GetRecordingDevice());
            }
        }

        [Fact]
        public void SpokenUtteranceIsTypedIntoTheFocusedField()
        {
            using (var server = new SpeakerServer())
            using (var dictation = new Dictation("The patient is stable."))
            {
                server.Login(dictation.Login, SpeakerServer.Password);

                dictation.Record(server, "no acute distress");

                // The spoken text follows the same spacing and capital rules as typed insertion:
                // two spaces and a capital after a sentence end.
                Assert.Equal("The patient is stable.  No acute distress", dictation.Field.Text);
                Assert.False(dictation.Recording.IsCurrentlyRecording());
            }
        }

        [Fact]
        public void SpokenCommandRunsInsteadOfBeingTyped()
        {
            // Sign-in publishes the macro group under the core macros setting.
            using (var server = new SpeakerServer((UserSettingsConstants.CoreMacrosJsonSerialization, TestMacros.SignNoteGroup)))
            using (var dictation = new Dictation("Plan:"))
            {
                // Records the built-in commands the macro runs instead of running them.
                var commands = Fake.Create<IBuiltInCommandExecutor>(out var commandCalls);
                // Created before sign-in so the published macros reach it.
                var settingsMonitor = new UserSettingsMonitor(dictation.Session, null, true);
                var commandFields = new FieldManagerMacros(dictation.Results);
                var macros = new MacroManager(commandFields, new QuietMacroActionExecutorFactory(commands), dictation.Monitor, settingsMonitor,
                    new ActivityLogCollector(), Fake.Create<IMacroAvailabilityDescription>(out _), null, new IMacroExecutionRequestor[0], new IActionExecutionRequestor[0]);
                var completed = new ManualResetEventSlim();
                macros.MacroCompleted += (s, e) => completed.Set();
                try
                {
                    server.Login(dictation.Login, SpeakerServer.Password);

                    dictation.Record(server, "Sign note");

                    Assert.True(completed.Wait(TimeSpan.FromSeconds(5)));
                    // The macro ran exactly one built-in command, NEW_PARAGRAPH. The recognized
                    // words were not typed, so the field is unchanged.
                    Assert.Equal("NEW_PARAGRAPH", commandCalls.Calls.Single(c => c.Name == nameof(IBuiltInCommandExecutor.Execute)).Args[0]);
                    Assert.Equal("Plan:", dictation.Field.Text);
                }
                finally
                {
                    // These were subscribed to the shared CommonResourceProvider and would
                    // otherwise receive later tests' sign-ins.
                    CommonResourceProvider.Instance.Unsubscribe(settingsMonitor);
                    CommonResourceProvider.Instance.Unsubscribe(commandFields);
                }
            }
        }
    }
}
