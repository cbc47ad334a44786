using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ApplicationControl.Core;
using ApplicationControl.Core.ActivityLog;
using ApplicationControl.Core.Macros;
using ApplicationControl.Core.Recording;
using ApplicationInterfaceLib.Core;
using ApplicationInterfaceLib.Core.Macros;
using Autofac;
using DesktopDictation.DictationTarget;
using FluentValidation;
using Interop.AnyModalCaptureCLR;
using ResourceManagement;
using SelsaLia.Core;
using SelsaLia.Core.DictationTarget;
using SelsaLia.Core.DictationTarget.DictationResultGenerator;
using SelsaLia.Core.Macros;
using SelsaLia.Core.UI;
using SelsaLia.Core.UI.Pages;
using SelsaLia.Core.UI.ViewModel.MacroEditor;
using SelsaLia.Core.UI.ViewModel.MacroEditor.Actions;
using SelsaLia.Tests.Engine;
using Xunit;

namespace SelsaLia.Tests.MacroEditor
{
    [Collection("settings")]
    public class MacroEditorTests
    {
        /// <summary>
        /// A thread with its own message loop, as the view models expect of the thread that makes
        /// them: what they post back to it runs there, in order.
        /// </summary>
        class LoopThread : SynchronizationContext
        {
            private readonly BlockingCollection<(SendOrPostCallback, object)> _queue = new BlockingCollection<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state)
            {
                // After CompleteAdding, Add throws InvalidOperationException. Posts made once the
                // loop has ended are dropped.
                try { _queue.Add((d, state)); } catch (InvalidOperationException) { }
            }

            /// <summary>
            /// Runs the body as the loop's first item. Anything it posts runs after it returns;
            /// once the body ends, the queue is closed to new posts, and what is already queued
            /// still runs before the thread ends.
            /// </summary>
            public static void Run(Action body)
            {
                var loop = new LoopThread();
                Exception failure = null;
                var thread = new Thread(() =>
                {
                    SetSynchronizationContext(loop);
                    loop.Post(_ => { try { body(); } catch (Exception e) { failure = e; } finally { loop._queue.CompleteAdding(); } }, null);
                    foreach (var (d, state) in loop._queue.GetConsumingEnumerable())
                    {
                        d(state);
                    }
                });
                thread.Start();
                // A failure on the loop thread is rethrown here so that xunit sees it.
                thread.Join();
                if (failure != null)
                {
                    throw new Exception("the test failed on its UI thread", failure);
                }
            }
        }

        [Fact]
        public void CommandMadeInTheEditorIsSavedAndRuns()
        {
            LoopThread.Run(MakeSaveAndRunCommand);
        }

