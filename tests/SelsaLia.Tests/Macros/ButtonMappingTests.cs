using System;
using System.Collections.Generic;
using System.Linq;
using ApplicationControl.Core;
using ApplicationControl.Core.ButtonMapping.Actions;
using ApplicationControl.Core.DictationTarget;
using ApplicationControl.Core.Macros;
using ApplicationControl.Core.Recording;
using HidControl;
using HidControl.Core;
using Interop.AnyModalCaptureCLR;
using ResourceManagement;
using SelsaLia.Core;
using SelsaLia.Core.ButtonMapping;
using SelsaLia.Core.ButtonMapping.HotKey;
using SelsaLia.Core.ButtonMapping.Triggers;
using SelsaLia.Core.DictationTarget;
using SelsaLia.Core.RecognizerMonitoring;
using Xunit;

namespace SelsaLia.Tests.Macros
{
    [Collection("settings")]
    public class ButtonMappingTests
    {
        [Fact]
        public void ButtonPressRunsTheMappedCommandOrMacro()
        {
            // The left pedal maps to a built-in command and the right pedal to a macro. The center
            // pedal is not mapped.
            var mappings = new List<Mapping>
            {
                new Mapping { Trigger = new MapTriggerPedal(HidButton.PedalLeft), Action = new MapActionBuiltInCommand("SELECT_NEXT_FIELD", null, false) },
                new Mapping { Trigger = new MapTriggerPedal(HidButton.PedalRight), Action = new MapActionMacro("sign note") },
            };
            var userSettings = AmccFactories.RecognizerFactory.constructUserSettings("spk");
            // The mappings reach the monitor only as serialized settings, through
            // UpdateCommonResources.
            userSettings.setProperty(UserSettingsConstants.ShortcutMappings, MappingSerializer.Serialize(mappings));
            var settingsMonitor = new UserSettingsMonitor(null, null, false);
            ((ICommonResourceSubscriber)settingsMonitor).UpdateCommonResources(new CommonResourcesBundle(null, null, userSettings));

            var commands = Fake.Create<IBuiltInCommandExecutor>(out var commandCalls);
            commandCalls.Answers[nameof(IBuiltInCommandExecutor.Execute)] = args => FieldExecutionResult.Handled_UpdateFields;
            var hotKeys = Fake.Create<IHotKeyManager>(out _);
            var hid = Fake.Create<IUnifiedHidHandler>(out var hidCalls);
            var devices = new RecordingDevicesMonitor(settingsMonitor, null, hid, null, new DictationResultManager(), null);
            var executor = new ButtonMappingExecutor(commands, hotKeys, devices, settingsMonitor, new SelsaLia.Core.RecognizerMonitoring.RecordingState(),
                Fake.Create<IRecordingControl>(out _), hid, Fake.Create<IKeyboard>(out _));
            var macros = new List<string>();
            executor.ExecuteMacro += (details, variables) => { macros.Add(details.CommandName); return true; };
            // The executor's handler, taken from its only subscription to the HID events.
            var press = (EventHandler<HidButtonPressedEventArgs>)hidCalls.Calls.Single(c => c.Name == "add_ButtonPressed").Args[0];
            var pedal = new HidInfo { Type = HidType.FootPedal };

            press(hid, new HidButtonPressedEventArgs(hid, pedal, HidButton.PedalLeft, false));
            // A release of the left pedal runs nothing more. The center press that follows is
            // unmapped, so it runs nothing either.
            press(hid, new HidButtonPressedEventArgs(hid, pedal, HidButton.PedalLeft, true));
            press(hid, new HidButtonPressedEventArgs(hid, pedal, HidButton.PedalRight, false));
            press(hid, new HidButtonPressedEventArgs(hid, pedal, HidButton.PedalCenter, false));

            // Single: only the left pedal's press reached the command executor.
            var run = commandCalls.Calls.Single(c => c.Name == nameof(IBuiltInCommandExecutor.Execute));
            Assert.Equal("SELECT_NEXT_FIELD", ((MapActionBuiltInCommand)run.Args[0]).CommandId);
            // The device type comes from the HID type FootPedal.
            Assert.Equal(MacroDeviceType.FootPedal, ((MacroExecutionDetails)run.Args[1]).DeviceType);
            Assert.Equal(new[] { "sign note" }, macros);

            // While execution is disabled, a mapped press runs no macro.
            executor.DisableExecution("key map textbox");
            press(hid, new HidButtonPressedEventArgs(hid, pedal, HidButton.PedalRight, false));
            Assert.Single(macros);
        }
    }
}
