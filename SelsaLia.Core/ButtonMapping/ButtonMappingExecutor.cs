using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ApplicationControl.Core;
using ApplicationControl.Core.ButtonMapping.Actions;
using ApplicationControl.Core.DictationTarget;
using ApplicationControl.Core.Macros;
using ApplicationControl.Core.Recording;
using HidControl;
using HidControl.Core;
using log4net;
using SelsaLia.Core.ButtonMapping.HotKey;
using SelsaLia.Core.ButtonMapping.Triggers;
using SelsaLia.Core.RecognizerMonitoring;
using SelsaLia.Core.RecognizerMonitoring.EventArgs;

namespace SelsaLia.Core.ButtonMapping
{
    /// <summary>
    /// A built-in command the shared executor did not handle, left to the platform.
    /// </summary>
    public delegate void ExecuteBuiltInCommandHandler(MapActionBuiltInCommand action, bool isFromRemote);

    /// <summary>
    /// Runs the user's button mappings: when a mapped hot key, device button or mobile app button
    /// is pressed (or released, for hold-to-talk recording), the mapping's action runs. Built-in
    /// commands go to the built-in command executor, macros to whoever handles ExecuteMacro (the
    /// MacroManager), key presses to the keyboard and recording actions to the recording control.
    /// The mappings are read again whenever the user's settings change.
    /// </summary>
    public class ButtonMappingExecutor : IMacroExecutionRequestor, IAudioMarkerUtilizer
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const string RecordingReason = "button mapping";

        private readonly IBuiltInCommandExecutor _builtInCommandExecutor;
        private readonly IHotKeyManager _hotKeyManager;
        private readonly RecordingDevicesMonitor _devicesMonitor;
        private readonly UserSettingsMonitor _settingsMonitor;
        private readonly RecordingState _recordingState;
        private readonly IRecordingControl _recordingControl;
        private readonly IUnifiedHidHandler _hidHandler;
        private readonly IKeyboard _keyboard;

        private readonly object _lock = new object();
        /// <summary>
        /// A set, so disabling twice with one reason counts once and a single EnableExecution with
        /// that reason lifts it. Any reason left blocks every trigger.
        /// </summary>
        private readonly HashSet<string> _disableReasons = new HashSet<string>();
        private readonly List<string> _hotKeyIds = new List<string>();
        /// <summary>
        /// Keyed by the text of the execution details. A second press with the same text replaces
        /// the waiting command before its marker arrives, so only the later one runs.
        /// </summary>
        private readonly Dictionary<string, MapActionBuiltInCommand> _waitingForAudioMarker = new Dictionary<string, MapActionBuiltInCommand>();
        private ButtonMappingModel _model = new ButtonMappingModel(new List<Mapping>());

        public event ExecuteMacroHandler ExecuteMacro;

        public event ExecuteBuiltInCommandHandler ExecuteBuiltInCommand;

        public event AddAudioMarkerHandler AudioMarkerRequested;

        public ButtonMappingExecutor(IBuiltInCommandExecutor builtInCommandExecutor, IHotKeyManager hotKeyManager, RecordingDevicesMonitor devicesMonitor,
            UserSettingsMonitor settingsMonitor, RecordingState recordingState, IRecordingControl recordingControl, IUnifiedHidHandler hidHandler, IKeyboard keyboard)
        {
            _builtInCommandExecutor = builtInCommandExecutor;
            _hotKeyManager = hotKeyManager;
            _devicesMonitor = devicesMonitor;
            _settingsMonitor = settingsMonitor;
            _recordingState = recordingState;
            _recordingControl = recordingControl;
            _hidHandler = hidHandler;
            _keyboard = keyboard;

            // Keyboard triggers get both edges because hold-to-talk recording needs the release.
            _hotKeyManager.HotKeyDown += args => OnTrigger(new MapTriggerKeyboard(args.VirtualKey), false, MacroDeviceType.Keyboard);
            _hotKeyManager.HotKeyUp += args => OnTrigger(new MapTriggerKeyboard(args.VirtualKey), true, MacroDeviceType.Keyboard);
            _hidHandler.ButtonPressed += HidHandler_ButtonPressed;
            _devicesMonitor.MobileAudioConsumer.RemoteButtonPressed += MobileAudioConsumer_RemoteButtonPressed;
            // Runs on whatever thread raises ChangeDetected. LoadMappings takes _lock itself.
            _settingsMonitor.ChangeDetected += (sender, args) => LoadMappings();

            // Registers hot keys for the current settings. After this, reloads come only from
            // ChangeDetected.
            LoadMappings();
        }

        /// <summary>
        /// Lifts one DisableExecution with the same reason. Mappings run again once no reason is left.
        /// </summary>
        public void EnableExecution(string reason)
        {
            lock (_lock)
            {
                _disableReasons.Remove(reason);
            }
            _log.Info($"button mappings enabled reason={reason}");
        }

        /// <summary>
        /// Stops mappings from running, e.g. while a key is being captured for a new mapping.
        /// </summary>
        public void DisableExecution(string reason)
        {
            lock (_lock)
            {
                _disableReasons.Add(reason);
            }
            _log.Info($"button mappings disabled reason={reason}");
        }

        /// <summary>
        /// Runs a built-in command that waited for the recognizer to reach the audio of its press.
        /// </summary>
        public void AudioMarkerReached(MacroExecutionDetails macroExecutionDetails)
        {
            MapActionBuiltInCommand command;
            lock (_lock)
            {
                // A marker this executor did not register, or one already handled, does nothing.
                // The command is removed under the lock, so each one runs at most once.
                if (!_waitingForAudioMarker.TryGetValue(macroExecutionDetails.ToString(), out command))
                {
                    return;
                }
                _waitingForAudioMarker.Remove(macroExecutionDetails.ToString());
            }

            // Runs outside _lock, so the command executor and the ExecuteBuiltInCommand handlers
            // are never called while the lock is held.
            RunBuiltInCommand(command, macroExecutionDetails);
        }

