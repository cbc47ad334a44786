using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using AppKit;
using ApplicationControl.Core;
using ApplicationControl.Core.ActivityLog;
using ApplicationControl.Core.Recording;
using ApplicationInterfaceLib.Core;
using Autofac;
using CoreGraphics;
using ResourceManagement;
using SelsaLia.Core;
using SelsaLia.Core.ButtonMapping;
using SelsaLia.Core.ButtonMapping.Triggers;
using SelsaLia.Core.UI;
using SelsaLia.Core.UI.Element;
using SelsaLia.Core.UI.ViewModel;
using SelsaLia.Tests.EngineStandIn;
using SelsaLia.macOS.UI.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;
using Xunit;

namespace SelsaLia.Tests.Start
{
    /// <summary>
    /// The started program's tests for a user: alice (with the command "patient reviewed") on the
    /// program's profile server, signing in and out through the pill.
    /// </summary>
    public partial class StartTests
    {
        // A command of its own: command managers of other tests in this process may still listen for "sign note".
        internal const string Command = "patient reviewed";

        /// <summary>
        /// Resolved on the main thread on each access.
        /// </summary>
        IRecordingControl Mic => program.OnMain(() => AppContainer.Container.Resolve<IRecordingControl>());

        /// <summary>Signs in from the pill's tray; posted, because a refused sign-in shows a modal dialog.</summary>
        void SignIn(string password)
        {
            NSApplication.SharedApplication.BeginInvokeOnMainThread(() =>
            {
                // The tray is opened first, so that its entries can be filled.
                Pill.FindByName<TrayOpenButton>("downArrow").SendClicked();
                Pill.FindByName<TrayEntry>("usernameEntry").Text = SpeakerServer.LoginName;
                Pill.FindByName<TrayEntry>("passwordEntry").Text = password;
                // Completing the password entry starts the sign-in, after both fields are set.
                Pill.FindByName<TrayEntry>("passwordEntry").SendCompleted();
            });
        }

        void SignOut()
        {
            // The native button is clicked, so that the renderer's click path is what runs.
            program.OnMain(() => { Native<NSButton>(Pill.FindByName<Xamarin.Forms.Button>("signOutButton")).PerformClick(null); return 0; });
            StartedProgram.WaitFor(() => !Pill.IsLoggedIn && Pill.ViewModel.DisplayText == PillSharedData.DISPLAY_PLEASESIGNIN);
        }

        /// <summary>
        /// The first view of type T in the renderer's tree, the root included; throws when there is
        /// none.
        /// </summary>
        static T Native<T>(VisualElement element) where T : NSView => Views(Platform.GetRenderer(element).NativeView).OfType<T>().First();

        /// <summary>
        /// Pre-order: the view itself, then each subview's tree in turn.
        /// </summary>
        static IEnumerable<NSView> Views(NSView view) => new[] { view }.Concat(view.Subviews.SelectMany(Views));

        /// <summary>A click in the middle of the view, delivered by its window.</summary>
        static void Click(NSView view)
        {
            // The center in the view's own coordinates; each frame origin up the superview chain
            // is added. A 100×20 view at (10,30) inside a superview at (0,50) gives (60,90).
            var point = new CGPoint(view.Frame.Width / 2, view.Frame.Height / 2);
            for (var v = view; v != null; v = v.Superview)
                point = new CGPoint(point.X + v.Frame.X, point.Y + v.Frame.Y);
            // A mouse-down and a mouse-up with a click count of 1 make one click.
            foreach (var type in new[] { NSEventType.LeftMouseDown, NSEventType.LeftMouseUp })
                view.Window.SendEvent(NSEvent.MouseEvent(type, point, 0, 0, view.Window.WindowNumber, null, 0, 1, 1));
        }

        /// <summary>
        /// Null when no visible window has that title; this does not wait.
        /// </summary>
        NSWindow WindowTitled(string title) => program.OnMain(() => NSApplication.SharedApplication.Windows.LastOrDefault(w => w.IsVisible && w.Title == title));

        [Fact]
        public void T15_AWrongPasswordShowsTheErrorDialogWhoseOkClosesIt()
        {
            SignIn("wrong");

            StartedProgram.WaitFor(() => program.OnMain(() => NSApplication.SharedApplication.ModalWindow) != null);
            var dialog = program.OnMain(() => NSApplication.SharedApplication.ModalWindow);
            Assert.Contains(Localization.Get("Login.FailedAuthentication"), program.OnMain(() => Views(dialog.ContentView).OfType<NSTextField>().Select(t => t.StringValue).ToList()));
            // Only the OK button whose container is visible; the dialog may hold hidden ones.
            program.OnMain(() => { Views(dialog.ContentView).OfType<NSButton>().Single(b => !b.Superview.Hidden && b.Title == Localization.Get("Common.Ok")).PerformClick(null); return 0; });

            // Both the modal session ended and the dialog hidden.
            StartedProgram.WaitFor(() => program.OnMain(() => NSApplication.SharedApplication.ModalWindow == null && !dialog.IsVisible));
            Assert.False(Pill.IsLoggedIn);
            Assert.Equal(PillSharedData.DISPLAY_PLEASESIGNIN, Pill.ViewModel.DisplayText);
        }

        [Fact]
        public void T16_ASignedInClickOnTheMicButtonTurnsRecordingOnAndOff()
        {
            SignIn(SpeakerServer.Password);
            StartedProgram.WaitFor(() => Pill.IsLoggedIn);
            var mic = program.OnMain(() => Platform.GetRenderer(Pill.FindByName<MicButton>("micButton")).NativeView);

            program.OnMain(() => { Click(mic); return 0; });
            // Asserted without waiting: the click is handled during the OnMain call.
            Assert.True(Mic.IsCurrentlyRecording());
            program.OnMain(() => { Click(mic); return 0; });
            Assert.False(Mic.IsCurrentlyRecording());
        }

