using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using ApplicationControl.Core;
using Autofac;
using DesktopDictation.Config;
using Interop.AnyModalCaptureCLR;
using ResourceManagement;
using SelsaLia.Contracts.UI;
using SelsaLia.Core;
using SelsaLia.Core.Logging;
using SelsaLia.Core.RecognizerMonitoring;
using SelsaLia.Core.UI;
using SelsaLia.Core.UI.Element;
using SelsaLia.Core.UI.Layouts;
using SelsaLia.Core.UI.NativeWindow;
using SelsaLia.Core.UI.Pages;
using SelsaLia.Core.UI.Pages.MicrophoneSetup;
using SelsaLia.Core.UI.Pages.Settings;
using SelsaLia.Core.UI.ViewModel;
using SelsaLia.Core.UI.ViewModel.Settings;
using SelsaLia.macOS.UI.NativeWindow;
using SelsaLia.Tests.EngineStandIn;
using Xamarin.Forms;
using Xunit;
using Switch = Xamarin.Forms.Switch;

namespace SelsaLia.Tests.Start
{
    /// <summary>The signed-in tests of the started program: alice signs in through the pill's tray first.</summary>
    public partial class StartTests
    {
        /// <summary>
        /// The program's core page, cast on each read; it is set only once the start has finished,
        /// which the fixture waits for.
        /// </summary>
        SelsaLia_Core_UIPage Pill => (SelsaLia_Core_UIPage)App.CorePage;

        MacWindowManager Windows => (MacWindowManager)AppContainer.Container.Resolve<IWindowManager>();

        /// <summary>Clicks the signed-in tray's button of the command.</summary>
        void Tray(Func<MainViewModel, System.Windows.Input.ICommand> command) => program.OnMain(() =>
        {
            // Single throws unless exactly one tray button is bound to the command, so each
            // command must appear once in the tray. The click runs on the main thread because it
            // touches the UI.
            Pill.FindByName<PillTray>("menuTray").Children.OfType<TrayButton>().Single(b => b.Command == command(Pill.ViewModel)).SendClicked();
            return 0;
        });

        /// <summary>
        /// Null once the page is disposed; the tests poll for that to know a window has closed.
        /// </summary>
        T Page<T>() where T : Page => program.OnMain(() => (T)Windows.RetrieveExistingPageIfNotDisposed(typeof(T)));

        [Fact]
        public void T23_SignInGivesTheRecognizerTheDomainOfTheChosenSpecialty()
        {
            SignIn(SpeakerServer.Password);
            // IsLoggedIn is polled, so the test does not rely on sign-in being finished when
            // SignIn returns.
            StartedProgram.WaitFor(() => Pill.IsLoggedIn);

            Assert.True(Pill.IsLoggedIn);
            var recognizer = (AsyncRecognizer)CommonResourceProvider.Instance.GetBundle().AsyncRecognizer;
            // "cardiology" is the domain that the specialties.json written by StartedProgram gives
            // to the specialty Cardiology.
            Assert.Equal("cardiology", recognizer.Configuration.RecognizerDomain);
        }

        [Fact]
        public void T24_ChangePasswordOpensWithItsRulesAndRefusesAMismatchedConfirmation()
        {
            // Tests run in name order, so by now T23 has signed alice in and the tray shows its
            // signed-in buttons.
            Tray(vm => vm.OpenChangePassword);

            var page = Page<ChangePasswordPage>();
            var viewModel = (ChangePasswordViewModel)page.BindingContext;
            Assert.False(viewModel.ShouldNotOpen);
            Assert.True(viewModel.ComplexRules);
            program.OnMain(() =>
            {
                // The entries are found by their position in the layout, so reordering the page's
                // fields breaks these indexes.
                var entries = ((StackLayout)page.Content).Children.OfType<Entry>().ToList();
                // The two passwords differ in one digit. Both pass the length and three-kinds
                // rules, so only the confirmation check fails.
                entries[1].Text = "Summer2024!";
                entries[2].Text = "Summer2025!";
                return 0;
            });
            Assert.True(viewModel.CheckLength && viewModel.CheckAtLeast3);
            Assert.False(viewModel.CheckNewPasswordConfirmed);
            Assert.False(viewModel.ApplyCommand.CanExecute(null));

            program.OnMain(() => { viewModel.CancelCommand.Execute(null); return 0; });
            // Cancel closes the window later, so the test waits for the page to be gone.
            StartedProgram.WaitFor(() => Page<ChangePasswordPage>() == null);
        }