        private void LoadMappings()
        {
            // The settings are read before the lock is taken.
            var model = new ButtonMappingModel(_settingsMonitor.GetMappings());

            lock (_lock)
            {
                // Old hot keys are unregistered before the new ones are registered, all under the
                // lock together with the model swap. OnTrigger therefore never sees a model that
                // does not match the registered keys.
                _hotKeyIds.ForEach(id => _hotKeyManager.UnregisterHotKey(id));
                _hotKeyIds.Clear();
                foreach (var trigger in model.KeyboardTriggers)
                {
                    // KeyboardTriggers is distinct, so a key mapped twice (inherited plus local
                    // shadow) is registered once.
                    _hotKeyIds.Add(_hotKeyManager.RegisterHotKey(trigger.Key, "button mapping").Id);
                }
                _model = model;
            }

            _log.Info($"loaded {model.Mappings.Count} button mappings");
        }

        private void HidHandler_ButtonPressed(object sender, HidButtonPressedEventArgs args)
        {
            // A null DeviceInfo or any other device type is treated as a SpeechMike button with
            // the Microphone device type.
            switch (args.DeviceInfo?.Type)
            {
                case HidType.FootPedal:
                    OnTrigger(new MapTriggerPedal(args.Button), args.IsReleased, MacroDeviceType.FootPedal);
                    break;
                case HidType.HandControl:
                    OnTrigger(new MapTriggerHandControl(args.Button), args.IsReleased, MacroDeviceType.HandControl);
                    break;
                default:
                    OnTrigger(new MapTriggerSpeechmike(args.Button), args.IsReleased, MacroDeviceType.Microphone);
                    break;
            }
        }

        private void MobileAudioConsumer_RemoteButtonPressed(object sender, RemoteButtonPressedEventArgs args)
        {
            // Matched by name: a remote button with no MobileButton member of the same name is
            // dropped. Remote presses always come in with isReleased false.
            if (Enum.TryParse(args.Button.ToString(), out MobileButton mobileButton))
            {
                OnTrigger(new MapTriggerMobile(mobileButton), false, MacroDeviceType.Mobile);
            }
        }

        /// <summary>
        /// Presses run every kind of action; releases only end hold-to-talk recording.
        /// </summary>
        private void OnTrigger(MapTriggerBase trigger, bool isReleased, MacroDeviceType deviceType)
        {
            Mapping mapping;
            lock (_lock)
            {
                // Presses and releases alike are dropped while disabled, including a hold-to-talk
                // release.
                if (_disableReasons.Any())
                {
                    return;
                }
                // Looked up under the lock because LoadMappings may swap _model concurrently.
                mapping = _model.Find(trigger);
            }

            if (mapping == null)
            {
                return;
            }

            // Checked before the release filter, because hold-to-talk acts on both press and
            // release.
            if (mapping.Action is MapActionRecording recording)
            {
                RunRecording(recording, isReleased);
                return;
            }

            if (isReleased)
            {
                return;
            }

            _log.Info($"running mapping trigger={trigger} action={mapping.Action}");
            var details = MacroExecutionDetails.Construct(mapping.Action, deviceType);
            // Keyboard triggers fill Key; every other trigger fills Button.
            details.Key = (trigger as MapTriggerKeyboard)?.DisplayName;
            details.Button = trigger is MapTriggerKeyboard ? null : trigger.DisplayName;

            switch (mapping.Action)
            {
                case MapActionBuiltInCommand command:
                    // The audio marker manager runs it once the audio spoken before the press is
                    // recognized.
                    if (command.UseAudioMarkerForFieldCommands && AudioMarkerRequested != null)
                    {
                        lock (_lock)
                        {
                            // Stored before the event is raised, so a marker reached during the
                            // AudioMarkerRequested call still finds the command.
                            _waitingForAudioMarker[details.ToString()] = command;
                        }
                        AudioMarkerRequested(details);
                    }
                    else
                    {
                        RunBuiltInCommand(command, details);
                    }
                    break;
                case MapActionMacro _:
                    ExecuteMacro?.Invoke(details, new Dictionary<string, string>());
                    break;
                case MapActionKeyPress keyPress:
                    _keyboard.SendKeys(keyPress.Keys);
                    break;
            }
        }

        private void RunBuiltInCommand(MapActionBuiltInCommand command, MacroExecutionDetails details)
        {
            var result = _builtInCommandExecutor.Execute(command, details);
            // A null result counts as not handled, and the command goes to the platform handler.
            if (result == null || !result.Handled)
            {
                ExecuteBuiltInCommand?.Invoke(command, details.IsFromRemotePress);
            }
        }

        private void RunRecording(MapActionRecording recording, bool isReleased)
        {
            // Any other behavior does nothing.
            switch (recording.RecordingBehavior)
            {
                case RecordingBehavior.HoldToTalk:
                    if (isReleased)
                    {
                        // Hold-to-talk pauses on release and resumes the mapping's group on press.
                        // ToggleToTalk and Combined act on press only.
                        _recordingControl.PauseRecording(RecordingReason);
                    }
                    else
                    {
                        _recordingControl.ResumeRecordingForFieldGroup(recording.RecordingGroup, RecordingReason);
                    }
                    break;
                case RecordingBehavior.ToggleToTalk:
                case RecordingBehavior.Combined:
                    if (!isReleased)
                    {
                        _recordingControl.ToggleRecordingForFieldGroup(recording.RecordingGroup, RecordingReason);
                    }
                    break;
            }
        }
    }
}
