using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using ApplicationControl.Core;
using ApplicationControl.Core.ButtonMapping.Actions;
using ApplicationControl.Core.Macros;
using ApplicationControl.Core.Recording;
using Autofac;
using DesktopDictation;
using DesktopDictation.DictationTarget;
using Foundation;
using HidControl;
using ResourceManagement;
using SelsaLia.Core.ButtonMapping;
using SelsaLia.Core.ButtonMapping.Triggers;
using SelsaLia.Core.BuiltInCommands;
using SelsaLia.Core.Profiles;
using SelsaLia.Core.UI;
using SelsaLia.Core.UI.NativeWindow;
using SelsaLia.Core.UI.Pages;
using SelsaLia.Core.UI.Pages.ProfiileTraining;
using SelsaLia.Core.UI.ViewModel;
using SelsaLia.macOS.Lib;
using SelsaLia.Tests.EngineStandIn;
using Xunit;

namespace SelsaLia.Tests.Start
{
    /// <summary>
    /// Reading texts aloud, correction alternatives, the speech box and other applications, in the
    /// started program with alice signed in and the system-library stand-in's applications.
    /// </summary>
    public partial class StartTests
    {
        [DllImport("/System/Library/Frameworks/ApplicationServices.framework/ApplicationServices")]
        static extern void MacStandIn_FocusTextField(string appName, string text);

        // Alice's command "close the note": the text "Signed", then the key ENTER.
        internal const string CloseNoteGroup = "[[[{\"DisplayForm\":\"Notes\"},{\"Macros\":[[[{\"Guid\":\"7c9e6679-7425-40de-944b-e07fc1f90ae7\"},{\"DisplayForm\":\"close the note\"}," +
            "{\"Action\":[{\"ClassFullName\":\"ApplicationInterfaceLib.Core.Macros.ActionSequence\"},[[" +
            "[{\"ClassFullName\":\"ApplicationInterfaceLib.Core.Macros.ActionText\"},[{\"PlainText\":\"Signed\"},{\"Format\":1}]]," +
            "[{\"ClassFullName\":\"ApplicationInterfaceLib.Core.Macros.ActionPressKeys\"},[[\"Enter\"]]]]]]}]]]}]]]";

        static T Get<T>() => AppContainer.Container.Resolve<T>();

        /// <summary>Alice, signed in through the program's login manager, records from the stand-in microphone.</summary>
        SpeakerServer Recording()
        {
            program.SignIn();
            Get<IRecordingControl>().ResumeRecordingForFieldGroup(RecordingGroup.All, "test");
            return program.Server;
        }

        /// <summary>Brings the other application to the front; once the program follows, its text area.</summary>
        static IntPtr Focus(string app, string text)
        {
            MacStandIn_FocusTextField(app, text);
            StartedProgram.WaitFor(() => Get<IApplicationTextFieldMonitor>().GetActiveApp()?.AppWindowData?.ProcessName == app);
            var ax = new AccessibilityService();
            return ax.GetFocusedUIElement(ax.GetFocusedApplication());
        }

        static string Text(IntPtr field) => new AccessibilityService().GetText(field).ToString();

        T WaitForPage<T>() where T : class
        {
            T page = null;
            StartedProgram.WaitFor(() => (page = program.OnMain(() => Get<IWindowManager>().RetrieveExistingPageIfNotDisposed(typeof(T)) as T)) != null);
            return page;
        }

        static void Say(SpeakerServer server, string text)
        {
            foreach (var sentence in text.Split(". ", StringSplitOptions.RemoveEmptyEntries))
                server.Say(sentence);
        }

        [Fact]
        public void T03_CalibrationCompletesWhenItsTextIsRead()
        {
            var server = Recording();
            Get<IBuiltInCommandExecutor>().Execute(Client_BuiltInCommandExecutor.ShowMicSetupId, "", null);
            var setup = WaitForPage<MicrophoneSetupPage>();
            program.OnMain(() => { ((MicrophoneSetupPageViewModel)setup.BindingContext).OpenCalibration.Execute(null); return 0; });
            var calibration = WaitForPage<MicrophoneCalibrationPage>();
            var text = calibration.ViewModel.EnrollmentDictationView.ViewModel;
            StartedProgram.WaitFor(() => text.IsDictationEnabled);

            Say(server, text.Text);

            StartedProgram.WaitFor(() => calibration.ViewModel.CanSave);
            Get<IRecordingControl>().PauseRecording("test");
            Assert.True(text.HasDictationFinished);
            // The words read stay highlighted after the text's other properties change.
            var label = ((Xamarin.Forms.Grid)calibration.ViewModel.EnrollmentDictationView.Content).Children.OfType<SelsaLia.Core.UI.Element.RtfLabel>().Single();
            Assert.True(program.OnMain(() =>
            {
                var shown = Native<AppKit.NSTextField>(label).AttributedStringValue;
                return Enumerable.Range(0, (int)shown.Length).Count(i => shown.GetAttribute(NSAttributedString.BackgroundColorAttributeName, i, out _) != null);
            }) > 0);
            program.OnMain(() => { calibration.ViewModel.CancelCommand.Execute(null); setup.Close(); return 0; });
        }

