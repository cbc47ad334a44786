using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using ApplicationControl.Core;
using ApplicationControl.Core.ButtonMapping;
using ApplicationControl.Core.ButtonMapping.Actions;
using ApplicationControl.Core.Recording;
using ApplicationInterfaceLib.Core;
using HidControl;
using SelsaLia.Core.ButtonMapping;
using SelsaLia.Core.ButtonMapping.Triggers;
using SelsaLia.Core.RecognizerMonitoring;
using log4net;
using ResourceManagement;
using WelreVan.Common.Core.Validation;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.ViewModel.Mapping
{
    /// <summary>
    /// Edits one button mapping: the trigger captured in the key map box (a key, or a button of a
    /// foot pedal, hand control or microphone) and the action it runs (a built-in command, key
    /// strokes, one of the user's commands, or recording). Whoever opened the editor saves the
    /// mapping that ConstructMapping builds once DialogResult is true.
    /// </summary>
    public class MappingViewModel : BaseViewModel, IKeyMapTextBoxViewModel
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The reason given while the key map boxes pause recording and mapping execution.
        /// </summary>
        private const string CaptureReason = "key map textbox";

        public enum ActionKind
        {
            BuiltInCommand,
            Keystroke,
            Command,
            Recording
        }

        /// <summary>
        /// The order of these arrays is the order of the name lists built from them, so the
        /// selected indexes point straight into them.
        /// </summary>
        private static readonly RecordingGroup[] RecordingGroups = { RecordingGroup.All, RecordingGroup.DictationOnly, RecordingGroup.CommandOnly };
        private static readonly RecordingBehavior[] RecordingBehaviors = { RecordingBehavior.HoldToTalk, RecordingBehavior.ToggleToTalk };

        private readonly IBindingValidatorFactory _validatorFactory;
        private readonly UserSettingsMonitor _settingsMonitor;
        private readonly IRecordingControl _recordingControl;
        private readonly ButtonMappingExecutor _buttonMappingExecutor;
        private readonly IHidHandler _hidHandler;
        private readonly string[] _builtInCommandIds;
        private TriggerDeviceType _triggerDeviceType;
        /// <summary>
        /// None means no button has been captured yet; BuildTrigger then returns null for every
        /// device but the keyboard.
        /// </summary>
        private HidButton _triggerDeviceButton = HidButton.None;
        private string _keyStrokes;
        private int _selectedActionIndex;
        /// <summary>
        /// -1 means no built-in command is chosen, so a built-in command action is refused on save
        /// until one is.
        /// </summary>
        private int _selectedBuiltInCommandIndex = -1;
        private string _selectedMacro;
        private int _selectedRecordingGroupIndex;
        private int _selectedRecordingBehaviorIndex;
        private string _errorMessage;

        public event Action OnClose;

        /// <summary>
        /// Raised with the consumer of a remote device's buttons, so the key map box also captures
        /// them.
        /// </summary>
        public event Action<VirtualChannelAudioConsumer> RemoteHidAvailable;

        public bool DialogResult { get; private set; }

        /// <summary>
        /// The mapping being edited; null for a new one.
        /// </summary>
        public SelsaLia.Core.ButtonMapping.Mapping Mapping { get; }

        public bool AllowNonKeyboard { get; }

        /// <summary>
        /// Only recording actions can be chosen (the microphone setup's mappings).
        /// </summary>
        public bool RecordingActionsOnly { get; }

        public TriggerDeviceType TriggerDeviceType
        {
            get => _triggerDeviceType;
            set
            {
                _triggerDeviceType = value;
                NotifyPropertyChanged(nameof(TriggerDeviceType));
            }
        }

        /// <summary>
        /// The captured key; the key map box fills the collection itself.
        /// </summary>
        public SafeObservableCollection<VirtualKey> TriggerKeyStrokes { get; } = new SafeObservableCollection<VirtualKey>();

        public HidButton TriggerDeviceButton
        {
            get => _triggerDeviceButton;
            set
            {
                _triggerDeviceButton = value;
                NotifyPropertyChanged(nameof(TriggerDeviceButton));
            }
        }

        public List<string> ActionNames { get; }

        public List<ActionKind> ActionKinds { get; }

        public int SelectedActionIndex
        {
            get => _selectedActionIndex;
            set
            {
                _selectedActionIndex = value;
                NotifyPropertyChanged(nameof(SelectedActionIndex));
                // SelectedAction is derived from the index, so its change is announced as well.
                NotifyPropertyChanged(nameof(SelectedAction));
            }
        }

        /// <summary>
        /// An index outside the list, such as -1 from a cleared picker, falls back to the first
        /// kind: BuiltInCommand, or Recording when only recording actions are offered.
        /// </summary>
        public ActionKind SelectedAction => SelectedActionIndex >= 0 && SelectedActionIndex < ActionKinds.Count ? ActionKinds[SelectedActionIndex] : ActionKinds[0];

        /// <summary>
        /// The built-in commands by their first spoken phrase, in the order of their ids.
        /// </summary>
        public List<string> BuiltInCommandNames { get; }

        public int SelectedBuiltInCommandIndex
        {
            get => _selectedBuiltInCommandIndex;
            set
            {
                _selectedBuiltInCommandIndex = value;
                NotifyPropertyChanged(nameof(SelectedBuiltInCommandIndex));
            }
        }

        /// <summary>
        /// The key strokes to send, as the macro key box writes them: FdKey names separated by ';'.
        /// </summary>
        public string KeyStrokes
        {
            get => _keyStrokes;
            set
            {
                _keyStrokes = value;
                NotifyPropertyChanged(nameof(KeyStrokes));
            }
        }

        /// <summary>
        /// The names of the user's commands.
        /// </summary>
        public List<string> MacroNames { get; }

        public string SelectedMacro
        {
            get => _selectedMacro;
            set
            {
                _selectedMacro = value;
                NotifyPropertyChanged(nameof(SelectedMacro));
            }
        }

        /// <summary>
        /// Where Localization.Get yields null the enum name is shown instead, for example "All" for
        /// RecordingGroup.All.
        /// </summary>
        public List<string> RecordingGroupNames { get; } = RecordingGroups.Select(g => Localization.Get("ButtonMapping.RecGroup." + g) ?? g.ToString()).ToList();

        public int SelectedRecordingGroupIndex
        {
            get => _selectedRecordingGroupIndex;
            set
            {
                _selectedRecordingGroupIndex = value;
                NotifyPropertyChanged(nameof(SelectedRecordingGroupIndex));
            }
        }

        public List<string> RecordingBehaviorNames { get; } = RecordingBehaviors.Select(b => Localization.Get("ButtonMapping.RecBehavior." + b) ?? b.ToString()).ToList();

        public int SelectedRecordingBehaviorIndex
        {
            get => _selectedRecordingBehaviorIndex;
            set
            {
                _selectedRecordingBehaviorIndex = value;
                NotifyPropertyChanged(nameof(SelectedRecordingBehaviorIndex));
            }
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                _errorMessage = value;
                NotifyPropertyChanged(nameof(ErrorMessage));
            }
        }

        /// <summary>
        /// Accepted only with a trigger and a complete action.
        /// </summary>
        public ICommand SaveCommand => new Command(() =>
        {
            // These checks only decide whether the editor closes; ConstructMapping builds the
            // trigger and action again from the same state.
            if (BuildTrigger() == null)
            {
                // The button box's watermark text serves as the message for a missing trigger.
                ErrorMessage = Localization.Get("ButtonMapping.Edit.Button.Watermark");
                return;
            }

            if (BuildAction() == null)
            {
                ErrorMessage = Localization.Get("ButtonMapping.Main.NoMapping");
                return;
            }

            ErrorMessage = null;
            // DialogResult is set before OnClose so the handler that saves sees true.
            DialogResult = true;
            _log.Info("mapping accepted");
            OnClose?.Invoke();
        });

        public ICommand CancelCommand => new Command(() =>
        {
            DialogResult = false;
            OnClose?.Invoke();
        });

        public MappingViewModel(IBindingValidatorFactory validatorFactory, UserSettingsMonitor settingsMonitor, IRecordingControl recordingControl,
            ButtonMappingExecutor buttonMappingExecutor, SelsaLia.Core.ButtonMapping.Mapping mapping, IHidHandler hidHandler,
            bool allowNonKeyboard, bool recordingActionsOnly)
        {
            _validatorFactory = validatorFactory;
            _settingsMonitor = settingsMonitor;
            _recordingControl = recordingControl;
            _buttonMappingExecutor = buttonMappingExecutor;
            _hidHandler = hidHandler;
            Mapping = mapping;
            AllowNonKeyboard = allowNonKeyboard;
            RecordingActionsOnly = recordingActionsOnly;

            // In recording-only mode Recording is the only kind and sits at index 0.
            ActionKinds = recordingActionsOnly
                ? new List<ActionKind> { ActionKind.Recording }
                : new List<ActionKind> { ActionKind.BuiltInCommand, ActionKind.Keystroke, ActionKind.Command, ActionKind.Recording };
            ActionNames = ActionKinds.Select(ActionName).ToList();

            _builtInCommandIds = BuiltInCommandIds.GetKeys();
            // Each name is taken from a command built for its id, so BuiltInCommandNames[i] names
            // _builtInCommandIds[i].
            BuiltInCommandNames = _builtInCommandIds.Select(id => new MapActionBuiltInCommand(id, null).DisplayName).ToList();
            // Distinct lists a name found in several groups only once; a command action stores
            // nothing but that name.
            MacroNames = _settingsMonitor.GetMacros().SelectMany(g => g.Macros).Select(m => m.DisplayForm).Distinct().ToList();

            // A new mapping captures from whatever device is pressed next.
            _triggerDeviceType = allowNonKeyboard ? TriggerDeviceType.LocalHIDButton : TriggerDeviceType.Keyboard;
            // LoadTrigger and LoadAction set fields without change notices, which is enough here
            // because nothing can be bound to this view model yet.
            if (mapping != null)
            {
                LoadTrigger(mapping.Trigger);
                LoadAction(mapping.Action);
            }
        }

        public IHidHandler GetHidHandler()
        {
            return _hidHandler;
        }

        /// <summary>
        /// Lifts the pause DisableRecordingAndMappings made once capturing ends.
        /// </summary>
        public void EnableRecordingAndMappings()
        {
            // Uses the same reason as DisableRecordingAndMappings so the two calls pair up.
            _buttonMappingExecutor.EnableExecution(CaptureReason);
            _recordingControl.EnableRecording(CaptureReason);
        }

        /// <summary>
        /// While a key or button is captured, it must neither start recording nor run its present
        /// mapping.
        /// </summary>
        public void DisableRecordingAndMappings()
        {
            _buttonMappingExecutor.DisableExecution(CaptureReason);
            _recordingControl.DisableRecording(CaptureReason);
        }

        /// <summary>
        /// The mapping vm describes; an edited mapping keeps its origin.
        /// </summary>
        public SelsaLia.Core.ButtonMapping.Mapping ConstructMapping(MappingViewModel vm)
        {
            // Built from vm, not from this instance. Editing an inherited mapping keeps
            // InheritedFrom and sets IsLocalShadow, so the saved result counts as the user's own
            // copy; a new mapping gets neither.
            return new SelsaLia.Core.ButtonMapping.Mapping
            {
                Trigger = vm.BuildTrigger(),
                Action = vm.BuildAction(),
                InheritedFrom = vm.Mapping?.InheritedFrom,
                IsLocalShadow = vm.Mapping?.IsInherited ?? false
            };
        }

        private MapTriggerBase BuildTrigger()
        {
            switch (TriggerDeviceType)
            {
                case TriggerDeviceType.Keyboard:
                    // Only the first captured key becomes the trigger.
                    return TriggerKeyStrokes.Any() ? new MapTriggerKeyboard(TriggerKeyStrokes[0]) : null;
            }

            if (TriggerDeviceButton == HidButton.None)
            {
                return null;
            }

            switch (TriggerDeviceType)
            {
                case TriggerDeviceType.Microphone:
                case TriggerDeviceType.SPEECHMIKE:
                    return new MapTriggerSpeechmike(TriggerDeviceButton);
                case TriggerDeviceType.HandControl:
                case TriggerDeviceType.HANDCONTROL:
                    return new MapTriggerHandControl(TriggerDeviceButton);
                // Every other type, including LocalHIDButton and FootControl, gives a pedal
                // trigger.
                default:
                    return new MapTriggerPedal(TriggerDeviceButton);
            }
        }

        private MapActionBase BuildAction()
        {
            switch (SelectedAction)
            {
                case ActionKind.BuiltInCommand:
                    // -1 or an index past the ids gives no action, so Save reports the missing
                    // mapping.
                    return SelectedBuiltInCommandIndex >= 0 && SelectedBuiltInCommandIndex < _builtInCommandIds.Length
                        ? new MapActionBuiltInCommand(_builtInCommandIds[SelectedBuiltInCommandIndex], null)
                        : null;
                case ActionKind.Keystroke:
                    var keys = ParseKeys(KeyStrokes);
                    // Text without any valid key name gives no action.
                    return keys.Any() ? new MapActionKeyPress(keys) : null;
                case ActionKind.Command:
                    return string.IsNullOrEmpty(SelectedMacro) ? null : new MapActionMacro(SelectedMacro);
                default:
                    // A recording action is always built: the recording device follows the
                    // trigger's device type, and a negative index is read as 0, the first group or
                    // behaviour.
                    return new MapActionRecording(RecordingDeviceFor(TriggerDeviceType), RecordingGroups[Math.Max(SelectedRecordingGroupIndex, 0)],
                        RecordingBehaviors[Math.Max(SelectedRecordingBehaviorIndex, 0)]);
            }
        }

        private void LoadTrigger(MapTriggerBase trigger)
        {
            switch (trigger)
            {
                case MapTriggerKeyboard keyboard:
                    _triggerDeviceType = TriggerDeviceType.Keyboard;
                    TriggerKeyStrokes.Add(keyboard.Key);
                    break;
                case MapTriggerSpeechmike speechmike:
                    // A SpeechMike trigger always loads as Microphone, which BuildTrigger turns
                    // back into the same trigger type.
                    _triggerDeviceType = TriggerDeviceType.Microphone;
                    _triggerDeviceButton = speechmike.Button;
                    break;
                case MapTriggerHandControl handControl:
                    _triggerDeviceType = TriggerDeviceType.HandControl;
                    _triggerDeviceButton = handControl.Button;
                    break;
                case MapTriggerPedal pedal:
                    _triggerDeviceType = TriggerDeviceType.FootControl;
                    _triggerDeviceButton = pedal.Button;
                    break;
            }
        }

        private void LoadAction(MapActionBase action)
        {
            switch (action)
            {
                case MapActionBuiltInCommand command:
                    SelectAction(ActionKind.BuiltInCommand);
                    // An id no longer among the built-in ids yields -1, so the user must choose
                    // again before saving.
                    _selectedBuiltInCommandIndex = Array.IndexOf(_builtInCommandIds, command.OriginalCommandId);
                    break;
                case MapActionKeyPress keyPress:
                    SelectAction(ActionKind.Keystroke);
                    // Joined with ';' so that ParseKeys splits it back into the same keys.
                    _keyStrokes = string.Join(";", keyPress.Keys);
                    break;
                case MapActionMacro macro:
                    SelectAction(ActionKind.Command);
                    _selectedMacro = macro.DisplayName;
                    break;
                case MapActionRecording recording:
                    SelectAction(ActionKind.Recording);
                    // A group or behaviour not found in the arrays loads as the first one.
                    _selectedRecordingGroupIndex = Math.Max(Array.IndexOf(RecordingGroups, recording.RecordingGroup), 0);
                    _selectedRecordingBehaviorIndex = Math.Max(Array.IndexOf(RecordingBehaviors, recording.RecordingBehavior), 0);
                    break;
            }
        }

        private void SelectAction(ActionKind kind)
        {
            // A kind that is not offered, such as a built-in command mapping opened with recording
            // actions only, selects index 0.
            _selectedActionIndex = Math.Max(ActionKinds.IndexOf(kind), 0);
        }

        /// <summary>
        /// Names that are no FdKey are left out.
        /// </summary>
        private static List<FdKey> ParseKeys(string keyStrokes)
        {
            var keys = new List<FdKey>();
            // A null string yields no keys. Enum.TryParse here is case-sensitive and also accepts
            // a number, giving the FdKey with that value.
            foreach (var name in (keyStrokes ?? string.Empty).Split(';'))
            {
                if (!string.IsNullOrWhiteSpace(name) && Enum.TryParse(name.Trim(), out FdKey key))
                {
                    keys.Add(key);
                }
            }
            return keys;
        }

        private static RecordingDeviceType RecordingDeviceFor(TriggerDeviceType deviceType)
        {
            switch (deviceType)
            {
                case TriggerDeviceType.Keyboard:
                    return RecordingDeviceType.Keyboard;
                case TriggerDeviceType.Microphone:
                case TriggerDeviceType.SPEECHMIKE:
                    return RecordingDeviceType.SpeechMike;
                default:
                    // Any device type other than the keyboard and the two microphone types records
                    // from Microphone.
                    return RecordingDeviceType.Microphone;
            }
        }

        private static string ActionName(ActionKind kind)
        {
            switch (kind)
            {
                case ActionKind.BuiltInCommand:
                    return Localization.Get("ButtonMapping.Main.Action.BuiltInCommand");
                case ActionKind.Keystroke:
                    return Localization.Get("ButtonMapping.Main.Action.Keystroke");
                case ActionKind.Command:
                    return Localization.Get("ButtonMapping.Main.Action.Command");
                default:
                    return Localization.Get("ButtonMapping.Main.Action.Recording");
            }
        }
    }
}
