using System.Linq;
using ApplicationControl.Core;
using Interop.AnyModalCaptureCLR;
using ResourceManagement;
using SelsaLia.Core;
using SelsaLia.Core.DictationTarget;
using SelsaLia.Core.RecognizerMonitoring;
using SelsaLia.Core.UI.Element;
using SelsaLia.Core.UI.ViewModel;
using SelsaLia.Tests.Windows;
using Xunit;

namespace SelsaLia.Tests.Setup
{
    [Collection("settings")]
    public class MicrophoneSetupTests
    {
        [Fact]
        public void ListedDevicesAreOfferedAndTheChosenOneBecomesTheRecordingDevice()
        {
            // Creating the host sets up the platform services the view model relies on.
            new WindowsHost("");

            // A new user: no recording button yet.
            var userSettings = AmccFactories.RecognizerFactory.constructUserSettings("spk");
            var recognizer = Fake.Create<IAsyncRecognizer>(out var engine);
            CommonResourceProvider.Instance.SetBundle(new CommonResourcesBundle(recognizer, null, userSettings));
            var settingsMonitor = new UserSettingsMonitor(new UserSessionDetails(), null, false);
            ((ICommonResourceSubscriber)settingsMonitor).UpdateCommonResources(CommonResourceProvider.Instance.GetBundle());

            var capture = Fake.Create<ICaptureFactory>(out var captureCalls);
            captureCalls.Answers[nameof(ICaptureFactory.getAvailableRecordingDevices)] = _ => new[] { "Built-in Microphone", "USB Headset" };
            // The full device name is the short name itself, so titles and names match.
            captureCalls.Answers[nameof(ICaptureFactory.getFullRecordingDeviceName)] = args => args[0];
            var devices = new RecordingDevicesMonitor(settingsMonitor, new UserSessionDetails(), null, null, new DictationResultManager(), capture);
            // Start reads the device list from the capture factory.
            devices.Start();
            try
            {
                var vm = new MicrophoneSetupPageViewModel(devices, null, settingsMonitor, new UserSessionDetails(), null, null);

                Assert.Equal(new[] { "Built-in Microphone", "USB Headset" }, vm.Devices.Select(d => d.Title));
                // A new user with no stored device gets the first listed one.
                Assert.Equal("Built-in Microphone", vm.SelectedDevice.Value.Name);

                // Setting SelectedDevice applies the choice to the monitor and to the recognizer.
                vm.SelectedDevice = (DropDown.DropDownItem<RecordingDevice>)vm.Devices[1];

                Assert.Equal("USB Headset", devices.SelectedDevice.Name);
                Assert.Contains(engine.Calls, c => c.Name == nameof(IAsyncRecognizer.setAudioEventSourceRecordingDevice) && (string)c.Args[0] == "USB Headset");
            }
            finally
            {
                // The device monitor is shut down before the shared bundle is reset.
                devices.DisconnectMobileAudioConsumerForShutdown();
                CommonResourceProvider.Instance.SetBundle(new CommonResourcesBundle(null, null, null));
            }
        }
    }
}