        [Fact]
        public void T04_ProfileTrainingAdvancesAPage()
        {
            var server = Recording();
            Get<IBuiltInCommandExecutor>().Execute(Client_BuiltInCommandExecutor.ShowProfileTrainingId, "", null);
            var training = WaitForPage<ProfileTrainingPage>();
            program.OnMain(() => { training.ViewModel.BeginCommand.Execute(null); return 0; });
            var pages = ((TrainingCaptureView)training.ViewModel.CurrentView).ViewModel.CaptureTrainingViewModel.EnrollmentController;
            var first = pages.EnrollmentDictationField.Text;

            Say(server, first);

            StartedProgram.WaitFor(() => pages.EnrollmentDictationField.Text != first);
            Get<IRecordingControl>().PauseRecording("test");
            Assert.Equal(1, CommonResourceProvider.CurrentUserSettings.getIntProperty(UserSettingsConstants.EnrollmentDictationPage));
            program.OnMain(() => { training.ViewModel.CloseCommand.Execute(null); return 0; });
        }

        [Fact]
        public void T05_CorrectionWindowListsTheAlternativesGivenWithTheUtterance()
        {
            var server = Recording();
            var field = Focus("TextEdit", "The patient has a ");
            server.Say("cough|coffee|cuff");
            StartedProgram.WaitFor(() => Text(field) == "The patient has a cough");
            Get<IRecordingControl>().PauseRecording("test");

            new AccessibilityService().SetSelectedTextRange(field, new NSRange(18, 5));
            program.OnMain(() => Get<IBuiltInCommandExecutor>().Execute(Client_BuiltInCommandExecutor.ShowCorrectionId, "", null));

            var correction = (CorrectionPageViewModel)WaitForPage<CorrectionPage>().BindingContext;
            Assert.Equal(new[] { "coffee", "cuff" }, correction.Alternatives.Select(a => a.Text));
            program.OnMain(() => { correction.CancelCommand.Execute(null); return 0; });
        }

        [Fact]
        public void T06_DictationIntoTheSpeechBoxIsTransferredToTheOtherApplication()
        {
            var server = Recording();
            var field = Focus("TextEdit", "Plan: ");
            Get<IBuiltInCommandExecutor>().Execute(Client_BuiltInCommandExecutor.ShowSpeechBoxId, "", null);
            var box = (SpeechBoxViewModel)WaitForPage<SpeechBoxPage>().BindingContext;
            // The speech box itself, not another window of this program focused before it.
            StartedProgram.WaitFor(() => Get<IApplicationTextFieldMonitor>().GetActiveApp()?.AppWindowData is var data && data?.ProcessId == (uint)Environment.ProcessId && data.TopWindowTitle == "SpeechBox");

            server.Say("rest and fluids");

            StartedProgram.WaitFor(() => box.SpeechBoxText == "Rest and fluids");
            Get<IRecordingControl>().PauseRecording("test");
            Assert.Equal("Plan: ", Text(field));
            program.OnMain(() => { box.TransferTextCommand.Execute(null); return 0; });
            Assert.Equal("Plan:  Rest and fluids", Text(field));
            program.OnMain(() => { box.ClosePage.Execute(null); return 0; });
        }

        [Fact]
        public void T07_FocusChangeFromOneApplicationToAnotherIsReported()
        {
            Focus("TextEdit", "");
            var tracker = Get<IFocusTracker>();
            uint textEdit = tracker.FocusedWindow.GetProcessId();
            IAppWindow reported = null;
            FocusChangedHandler onChange = window => reported = window;
            tracker.FocusChanged += onChange;

            Focus("Notes", "");

            tracker.FocusChanged -= onChange;
            Assert.Equal("Notes", reported.GetProcessName());
            Assert.NotEqual(textEdit, reported.GetProcessId());
        }

        [Fact]
        public void T08_CommandWithATextStepAndAnEnterStepTypesBothIntoTheField()
        {
            var server = Recording();
            var field = Focus("TextEdit", "Plan: rest. ");

            server.Say("close the note");

            StartedProgram.WaitFor(() => Text(field).EndsWith("\n"));
            Get<IRecordingControl>().PauseRecording("test");
            Assert.Equal("Plan: rest.  Signed\n", Text(field));
        }
    }
}