        [Fact]
        public void T17_TheActivityLogListsACommandRunBeforeItWasOpened()
        {
            var ran = Localization.GetFormat("ActivityLog.Log.Command.NameHeader", Command);
            var mic = program.OnMain(() => Platform.GetRenderer(Pill.FindByName<MicButton>("micButton")).NativeView);
            // Recording on, so that the command is heard.
            program.OnMain(() => { Click(mic); return 0; });
            program.Server.Say(Command);
            // The command is in the collector before the log window opens, which is what the test
            // is about.
            StartedProgram.WaitFor(() => program.OnMain(() => ((ActivityLogCollector)AppContainer.Container.Resolve<IActivityLogCollector>()).GetText()).Contains(ran));
            program.OnMain(() => { AppContainer.Container.Resolve<TrayHelpMenuPageViewModel>().OpenActivityLog.Execute(null); return 0; });

            NSWindow log = null;
            // Found by its text view, not by a title.
            StartedProgram.WaitFor(() => (log = program.OnMain(() => NSApplication.SharedApplication.Windows.LastOrDefault(w => w.IsVisible && Views(w.ContentView).OfType<ActivityLogTextRenderer.ActivityLogNativeTextView>().Any()))) != null);
            StartedProgram.WaitFor(() => program.OnMain(() => Views(log.ContentView).OfType<ActivityLogTextRenderer.ActivityLogNativeTextView>().Single().Value).Contains(ran));
            // Falls back to the key itself when it has no translation.
            program.OnMain(() => { Views(log.ContentView).OfType<NSButton>().Single(b => b.Title == (Localization.Get("ActivityLog.Copy") ?? "ActivityLog.Copy")).PerformClick(null); return 0; });
            Assert.Contains(ran, program.OnMain(() => NSPasteboard.GeneralPasteboard.GetStringForType(NSPasteboard.NSPasteboardTypeString)));
            // A second click turns recording off again.
            program.OnMain(() => { Click(mic); return 0; });
        }

        [Fact]
        public void T18_MicrophoneSetupOfANewUserSavesTheChosenRecordKeyWhichThenRecords()
        {
            program.OnMain(() => { Pill.ViewModel.OpenMicSetup.Execute(null); return 0; });
            var setup = WindowTitled(Localization.Get("MicSetup.Main.WindowTitle"));
            // The record-key box is the only editable text field in the setup window.
            var keyBox = program.OnMain(() => Views(setup.ContentView).OfType<NSTextField>().Single(f => f.Editable));
            // Posted, because a failed save shows a modal dialog.
            NSApplication.SharedApplication.BeginInvokeOnMainThread(() =>
            {
                Click(keyBox);
                NSApplication.SharedApplication.SendEvent(NSEvent.KeyEvent(NSEventType.KeyDown, CGPoint.Empty, 0, 0, setup.WindowNumber, null, "", "", false, (ushort)NSKey.F8));
            });

            // The profile server gets the key as the user's recording key.
            var profile = Path.Combine(program.Server.Folder, Uri.EscapeDataString(SpeakerServer.SpeakerId) + ".json");
            // The profile file is named after the escaped speaker id; the property stays null
            // until the key is saved.
            string Saved() => (string)JsonNode.Parse(File.ReadAllText(profile))["properties"][UserSettingsConstants.ShortcutMappings];
            StartedProgram.WaitFor(() => Saved() != null);
            // Single: exactly one mapping was saved.
            var mapping = MappingSerializer.Deserialize(Saved()).Single();
            Assert.Equal(new VirtualKey(FdKey.F8), ((MapTriggerKeyboard)mapping.Trigger).Key);
            Assert.Equal(RecordingDeviceType.Microphone, ((ApplicationControl.Core.ButtonMapping.Actions.MapActionRecording)mapping.Action).DeviceType);

            // Opened again, the record box shows the saved key.
            program.OnMain(() => { setup.PerformClose(null); return 0; });
            // Waits until it is closed, so that WindowTitled finds the reopened window and not
            // this one.
            StartedProgram.WaitFor(() => !program.OnMain(() => setup.IsVisible));
            program.OnMain(() => { Pill.ViewModel.OpenMicSetup.Execute(null); return 0; });
            var reopened = WindowTitled(Localization.Get("MicSetup.Main.WindowTitle"));
            Assert.Equal("F8", program.OnMain(() => Views(reopened.ContentView).OfType<NSTextField>().Single(f => f.Editable).StringValue).Trim());

            // The saved key toggles recording at once.
            program.OnMain(() => { PressKey(FdKey.F8); return 0; });
            StartedProgram.WaitFor(() => Mic.IsCurrentlyRecording());
            program.OnMain(() => { PressKey(FdKey.F8); return 0; });
            StartedProgram.WaitFor(() => !Mic.IsCurrentlyRecording());
        }

        [Fact]
        public void T19_SignOutAfterTheSettingsWindowWasOpenedSignsOut()
        {
            program.OnMain(() => { Pill.ViewModel.OpenSettings.Execute(null); return 0; });
            var settings = WindowTitled(Localization.Get("AcctSettings.Title.Standalone"));
            Assert.NotNull(settings);

            SignOut();

            StartedProgram.WaitFor(() => !program.OnMain(() => settings.IsVisible));
            // The default "?" tells a missing key apart from the empty name that sign-out leaves.
            Assert.Equal(string.Empty, MachineUserSettings.Get(MachineUserSettingsKeys.AutoLoginUserName, "?"));
        }
    }
}
