using System;
using System.Linq;
using AppKit;
using ApplicationControl.Core;
using ApplicationControl.Core.Recording;
using ApplicationInterfaceLib.Core;
using Autofac;
using CoreGraphics;
using ResourceManagement;
using SelsaLia.Core;
using SelsaLia.Core.ButtonMapping;
using SelsaLia.Core.Profiles;
using SelsaLia.Core.RecognizerMonitoring;
using SelsaLia.Core.UI;
using SelsaLia.Core.UI.NativeWindow;
using SelsaLia.Core.UI.Pages.MacroEditor;
using SelsaLia.Core.UI.Pages.Mapping;
using SelsaLia.Core.UI.ViewModel.MacroEditor;
using SelsaLia.Core.UI.ViewModel.MacroEditor.Actions;
using SelsaLia.Core.UI.ViewModel.Mapping;
using SelsaLia.macOS.Lib;
using SelsaLia.Tests.EngineStandIn;
using Xamarin.Forms;
using Xunit;

namespace SelsaLia.Tests.Start
{
    /// <summary>The started program's editors and help, with alice signed in through the program's own sign-in.</summary>
    public partial class StartTests
    {
        /// <summary>Signs alice in, runs the test body and signs her out again.</summary>
        void SignedIn(Action<SpeakerServer> body)
        {
            // Resolved before signing in, so that the finally block signs out through the same
            // instance.
            var login = program.OnMain(() => AppContainer.Container.Resolve<LoginManager>());
            program.SignIn();
            try
            {
                body(program.Server);
            }
            finally
            {
                // Taken before Logout, so that the recognizer used during the body is the one
                // disposed.
                var recognizer = CommonResourceProvider.CurrentRecognizer;
                program.OnMain(() => { login.Logout(); return 0; });
                // No recognizer when the sign-in never created one.
                recognizer?.Dispose();
            }
        }

        static void PressKey(FdKey key)
        {
            // One press is a key-down followed by a key-up.
            foreach (var down in new[] { true, false })
                CGEvent.Post(new CGEvent(null, (ushort)MacKeyboard.FdKeyHexMapping[key], down), CGEventTapLocation.Session);
        }

        [Fact]
        public void T20_ANewlyMappedKeyTogglesRecordingAtOnce()
        {
            SignedIn(server =>
            {
                var recording = program.OnMain(() => AppContainer.Container.Resolve<RecordingControl>());
                // The tray's mappings page adds F9 as "press to start, press again to stop".
                program.OnMain(() =>
                {
                    App.CorePage.ViewModel.OpenMappingsCommand.Execute(null);
                    var windows = AppContainer.Container.Resolve<IWindowManager>();
                    var mappings = (MainMappingViewModel)windows.RetrieveExistingPageIfNotDisposed(typeof(MainMappingPage)).BindingContext;
                    mappings.AddMappingCommand.Execute(null);
                    var editor = (MappingViewModel)mappings.ChildWindow.BindingContext;
                    editor.TriggerDeviceType = TriggerDeviceType.Keyboard;
                    editor.TriggerKeyStrokes.Add(new VirtualKey(FdKey.F9));
                    editor.SelectedActionIndex = editor.ActionKinds.IndexOf(MappingViewModel.ActionKind.Recording);
                    editor.SelectedRecordingBehaviorIndex = 1;
                    editor.SaveCommand.Execute(null);
                    mappings.ClosePage.Execute(null);
                    return 0;
                });
                // Not recording yet, so the first press is what starts it.
                Assert.False(recording.IsCurrentlyRecording());

                PressKey(FdKey.F9);
                // The key event is handled asynchronously, so this waits instead of asserting.
                StartedProgram.WaitFor(() => recording.IsCurrentlyRecording());
                PressKey(FdKey.F9);
                StartedProgram.WaitFor(() => !recording.IsCurrentlyRecording());
            });
        }

        [Fact]
        public void T21_AnEditedCommandReplacesTheOriginal()
        {
            SignedIn(server =>
            {
                var settings = program.OnMain(() => AppContainer.Container.Resolve<UserSettingsMonitor>());
                var windows = program.OnMain(() => AppContainer.Container.Resolve<IWindowManager>());
                // Set by the ShowMacro handler whenever the manager opens an editor, for a new
                // command or a selected one.
                MacroViewModel editor = null;
                var macros = program.OnMain(() =>
                {
                    App.CorePage.ViewModel.ShowCommandsCommand.Execute(null);
                    var vm = (MainMacrosViewModel)windows.RetrieveExistingPageIfNotDisposed(typeof(MainMacrosView)).BindingContext;
                    // Subscribed before AddMacroCommand, so that the editor of the new command is
                    // caught.
                    vm.ShowMacro += (s, e) => editor = e;
                    return vm;
                });
                // The name is typed into the open editor's name field, as a user does.
                void TypeName(string name)
                {
                    var page = windows.RetrieveExistingPageIfNotDisposed(typeof(MacroView));
                    // Guards that the open editor page belongs to the editor the handler reported.
                    Assert.Same(editor, page.BindingContext);
                    page.FindByName<Entry>("NameElement").Text = name;
                }

                // The command manager adds "vitals normal", then renames it.
                var original = program.OnMain(() =>
                {
                    macros.AddMacroCommand.Execute(null);
                    TypeName("vitals normal");
                    editor.AddTextActionCommand.Execute(null);
                    ((TextSnippetViewModel)editor.Actions[0]).Text = "Vital signs are within normal limits.";
                    editor.SaveCommand.Execute(null);
                    // Single fails if no command, or more than one, has the name.
                    return settings.GetMacros().SelectMany(g => g.Macros).Single(m => m.DisplayForm == "vitals normal");
                });
                var saved = program.OnMain(() =>
                {
                    // Selected by id, which opens the saved command in the editor again.
                    macros.SelectedMacro = macros.CurrentGroup.Macros.Single(m => m.Macro.MacroID == original.MacroID);
                    TypeName("vitals stable");
                    editor.SaveCommand.Execute(null);
                    macros.CloseCommand.Execute(null);
                    // Single fails here if the rename had added a second command next to the
                    // first.
                    return settings.GetMacros().SelectMany(g => g.Macros).Single(m => m.DisplayForm.StartsWith("vitals"));
                });

                Assert.Equal("vitals stable", saved.DisplayForm);
                // Same id, so the edit replaced the original rather than copying it.
                Assert.Equal(original.MacroID, saved.MacroID);
            });
        }

        [Fact]
        public void T22_SpokenOpenHelpHandsTheHelpAddressToTheWorkspace()
        {
            SignedIn(server =>
            {
                var recording = program.OnMain(() => AppContainer.Container.Resolve<RecordingControl>());
                server.Say("open help");
                recording.ResumeRecordingForFieldGroup(RecordingGroup.All, "test");
                try
                {
                    // The help address must carry lang=en, followed by further query parameters.
                    StartedProgram.WaitFor(() => NSWorkspace.SharedWorkspace.OpenedUrls.Any(u => u.StartsWith(HelpProvider.HelpUrl + "/index.html?lang=en&")));
                }
                finally
                {
                    // Paused in finally, so that a timeout does not leave recording on for later
                    // tests.
                    recording.PauseRecording("test");
                }
            });
        }
    }
}