        [Fact]
        public void T25_AnAccountSettingChangedOnThePageIsSaved()
        {
            Tray(vm => vm.OpenSettings);

            var wizard = (AccountSettingsWizardViewModel)Page<AccountSettingsWizard>().BindingContext;
            program.OnMain(() =>
            {
                var page = (StackLayout)wizard.CurrentPage.Content;
                page.Children.OfType<AccountSettingsCtrl>().Single().FindByName<Switch>("AutomaticallySleepSwitch").IsToggled = true;
                ((StackLayout)page.Children.Last()).Children.OfType<Button>().Last().SendClicked();
                return 0;
            });

            // Saved into the user's settings on the profile server.
            var profile = Path.Combine(program.Server.Folder, Uri.EscapeDataString(SpeakerServer.SpeakerId) + ".json");
            // The profile file is named after the escaped speaker id, and the value is stored as
            // the string "True".
            StartedProgram.WaitFor(() => File.ReadAllText(profile).Contains($"\"{UserSettingsConstants.AutomaticallySleep}\":\"True\""));
            StartedProgram.WaitFor(() => Page<AccountSettingsWizard>() == null);
        }

        [Fact]
        public void T26_PairingOpensWithARelayAddressSet()
        {
            // The relay address and port must be set before the microphone setup opens.
            AppSettings.Set(SettingKeys.RemoteHid_Relay_Address, "localhost");
            AppSettings.Set(SettingKeys.RemoteHid_Relay_Port, "9443");
            try
            {
                Tray(vm => vm.OpenMicSetup);
                var setup = Page<MicrophoneSetupPage>();
                var viewModel = (MicrophoneSetupPageViewModel)setup.BindingContext;
                program.OnMain(() =>
                {
                    var devices = setup.FindByName<DeviceConfiguration>("DeviceConfiguration");
                    // Choosing the device named "IPhone" in the first dropdown is what opens the
                    // pairing page.
                    var phone = viewModel.Devices.Single(d => ((DropDown.DropDownItem<RecordingDevice>)d).Value.Name == "IPhone");
                    ((StackLayout)devices.Content).Children.OfType<DropDown>().First().SelectedItem = phone;
                    return 0;
                });

                var pairing = Page<DevicePairingPage>();
                var code = pairing.ViewModel.PairingCode;
                // The same six-digit code must be shown in a label and passed to the relay
                // consumer as its secret.
                Assert.Matches("^[0-9]{6}$", code);
                Assert.Contains(((StackLayout)pairing.Content).Children.OfType<Label>(), l => l.Text == code);
                var consumer = (AudioRelayConsumer)viewModel.MobileAudioConsumer.AudioConsumer;
                // The consumer's connection is "address:port", here "localhost" and "9443".
                Assert.Equal("localhost:9443", consumer.Connection);
                Assert.Equal(code, consumer.PairingSecret);
                // Because && short-circuits, the setup page is closed only if closing the pairing
                // page returned true.
                program.OnMain(() => pairing.Close() && setup.Close());
            }
            finally
            {
                // Only the address is reset; the port keeps "9443" for the rest of the run.
                AppSettings.Set(SettingKeys.RemoteHid_Relay_Address, string.Empty);
            }
        }

        [Fact]
        public void T27_TheNextStartSignsTheAutoLoginUserIn()
        {
            // This start kept alice's sign-in; the next one runs as its own process.
            Assert.Equal(SpeakerServer.LoginName, MachineUserSettings.Get(MachineUserSettingsKeys.AutoLoginUserName, string.Empty));
            var logs = Path.Combine(new SelsaLia.macOS.Lib.MacFileSystemPaths().ProgramDataDirectory, "logs");
            // This process's own capture log is left out, so that its sign-in lines cannot satisfy
            // the check.
            var mine = Path.Combine(logs, Log4NetCaptureLogAppender.Time2FileName);
            using var next = Process.Start(new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "SelsaLia.macOS.dll")) { WorkingDirectory = AppContext.BaseDirectory });
            try
            {
                // Only logs written since the second process started count. Its start-up may take
                // up to 120 s.
                StartedProgram.WaitFor(() => Directory.GetFiles(logs).Where(f => f != mine && File.GetLastWriteTimeUtc(f) >= next.StartTime.ToUniversalTime()).Any(f =>
                {
                    // FileShare.ReadWrite lets the file be read while the running process still
                    // has it open for writing.
                    using var log = new StreamReader(new FileStream(f, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
                    var text = log.ReadToEnd();
                    return text.Contains($"auto-login of user '{SpeakerServer.LoginName}'") && text.Contains($"logged in speakerId={SpeakerServer.SpeakerId}");
                }), 120);
            }
            finally
            {
                // The second instance is killed even when the wait timed out, so it cannot outlive
                // the test.
                next.Kill();
                next.WaitForExit();
            }
        }
    }
}
