using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ApplicationControl.Core;
using ApplicationControl.Core.ActivityLog;
using ApplicationControl.Core.DictationTarget;
using ApplicationControl.Core.Macros;
using ApplicationControl.Core.Recording;
using ApplicationInterfaceLib.Core.Macros;
using DesktopDictation.DictationTarget;
using Interop.AnyModalCaptureCLR;
using ResourceManagement;
using SelsaLia.Core;
using SelsaLia.Core.DictationTarget;
using SelsaLia.Core.DictationTarget.DictationResultGenerator;
using SelsaLia.Core.Macros;
using Xunit;

namespace SelsaLia.Tests.Macros
{
    /// <summary>
    /// Tests in the "settings" collection run one after another because they share the static
    /// CommonResourceProvider.Instance and the user settings.
    /// </summary>
    [Collection("settings")]
    public class MacroManagerTests
    {
        [Fact]
        public void RecognizedCommandRunsItsStepsAndCompletes()
        {
            var recognizer = Fake.Create<IAsyncRecognizer>(out var engine);
            var userSettings = AmccFactories.RecognizerFactory.constructUserSettings("spk");
            // The macro group reaches the manager only through the core macros entry of the user
            // settings, which the settings monitor then hands on.
            userSettings.setProperty(UserSettingsConstants.CoreMacrosJsonSerialization, TestMacros.SignNoteGroup);
            var settingsMonitor = new UserSettingsMonitor(null, null, false);
            ((ICommonResourceSubscriber)settingsMonitor).UpdateCommonResources(new CommonResourcesBundle(null, null, userSettings));
            CommonResourceProvider.Instance.SetBundle(new CommonResourcesBundle(recognizer, null, null));
            var results = new DictationResultManager();
            var commands = Fake.Create<IBuiltInCommandExecutor>(out var commandCalls);
            try
            {
                var manager = new MacroManager(new FieldManagerMacros(results), new QuietMacroActionExecutorFactory(commands), Fake.Create<IApplicationTextFieldMonitor>(out _),
                    settingsMonitor, new ActivityLogCollector(), Fake.Create<IMacroAvailabilityDescription>(out _), null,
                    new IMacroExecutionRequestor[0], new IActionExecutionRequestor[0]);
                // MacroCompleted is awaited with a five-second limit instead of being checked
                // right after the result fires.
                var completed = new ManualResetEventSlim();
                manager.MacroCompleted += (s, e) => completed.Set();

                // The field whose grammar holds the phrase is taken from the calls on the
                // recognizer, and its id (first argument) is what a result must carry to reach the
                // macro.
                var field = engine.Calls.Single(c => c.Name == nameof(IAsyncRecognizer.addGrammarField) && ((string)c.Args[2]).Contains("sign note"));
                Assert.Contains("sign note", (string)field.Args[2]);
                var result = new DictationResult();
                result.AddResultAlternative(new DictationResultAlternative { fieldId = (string)field.Args[0], text = "sign note" });
                results.FireResultFinalized(new ResultFinalizedEventArgs(recognizer, result, RecordingGroup.All));

                Assert.True(completed.Wait(TimeSpan.FromSeconds(5)));
                var step = commandCalls.Calls.Single(c => c.Name == nameof(IBuiltInCommandExecutor.Execute));
                Assert.Equal("NEW_PARAGRAPH", step.Args[0]);
            }
            finally
            {
                // Resetting the shared bundle in finally keeps this fake recognizer out of later
                // tests in the collection.
                CommonResourceProvider.Instance.SetBundle(new CommonResourcesBundle(null, null, null));
            }
        }
    }
}