        private void MakeSaveAndRunCommand()
        {
            // The host's main UI thread, and the container the view models resolve from.
            if (!UiThreadUtil.IsMainUiThreadSet())
            {
                // The main UI thread is set on a thread that then ends, so the loop thread is not
                // the main UI thread.
                var main = new Thread(UiThreadUtil.SetMainUiThread);
                main.Start();
                main.Join();
            }
            var cb = new ContainerBuilder();
            // Validators from the view model assembly are resolved through their interfaces.
            cb.RegisterAssemblyTypes(typeof(MacroViewModel).Assembly).Where(t => typeof(IValidator).IsAssignableFrom(t)).AsImplementedInterfaces();
            cb.RegisterInstance(Fake.Create<IAdvancedModeIndicator>(out _)).As<IAdvancedModeIndicator>();
            cb.RegisterInstance(Fake.Create<IMouseCapture>(out _)).As<IMouseCapture>();
            AppContainer.Container = cb.Build();

            // The signed-in user, with no commands yet, and a text field in front.
            var recognizer = Fake.Create<IAsyncRecognizer>(out var engine);
            var userManager = Fake.Create<IUserManager>(out var saves);
            var session = new UserSessionDetails { LoginName = "spk" };
            // The settings belong to "spk", the same login as the session.
            CommonResourceProvider.Instance.SetBundle(new CommonResourcesBundle(recognizer, userManager, AmccFactories.RecognizerFactory.constructUserSettings("spk")));
            var control = new MemoryTextControl("");
            var keyboard = Fake.Create<IKeyboard>(out var keys);
            var field = ApplicationTextField.GetInstance(control, new MemoryAppWindow(), null, keyboard, null, null, new DictationTextProcessing());
            var monitor = Fake.Create<IApplicationTextFieldMonitor>(out var monitorFake);
            // Macro actions go to this field, so their text lands in control.
            monitorFake.Answers["GetActiveApp"] = _ => field;
            var textConversion = Fake.Create<ITextConversion>(out _);
            var settingsMonitor = new UserSettingsMonitor(session, textConversion, true);
            var results = new DictationResultManager();
            try
            {
                var manager = new MacroManager(new FieldManagerMacros(results), new QuietMacroActionExecutorFactory(null, monitor, keyboard, textConversion), monitor, settingsMonitor,
                    new ActivityLogCollector(), Fake.Create<IMacroAvailabilityDescription>(out _), null, new IMacroExecutionRequestor[0], new IActionExecutionRequestor[0]);
                var completed = new ManualResetEventSlim();
                manager.MacroCompleted += (s, e) => completed.Set();

                // The command manager opens an editor for a new command, which gets a text and a key step.
                var macros = new MainMacrosViewModel(Fake.Create<IPageFactory>(out _), settingsMonitor, session, null, null, null, Fake.Create<IMouseCapture>(out _));
                MacroViewModel editor = null;
                macros.ShowMacro += (s, vm) => editor = vm;
                // ShowMacro is raised during Execute; editor is used right after.
                macros.AddMacroCommand.Execute(null);
                editor.Name = "sign off";
                // Off the main UI thread the steps list takes its changes through that thread.
                editor.AddTextActionCommand.Execute(null);
                // The step arrives through another thread, so wait up to 5 seconds for it.
                Assert.True(SpinWait.SpinUntil(() => editor.Actions.Count == 1, 5000));
                ((TextSnippetViewModel)editor.Actions[0]).Text = "Kind regards";
                editor.AddKeyPressActionCommand.Execute(null);
                Assert.True(SpinWait.SpinUntil(() => editor.Actions.Count == 2, 5000));
                ((KeyPressViewModel)editor.Actions[1]).KeyMappingKeys = "Return";
                editor.SaveCommand.Execute(null);

                // One group holding one command, and that group is the editor's current group.
                var saved = settingsMonitor.GetMacros().Single().Macros.Single();
                Assert.Equal("sign off", saved.DisplayForm);
                Assert.Equal(macros.CurrentGroup.DisplayForm, settingsMonitor.GetMacros().Single().DisplayForm);

                // Spoken, the saved command types its text and presses its key.
                var grammar = engine.Calls.Last(c => c.Name == nameof(IAsyncRecognizer.addGrammarField));
                Assert.Contains("sign off", (string)grammar.Args[2]);
                var result = new DictationResult();
                result.AddResultAlternative(new DictationResultAlternative { fieldId = (string)grammar.Args[0], text = "sign off" });
                results.FireResultFinalized(new ResultFinalizedEventArgs(recognizer, result, RecordingGroup.All));

                Assert.True(completed.Wait(TimeSpan.FromSeconds(5)));
                Assert.Contains("Kind regards", control.Text);
                // Only one SendKeys call takes a key list, and that list holds just Return.
                var sent = keys.Calls.Single(c => c.Name == nameof(IKeyboard.SendKeys) && c.Args[0] is List<FdKey>);
                Assert.Equal(new List<FdKey> { FdKey.Return }, sent.Args[0]);
            }
            finally
            {
                // Unsubscribe first so the bundle reset below does not reach this monitor.
                CommonResourceProvider.Instance.Unsubscribe(settingsMonitor);
                CommonResourceProvider.Instance.SetBundle(new CommonResourcesBundle(null, null, null));
            }
        }
    }
}
