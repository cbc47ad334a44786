/*
 * Edits one macro as a view model: its name, grammar, description, flags, variables and an ordered
 * list of step view models built from the macro's action tree. The constructors load a MacroModel
 * through extractActions and getActionViewModel. The add commands, drag and drop (UpdateActions),
 * cut/copy/paste and delete then change Actions, and every change runs through
 * Actions_CollectionChanged, which renumbers steps and sets IsDirty. Save and Apply both go
 * through DoApplyChanges: it validates this model and each step, checks for duplicate names, then
 * raises ApplyingChanges so a subscriber produces the stored MacroModel, while RetrieveAction
 * flattens the steps into an ActionSequence. Inherited macros load read-only, and most commands
 * cannot execute for them.
 */
namespace SelsaLia.Core.UI.ViewModel.MacroEditor
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;
    using System.Reflection;
    using System.Threading.Tasks;
    using System.Windows.Input;

    using ApplicationControl.Core;
    using ApplicationInterfaceLib.Core.Macros;

    using SelsaLia.Core.Macros;
    using SelsaLia.Core.UI.Converters;
    using static SelsaLia.Core.UI.Element.MMListView;
    using SelsaLia.Core.UI.ViewModel.MacroEditor.Actions;

    using FluentValidation;
    using FluentValidation.Results;

    using HidControl;

    using log4net;

    using global::WelreVan.Common.Core;
    using WelreVan = global::WelreVan;

    using ResourceManagement;

    using Xamarin.Forms;
    using Command = Xamarin.Forms.Command;

    public class MacroViewModel : BaseViewModel
    {
        /// <summary>
        /// The logger is keyed to the declaring type and is used by Save to record clean and dirty
        /// save attempts.
        /// </summary>
        private static readonly log4net.ILog _log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Built once in the constructor from every group passed in, then handed to the
        /// duplicate-name popup check in DoApplyChanges.
        /// </summary>
        private readonly MacroDuplicationList _dupeList = new MacroDuplicationList();

        private readonly MacroDuplicateConverter _dupConverter = new MacroDuplicateConverter();

        /// <summary>
        /// Static, so one converter is shared by all instances; it turns a group plus a macro into
        /// the availability text shown to the user.
        /// </summary>
        private static readonly AvailabilityConverter _availabilityConverter = new AvailabilityConverter();

        private readonly UserSettingsMonitor _userSettingsMonitor;

        private readonly ApplicationListLoader _appListLoader;
        private readonly RecognizerMonitoring.RecordingControl _recordingControl;
        private readonly ButtonMapping.ButtonMappingExecutor _btnExecutor;
        private readonly HidControl.IHidHandler _unifiedHidHandler;

        private readonly IMouseCapture _mouseCapture;

        /// <summary>
        /// Clipboard for step cut/copy/paste: copy stores a clone, cut stores the live step, and
        /// paste always inserts a further clone.
        /// </summary>
        private BaseActionViewModel _copiedAction;

        /// <summary>
        /// Set by cut and cleared by the first paste that follows, so only that paste removes the
        /// cut step from its old position.
        /// </summary>
        private bool _removeOnPaste;

        private bool _instructionsVisible;

        private bool _isMaximized;

        private string _windowTitle;

        /// <summary>
        /// Set through MacroAvailability by SaveAvailability; while non-null it takes precedence
        /// over SourceMacro as the availability source.
        /// </summary>
        private MacroModel _macroChangedAvailability;

        private MacroGroupModel _group;

        private bool _isDeleteVisible;

        public bool IsDeleteVisible
        {
            get => _isDeleteVisible;

            set
            {
                _isDeleteVisible = value;
                NotifyPropertyChanged(nameof(IsDeleteVisible));
            }
        }

        private bool _isMouseOver;

        /// <summary>
        /// The delete icon is shown only while the pointer is over the item and no lock icon from
        /// LockData is set.
        /// </summary>
        public bool IsMouseOver
        {
            get => _isMouseOver;

            set
            {
                _isMouseOver = value;
                IsDeleteVisible = _isMouseOver && WarningBannerIcon == null;
                NotifyPropertyChanged(nameof(IsMouseOver));
            }
        }

        private bool _advancedMode;

        private string _grammar;

        private bool _doNotRequirePauses;

        private bool _isHidden;

        private string _description;

        private bool _isSaveEnabled;

        private string _availabilityDisplayText;

        private string _name;

        /// <summary>
        /// The handler gets the current stored macro (SourceMacro, which is null for a new macro)
        /// and returns the saved result through the out parameter; a null result makes
        /// DoApplyChanges report failure.
        /// </summary>
        public delegate void ApplyingChangesEventHandler(MacroViewModel vm, MacroModel original, out MacroModel result);

        private bool _isInherited;

        private string _warningBannerMessage;

        private string _warningBannerIcon;

        private string _variableKey;

        private string _variableValue;

        private Command _addVariableCommand;

        private ICommand _deleteVariableCommand;

        private ICommand _editVariableCommand;

        private ICommand _variableLostFocusCommand;

        private Command _shiftClickTitle;

        public Func<ValidationFailure, Task<bool>> ShowError;

        /// <summary>
        /// The constructor subscribes Actions_CollectionChanged on the instance that exists at
        /// construction, so a collection assigned later would not renumber steps or set IsDirty.
        /// </summary>
        public SafeObservableCollection<BaseActionViewModel> Actions { get; set; } = new SafeObservableCollection<BaseActionViewModel>();

        /// <summary>
        /// Filled from the macro's variable dictionary; for an existing macro, later adds and
        /// removes set IsDirty through a handler attached after the initial fill.
        /// </summary>
        public ObservableCollection<Variable> Variables { get; } = new ObservableCollection<Variable>();

        public enum MacroTab
        {
            Steps,

            Details,
        }

        /// <summary>
        /// The Steps tab is selected when the editor opens.
        /// </summary>
        private MacroTab? _selectedTab = MacroTab.Steps;

        /// <summary>
        /// Leaves every readonly dependency null and subscribes no handlers.
        /// </summary>
        private MacroViewModel()
        {
        }

        internal List<MacroGroupModel> AllGroups { get; set; }

        /// <summary>
        /// Uses the macro's DisplayForm as the name; with a null macro the name is null and the
        /// main constructor leaves Name unset.
        /// </summary>
        public MacroViewModel(
            MacroModel macro,
            List<MacroGroupModel> allGroups,
            MacroGroupModel groupViewModel,
            UserSettingsMonitor userSettingsMonitor,
            RecognizerMonitoring.RecordingControl recordingControl,
            ButtonMapping.ButtonMappingExecutor btnExecutor,
            IHidHandler unifiedHidHandler,
            IMouseCapture mouseCapture
            )
            : this(macro?.Macro.DisplayForm, macro, allGroups, groupViewModel, userSettingsMonitor, recordingControl, btnExecutor, unifiedHidHandler, mouseCapture)
        {
        }

        /// <summary>
        /// Main constructor: stores dependencies, resolves the stored group and macro, then loads
        /// properties, steps and variables when a macro is given, and finally wires command
        /// re-evaluation.
        /// </summary>
        public MacroViewModel(
            string macroName,
            MacroModel macro,
            List<MacroGroupModel> allGroups,
            MacroGroupModel group,
            UserSettingsMonitor userSettingsMonitor,
            RecognizerMonitoring.RecordingControl recordingControl,
            ButtonMapping.ButtonMappingExecutor btnExecutor,
            IHidHandler unifiedHidHandler,
            IMouseCapture mouseCapture)
        {
            _recordingControl = recordingControl;
            _btnExecutor = btnExecutor;
            _unifiedHidHandler = unifiedHidHandler;
            _userSettingsMonitor = userSettingsMonitor;

            // Each editor creates and initializes its own application list; SaveAvailability later
            // reads its Applications.
            _appListLoader = new ApplicationListLoader();
            _appListLoader.Initialize();

            _mouseCapture = mouseCapture;
            AllGroups = allGroups;

            // SourceGroup and SourceMacro are found by MacroID among allGroups rather than taken
            // from the macro argument, so they refer to the instances held in those groups.
            this.SourceGroup = allGroups.FirstOrDefault(g => g.Macros.Any(m => m.Macro.MacroID == macro?.Macro.MacroID));
            this.SourceMacro = this.SourceGroup?.Macros.FirstOrDefault(m => m.Macro.MacroID == macro?.Macro.MacroID);

            // The add title is the default and is replaced by the edit title below when a macro is
            // given.
            WindowTitle = Localization.Get("Macros.Add.WindowTitle");
            if (macroName != null)
            {
                // These assignments go through the property setters, so they raise notifications,
                // run validation and set IsDirty during construction.
                Name = macroName;
            }

            // With no group given, the first group is used; First throws on an empty list.
            Group = group ?? allGroups.First();
            _dupeList.Build(allGroups);

            // Subscribed before the existing steps are loaded, so from here on every change to
            // Actions renumbers steps, sets IsDirty and re-evaluates commands.
            Actions.CollectionChanged += Actions_CollectionChanged;

            if (macro != null)
            {
                WindowTitle = Localization.Get("Macros.Edit.WindowTitle");
                Grammar = macro.Macro.Grammar;
                IsInherited = macro.Macro.IsInherited;
                DoNotRequirePauses = macro.DoNotRequirePauses;
                IsHidden = macro.Macro.IsHidden;
                Description = macro.Macro.Description;

                this.Actions.Clear();
                // Steps of an inherited macro load read-only; an action type without a matching
                // step view model throws NotSupportedException out of the constructor.
                this.Actions.AddRange(extractActions(macro.Macro.Action, IsInherited));

                foreach (var variable in macro.Macro.Variables.Keys)
                {
                    this.Variables.Add(new Variable { Key = variable, Value = macro.Macro.Variables[variable] });
                }

                // Attached after the initial fill so loading variables does not count as an edit.
                this.Variables.CollectionChanged += (s, a) => 
                { 
                    IsDirty = true;
                };

                // LockData supplies the banner; a non-null icon also keeps the delete icon hidden
                // in IsMouseOver.
                if (macro.LockData != null)
                {
                    WarningBannerMessage = macro.LockData.Banner;
                    WarningBannerIcon = macro.LockData.LockIconPath;
                }

                // Numbers the loaded steps explicitly, with comment steps skipped.
                UpdateSequenceNumbers();
            }

            // The instructions placeholder is shown only while there are no steps.
            InstructionsVisible = Actions.Count == 0;

            // No override exists yet, so this reads SourceMacro; for a new macro it is null and
            // the availability text stays unset.
            if (MacroAvailability != null)
            {
                var availability = (string)_availabilityConverter.Convert(Group.MacroGroup, MacroAvailability?.Macro, typeof(string), false, false);
                // A non-empty blacklist prefixes the converter text with "Available everywhere
                // except: ".
                var extraInfo = MacroAvailability?.Macro.ApplicationsBlacklist?.Count > 0 ? "Available everywhere except: " : string.Empty;
                AvailabilityDisplayText = extraInfo + availability;
            }

            this.SaveEnabled = true;

            // Save and Apply re-query their can-execute state whenever HasErrors changes.
            PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(HasErrors))
                {
                    SaveCommand.ChangeCanExecute();
                    ApplyCommand.ChangeCanExecute();
                }
            };
        }

        public MacroDuplicationList DuplicationList => _dupeList;

        public bool InstructionsVisible
        {
            get => _instructionsVisible;
            set
            {
                _instructionsVisible = value;
                NotifyPropertyChanged(nameof(InstructionsVisible));
            }
        }

        public bool IsMaximized
        {
            get => _isMaximized;
            set
            {
                _isMaximized = value;
                NotifyPropertyChanged(nameof(this.IsMaximized));
            }
        }

        public string WindowTitle
        {
            get => _windowTitle;
            set
            {
                _windowTitle = value;
                NotifyPropertyChanged(nameof(WindowTitle));
            }
        }

        /// <summary>
        /// Returns the edited availability if SaveAvailability has produced one, otherwise the
        /// stored macro. Setting it sets IsDirty but raises no change notification.
        /// </summary>
        public MacroModel MacroAvailability
        {
            get => _macroChangedAvailability ?? this.SourceMacro;
            set
            {
                _macroChangedAvailability = value;
                this.IsDirty = true;
            }
        }

        /// <summary>
        /// Handles three shapes: null gives an empty list, a single non-sequence action gives one
        /// step, and a sequence gives one step per inner action in order. Each step comes from
        /// getActionViewModel with the same read-only flag.
        /// </summary>
        private SafeObservableCollection<BaseActionViewModel> extractActions(IMacroAction action, bool isReadOnly)
        {
            var toReturn = new SafeObservableCollection<BaseActionViewModel>();
            if (action == null)
            {
                return toReturn;
            }

            var sequence = action as ActionSequence;
            if (sequence == null)
            {
                var actionVm = getActionViewModel(action, isReadOnly);
                if (actionVm != null)
                {
                    toReturn.Add(actionVm);
                }

                return toReturn;
            }

            if (sequence.Actions == null)
            {
                return toReturn;
            }

            foreach (var innerAction in sequence.Actions)
            {
                var actionVm = getActionViewModel(innerAction, isReadOnly);
                if (actionVm != null)
                {
                    toReturn.Add(actionVm);
                }
            }

            return toReturn;
        }

        /// <summary>
        /// Maps a model action to its step view model. The legacy insert-text check stands outside
        /// the else-if chain, so a legacy action keeps its TextSnippetViewModel unless it also
        /// matches a later type. Anything unmatched throws NotSupportedException. The step is then
        /// hooked so its dirty flag sets this IsDirty, its refresh requests redraw Actions on the
        /// UI thread, and any property change other than HasErrors or Errors re-runs validation,
        /// because validation itself updates those two.
        /// </summary>
        private BaseActionViewModel getActionViewModel(IMacroAction action, bool isReadOnly)
        {
            BaseActionViewModel vm = null;

            if (action is ActionInsertText_Legacy)
            {
                vm = new TextSnippetViewModel((ActionInsertText_Legacy)action);
            }

            if (action is ActionText)
            {
                vm = new TextSnippetViewModel((ActionText)action);
            }
            else if (action is ActionWait)
            {
                vm = new DelayViewModel((ActionWait)action);
            }
            else if (action is ActionPressKeys)
            {
                vm = new KeyPressViewModel(_recordingControl, _btnExecutor, (ActionPressKeys)action, _unifiedHidHandler);
            }
            else if (action is ActionMouse)
            {
                vm = new MouseViewModel((ActionMouse)action);
            }
            else if (action is ActionWindow)
            {
                vm = new WindowViewModel((ActionWindow)action);
            }
            else if (action is ActionBuiltInCommand)
            {
                vm = new BuiltInCommandViewModel((ActionBuiltInCommand)action);
            }
            else if (action is ActionComment)
            {
                vm = new CommentViewModel((ActionComment)action);
            }

            if (vm == null)
            {
                throw new NotSupportedException("This command contains Microsoft Windows only actions such as scripting. Windows only actions are not viewable or changeable on macOS.");
            }

            vm.IsDirtyChanged += (s, v) => { IsDirty = true; };
            vm.RefreshList += () => UiThreadUtil.Invoke(Actions.Refresh);
            vm.PropertyChanged += (s, a) =>
            {
                if (a.PropertyName != nameof(HasErrors) && a.PropertyName != nameof(Errors))
                {
                    ForceValidation();
                }
            };
            // A loaded step starts in the editor's current advanced mode.
            vm.AdvancedMode = AdvancedMode;


            vm.IsReadOnly = isReadOnly;
            return vm;
        }

        /// <summary>
        /// A null value is ignored. The edit goes into a new MacroModel built from a shallow clone
        /// of the stored macro, or into an empty one for a new macro, rather than into
        /// SourceMacro's own Macro object. Assigning MacroAvailability sets IsDirty, and the
        /// display text is then rebuilt the same way as in the constructor.
        /// </summary>
        internal void SaveAvailability(MacroAvailabilityViewModel value)
        {
            if (value != null)
            {
                MacroAvailability = this.SourceMacro == null ? new MacroModel() : new MacroModel(this.SourceMacro.Macro.CloneShallow());

                MainMacrosViewModel.EditMacroAvailability(MacroAvailability, value, _appListLoader);
                var availability = (string)_availabilityConverter.Convert(Group.MacroGroup, MacroAvailability.Macro, typeof(string), false, false);
                var extraInfo = MacroAvailability?.Macro.ApplicationsBlacklist?.Count > 0 ? "Available everywhere except: " : string.Empty;
                AvailabilityDisplayText = extraInfo + availability;
            }
        }

        /// <summary>
        /// Copies existing step view models through getActionViewModel's Clone overload; unlike the
        /// model-based overload, it attaches no dirty, refresh or validation handlers.
        /// </summary>
        private ObservableCollection<BaseActionViewModel> extractActions(ObservableCollection<BaseActionViewModel> actions, bool isReadOnly)
        {
            var toReturn = new ObservableCollection<BaseActionViewModel>();
            if (actions != null)
            {
                foreach (var action in actions)
                {
                    toReturn.Add(getActionViewModel(action, isReadOnly));
                }
            }

            return toReturn;
        }

        /// <summary>
        /// A null clone is passed back unchanged; otherwise the copy takes the given read-only flag
        /// and the current advanced mode.
        /// </summary>
        private BaseActionViewModel getActionViewModel(BaseActionViewModel action, bool isReadOnly)
        {
            var result = (BaseActionViewModel)action.Clone();

            if (result != null)
            {
                result.IsReadOnly = isReadOnly;
                result.AdvancedMode = AdvancedMode;
            }

            return result;
        }

        public Guid RuntimeUID { get; private set; }
        /// <summary>
        /// SourceGroup and SourceMacro are replaced only after ApplyingChanges returns a non-null
        /// result in DoApplyChanges.
        /// </summary>
        public MacroGroupModel SourceGroup { get; private set; }
        public MacroModel SourceMacro { get; private set; }

        public MacroGroupModel Group
        {
            get => _group;

            set
            {
                // Assigning the same group neither notifies nor sets IsDirty.
                if (_group == value)
                {
                    return;
                }

                _group = value;
                NotifyPropertyChanged(nameof(Group));
                IsDirty = true;
            }
        }

        /// <summary>
        /// Switching mode appends the localized suffix to WindowTitle or removes every occurrence
        /// of it, pushes the mode to each step, then refreshes Actions so the list redraws.
        /// </summary>
        public bool AdvancedMode
        {
            get => _advancedMode;

            set
            {
                if (_advancedMode == value)
                {
                    return;
                }

                _advancedMode = value;
                if (AdvancedMode)
                {
                    WindowTitle += Localization.Get("Common.AdvancedModeWindowTitle");
                }
                else
                {
                    WindowTitle = WindowTitle.Replace(Localization.Get("Common.AdvancedModeWindowTitle"), "");
                }

                foreach (var action in Actions)
                {
                    action.AdvancedMode = AdvancedMode;
                }

                Actions.Refresh();
                NotifyPropertyChanged(nameof(AdvancedMode));
            }
        }

        public string Grammar
        {
            get => _grammar;

            set
            {
                // An unchanged grammar neither notifies nor sets IsDirty.
                if (_grammar == value)
                {
                    return;
                }

                _grammar = value;
                NotifyPropertyChanged(nameof(Grammar));
                IsDirty = true;
            }
        }

        public bool DoNotRequirePauses
        {
            get => _doNotRequirePauses;

            set
            {
                // IsDirty is assigned, not just raised: a value equal to the old one sets IsDirty
                // to false even if other edits were pending.
                var oldValue = _doNotRequirePauses;
                _doNotRequirePauses = value;
                NotifyPropertyChanged(nameof(DoNotRequirePauses));
                IsDirty = oldValue != value;
            }
        }

        public bool IsHidden
        {
            get => _isHidden;

            set
            {
                // Any assignment sets IsDirty, even an unchanged value; Description below does the
                // same.
                _isHidden = value;
                NotifyPropertyChanged(nameof(IsHidden));
                IsDirty = true;
            }
        }

        public string Description
        {
            get => _description;

            set
            {
                _description = value;
                NotifyPropertyChanged(nameof(Description));
                IsDirty = true;
            }
        }

        public bool SaveEnabled
        {
            get => _isSaveEnabled;

            set
            {
                _isSaveEnabled = value;
                NotifyPropertyChanged(nameof(SaveEnabled));
            }
        }

        public string AvailabilityDisplayText
        {
            get => _availabilityDisplayText;
            set
            {
                _availabilityDisplayText = value;
                NotifyPropertyChanged(nameof(AvailabilityDisplayText));
            }
        }

        public string Name
        {
            get => _name;

            set
            {
                // IsDirty is assigned from the comparison before the new name is stored, so
                // re-entering the same name sets it to false. The dependent name properties are
                // re-notified and validation re-runs.
                IsDirty = _name != value;
                _name = value;
                NotifyPropertyChanged(nameof(Name));
                NotifyPropertyChanged(nameof(this.IsMultiWordName));
                NotifyPropertyChanged(nameof(this.RequirePauseToolTip));
                ForceValidation();
            }
        }

        /// <summary>
        /// True only for a non-inherited name whose trimmed text still contains a space, for
        /// example " open mail " trims to "open mail" and gives true, while "mail" gives false.
        /// </summary>
        public bool IsMultiWordName => !IsInherited && Name != null && Name.Trim().Contains(" ");

        /// <summary>
        /// Inherited macros and multi-word names get no tooltip; only a single-word name shows the
        /// short-name hint about pauses.
        /// </summary>
        public string RequirePauseToolTip
        {
            get
            {
                if (IsInherited)
                {
                    return null;
                }

                return !IsMultiWordName ? Localization.Get("Macros.Edit.RequirePauses.Tooltip.ShortName") : null;
            }
        }

        public bool IsInherited
        {
            get => _isInherited;
            // Private: set once from the loaded macro. Touching SaveCommand and ApplyCommand here
            // also creates them lazily.
            private set
            {
                _isInherited = value;
                SaveCommand.ChangeCanExecute();
                ApplyCommand.ChangeCanExecute();
            }
        }

        /// <summary>
        /// A Source of -1 marks a drop from the step palette, which is passed to the given command
        /// with the drop data so addAction inserts at Destination. Any other Source is a reorder
        /// whose target is clamped to the last index: with 3 steps and Destination 5, the step
        /// moves to index 2.
        /// </summary>
        public void UpdateActions(DropItemData data, ICommand command)
        {
            if (data == null)
            {
                return;
            }

            if (data.Source != -1)
            {
                var oldIndex = data.Source;
                var newIndex = data.Destination > Actions.Count - 1 ? Actions.Count - 1 : data.Destination;
                Actions?.Move(oldIndex, newIndex);
            }
            else if (!string.IsNullOrEmpty(data.ActionType) && command != null)
            {
                command.Execute(data);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the VM has unsaved changes.
        /// </summary>
        public bool IsDirty { get; private set; }

        public string WarningBannerMessage
        {
            get => _warningBannerMessage;
            set
            {
                _warningBannerMessage = value;
                NotifyPropertyChanged(nameof(WarningBannerMessage));
            }
        }

        public string WarningBannerIcon
        {
            get => _warningBannerIcon;
            set
            {
                _warningBannerIcon = value;
                NotifyPropertyChanged(nameof(WarningBannerIcon));
            }
        }

        public string VariableKey
        {
            get => _variableKey;
            set
            {
                _variableKey = value;
                // Re-queries AddVariableCommand, whose can-execute depends on the key text.
                AddVariableCommand?.ChangeCanExecute();
                NotifyPropertyChanged(nameof(VariableKey));
            }
        }

        public string VariableValue
        {
            get => _variableValue;
            set
            {
                _variableValue = value;
                NotifyPropertyChanged(nameof(VariableValue));
            }
        }

        /// <summary>
        /// Each read builds a new command, and none can execute for an inherited macro. Formatted
        /// text and script also create a TextSnippetViewModel, so all three add the same step type.
        /// </summary>
        public ICommand AddTextActionCommand =>
            new Command(e => addAction(new TextSnippetViewModel() { AdvancedMode = AdvancedMode }, e), e => !IsInherited);

        public ICommand AddFormattedTextActionCommand =>
            new Command(e => addAction(new TextSnippetViewModel() { AdvancedMode = AdvancedMode }, e), e => !IsInherited);

        public ICommand AddKeyPressActionCommand =>
            new Command(e => addAction(new KeyPressViewModel(_recordingControl, _btnExecutor, _unifiedHidHandler) { AdvancedMode = AdvancedMode }, e), e => !IsInherited);

        public ICommand AddWaitActionCommand =>
            new Command(e => addAction(new DelayViewModel() { AdvancedMode = AdvancedMode }, e), e => !IsInherited);

        public ICommand AddMouseActionCommand =>
            new Command(e => addAction(new MouseViewModel() { AdvancedMode = AdvancedMode }, e), e => !IsInherited);

        public ICommand AddWindowActionCommand =>
            new Command(e => addAction(new WindowViewModel { AdvancedMode = AdvancedMode }, e), e => !IsInherited);

        public ICommand AddBuiltInCommandActionCommand =>
            new Command(e => addAction(new BuiltInCommandViewModel() { AdvancedMode = AdvancedMode }, e), e => !IsInherited);

        public ICommand AddScriptActionCommand =>
            new Command(e => addAction(new TextSnippetViewModel { AdvancedMode = AdvancedMode }, e), e => !IsInherited);

        public ICommand AddCommentActionCommand =>
            new Command(e => addAction(new CommentViewModel { AdvancedMode = AdvancedMode }, e), e => !IsInherited);

        /// <summary>
        /// Raises ShowAccessibilityTapped with the current availability source; the subscriber
        /// receives MacroAvailability, which may be null for a new macro.
        /// </summary>
        public ICommand ChangeAvailabilityCommand => new Command(
            () => { this.ShowAccessibilityTapped?.Invoke(this, new WelreVan.Common.EventArgs<MacroModel>(this.MacroAvailability)); },
            () => !this.IsInherited);

        /// <summary>
        /// Cached. It can execute only for a non-blank key, while the body checks only for a
        /// non-empty one. The input fields are cleared after adding, and IsDirty is set explicitly
        /// because new macros have no Variables change handler.
        /// </summary>
        public Command AddVariableCommand => _addVariableCommand ?? (_addVariableCommand = new Command(
            _ =>
            {
                if (!string.IsNullOrEmpty(VariableKey))
                {
                    this.Variables.Add(new Variable { Key = VariableKey, Value = VariableValue });
                    VariableKey = string.Empty;
                    VariableValue = string.Empty;
                    IsDirty = true;
                }
            },
            e => !IsInherited && !string.IsNullOrWhiteSpace(VariableKey)));

        public ICommand DeleteVariableCommand
        {
            get
            {
                if (_deleteVariableCommand == null)
                {
                    // Removes the variable passed as the parameter. IsDirty is set only through
                    // the handler that existing macros attach to Variables.
                    _deleteVariableCommand = new Command(
                        (object param) =>
                        {
                            var v = param as Variable;
                            this.Variables.Remove(v);
                        },
                        e => !this.IsInherited);
                }

                return _deleteVariableCommand;
            }
        }

        public ICommand EditVariableCommand
        {
            get
            {
                if (_editVariableCommand == null)
                {
                    // Copies the current value into ValueEdit and enters edit mode;
                    // VariableLostFocusCommand later commits or discards nothing else.
                    _editVariableCommand = new Command(
                        (object param) =>
                        {
                            (param as Variable).ValueEdit = (param as Variable).Value;
                            (param as Variable).CurrentlyBeingEdited = true;
                        },
                        e => !this.IsInherited);
                }

                return _editVariableCommand;
            }
        }

        public ICommand VariableLostFocusCommand
        {
            get
            {
                if (_variableLostFocusCommand == null)
                {
                    // Has no can-execute check. It commits ValueEdit into Value only when the
                    // variable is in edit mode, then clears the edit buffer. Changing an item's
                    // value raises no CollectionChanged on Variables, so this does not set
                    // IsDirty.
                    _variableLostFocusCommand = new Command(
                        (object param) =>
                        {
                            var v = param as Variable;
                            if (v.CurrentlyBeingEdited)
                            {
                                v.CurrentlyBeingEdited = false;
                                v.Value = v.ValueEdit;
                                v.ValueEdit = null;
                            }
                        });
                }

                return _variableLostFocusCommand;
            }
        }

        public Command ShiftClickTitle =>
            _shiftClickTitle ?? (_shiftClickTitle = new Command(
                                 mapping =>
                                 {
                                     // Runs on the UI thread and toggles AdvancedMode only when
                                     // AdvancedModeIndicator reports the mode gesture.
                                     UiThreadUtil.Invoke(() =>
                                         {
                                             if (AdvancedModeIndicator.IsAdvancedModeEvent())
                                             {
                                                 AdvancedMode = !AdvancedMode;
                                             }
                                         });
                                 }));

        private ICommand _macroTabSelected;

        public MacroTab? SelectedTab
        {
            get => _selectedTab;
            set
            {
                _selectedTab = value;
                NotifyPropertyChanged(nameof(SelectedTab));
            }
        }

        /// <summary>
        /// Parses the tab name ignoring case, so "details" selects MacroTab.Details; a name that
        /// matches no member makes Enum.Parse throw ArgumentException.
        /// </summary>
        public ICommand MacroTabSelected =>
            _macroTabSelected ?? (_macroTabSelected = new Xamarin.Forms.Command<string>(tab => { SelectedTab = (MacroTab)Enum.Parse(typeof(MacroTab), tab, true); }));

        /// <summary>
        /// Command to be executed when an action has to be deleted (probably by clicking a delete icon). Requires one parameter with the action.
        /// </summary>
        public GenericCommand DeleteActionCommand => new GenericCommand(parameter =>
            {
                // Removes the step on the UI thread and updates the placeholder at once;
                // Actions_CollectionChanged also renumbers, sets IsDirty and updates it again
                // later.
                UiThreadUtil.Invoke(() =>
                {
                    Actions.Remove((BaseActionViewModel)parameter);
                    InstructionsVisible = Actions.Count == 0;
                });
            },
            e => !IsInherited);

        public Command CopyStepCommand =>
            new Command(parameter =>
            {
                // The clone is taken at copy time, so later edits to the original step do not
                // reach the clipboard.
                _copiedAction = (BaseActionViewModel)((BaseActionViewModel)parameter).Clone();
                _removeOnPaste = false;
            }, e => !IsInherited);

        public Command CutStepCommand =>
            new Command(parameter =>
            {
                // Cut only remembers the live step; it stays in the list until a paste removes it.
                _copiedAction = (BaseActionViewModel)parameter;
                _removeOnPaste = true;
            }, e => !IsInherited);

        /// <summary>
        /// Inserts a clone of the clipboard step before the target. Example: with A,B,C,D, cut B
        /// and paste before D gives oldIndex 3; after B is removed, cutIndex 1 is below 3, so the
        /// insert goes at index 2 and gives A,C,B,D. The clipboard keeps its step afterwards, so
        /// later pastes insert further clones.
        /// </summary>
        public Command PasteBeforeCommand =>
            new Command(parameter =>
            {
                if (_copiedAction == null)
                {
                    return;
                }

                // The index is read before a cut step is removed, and shifted down by one when the
                // cut step sat before the target.
                var oldIndex = Actions.IndexOf((BaseActionViewModel)parameter);
                if (_removeOnPaste)
                {
                    _removeOnPaste = false;
                    var cutIndex = Actions.IndexOf(_copiedAction);
                    Actions.Remove(_copiedAction);
                    if (cutIndex >= 0 && cutIndex < oldIndex)
                    {
                        oldIndex--;
                    }
                }

                var toAdd = _copiedAction.Clone() as BaseActionViewModel; // make sure we don't insert the same instance
                Actions.Insert(oldIndex, toAdd);
            }, e => !IsInherited);

        /// <summary>
        /// Same as paste-before, but the shift also applies when the cut step is the target itself,
        /// because removing it moves the insert point back. Example: A,B,C, cut B and paste after B
        /// gives oldIndex 1, cutIndex 1 &lt;= 1 so oldIndex becomes 0, and the insert at index 1
        /// restores A,B,C. Cutting A and pasting after C gives B,C,A.
        /// </summary>
        public Command PasteAfterCommand =>
            new Command(parameter =>
            {
                if (_copiedAction == null)
                {
                    return;
                }

                var oldIndex = Actions.IndexOf((BaseActionViewModel)parameter);
                if (_removeOnPaste)
                {
                    _removeOnPaste = false;
                    var cutIndex = Actions.IndexOf(_copiedAction);
                    Actions.Remove(_copiedAction);
                    if (cutIndex >= 0 && cutIndex <= oldIndex)
                    {
                        oldIndex--;
                    }
                }

                var toAdd = _copiedAction.Clone() as BaseActionViewModel; // make sure we don't insert the same instance

                // Guards against an index past the end of the list.
                if (Actions.Count >= oldIndex + 1)
                {
                    Actions.Insert(oldIndex + 1, toAdd);
                }
                else
                {
                    Actions.Add(toAdd);
                }
            }, e => !IsInherited);

        public ICommand GrammarCommand =>
            new Command(parameter =>
            {
                // Raises ShowGrammar with the current grammar text.
                this.ShowGrammar?.Invoke(this, new WelreVan.Common.EventArgs<string>(Grammar));
            }, e => !IsInherited);

        /// <summary>
        /// Raises ClosePageTriggered. Save and Cancel both close through this command.
        /// </summary>
        public ICommand ClosePage => new Command(() => ClosePageWindow());

        public ICommand OpenHelpUrl => new Command(() => HelpProvider.ShowHelp(HelpTopicIds.MacroEditor));

        public event EventHandler ResizeWindow;

        public ICommand Resize => new Command(() => { this.ResizeWindow?.Invoke(this, EventArgs.Empty); });

        public event EventHandler ClosePageTriggered;

        public event EventHandler<WelreVan.Common.EventArgs<MacroModel>> ShowAccessibilityTapped;

        public event EventHandler<WelreVan.Common.EventArgs<string>> ShowGrammar;

        /// <summary>
        /// Raised with an out parameter, so with several subscribers the result comes from the last
        /// one; with none the result stays null and applying fails.
        /// </summary>
        public event ApplyingChangesEventHandler ApplyingChanges;

        private void ClosePageWindow()
        {
            ClosePageTriggered?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Cached. It can execute only for a non-inherited macro without blocking validation
        /// errors, and is re-queried when HasErrors or IsInherited changes and through
        /// ReevaluteCommands.
        /// </summary>
        public virtual Command SaveCommand =>
            _saveCommand ?? (_saveCommand = new Command(
                                     () =>
                {
                    Save();
                }, () => !IsInherited && !HasValidationErrors));

        private Command _saveCommand;

        public Command ApplyCommand =>
            _applyCommand ?? (_applyCommand = new Command(
                                   () =>
                {
                    Apply();
                }, () => !IsInherited && !HasValidationErrors));

        private bool _hasValidationErrors;

        /// <summary>
        /// Set by ForceValidation, Validate(true), DoApplyChanges and Actions_CollectionChanged.
        /// The collection handler sets it when the list becomes empty, which blocks Save and Apply
        /// until a later validation recomputes it.
        /// </summary>
        public bool HasValidationErrors
        {
            get => _hasValidationErrors;

            set
            {
                _hasValidationErrors = value;
                NotifyPropertyChanged(nameof(this.HasValidationErrors));
            }
        }

        private Command _applyCommand;

        private Command _cancelCommand;

        private void ForceValidation()
        {
            // Runs on the UI thread. It validates this model and each step without setting
            // HasErrors, then counts only failures whose CustomState is not the Warning type, so
            // warnings never block saving.
            UiThreadUtil.Invoke(() =>
            {
                HasValidationErrors = false;
                NotifyPropertyChanged(nameof(this.HasValidationErrors));

                var result = Validate(false);
                HasValidationErrors = result.Errors
                                            .Where(kv => kv != null && (kv.CustomState == null || kv.CustomState?.ToString() != SelsaLia.Core.UI.Validations.ValidationType.Warning.ToString()))
                                            .Count() > 0;

                NotifyPropertyChanged(nameof(this.HasValidationErrors));
                this.ReevaluteCommands();
            });
        }

        /// <summary>
        /// Reads the Errors dictionary and is true when no entry holds a failure other than a
        /// warning; warning-only entries still count as valid.
        /// </summary>
        public bool IsValid =>
            Errors.Where(kv => kv.Value?.Any(x =>
                                        x.CustomState == null || x.CustomState?.ToString() != SelsaLia.Core.UI.Validations.ValidationType.Warning.ToString()) == true)
                  .Count() == 0;

        /// <summary>
        /// The order matters: HasErrors is cleared on this model and each step so the full Validate
        /// below repopulates fresh errors. Invalid input or a declined duplicate-name popup stops
        /// here with false. Otherwise ApplyingChanges produces the stored macro, and only a
        /// non-null result replaces SourceMacro and SourceGroup.
        /// </summary>
        private bool DoApplyChanges()
        {
            ForceValidation();
            this.HasErrors = false;
            foreach (var action in this.Actions)
            {
                action.HasErrors = false;
            }

            this.Validate();

            HasValidationErrors = !IsValid;
            if (!IsValid)
            {
                return false;
            }

            if (!_dupConverter.DisplayDuplicateWarningPopUp(this.Name, this.SourceMacro?.Macro.MacroID, this.Group.MacroGroup, _dupeList))
            {
                return false;
            }

            var result = (MacroModel)null;
            ApplyingChanges?.Invoke(this, this.SourceMacro, out result);
            if (result == null)
            {
                return false;
            }

            this.SourceMacro = result;
            this.SourceGroup = Group;

            return true;
        }

        private void Apply()
        {
            // A failed apply keeps IsDirty true; a successful one clears it.
            IsDirty = !DoApplyChanges();
        }

        /// <summary>
        /// ParentGroup sets AvailabilityFromGroup and, like Everywhere, clears all three lists.
        /// WindowTitle splits on ';' and trims, so "Mail; Notes" gives Mail and Notes. Application
        /// and ApplicationBlacklist keep only loader applications whose Id is checked in the list
        /// box, so checked entries missing from the loader are dropped. Any other availability
        /// value changes only AvailabilityFromGroup.
        /// </summary>
        public static void EditMacroAvailability(Macro macro, MacroAvailabilityViewModel vm, ApplicationListLoader appListLoader)
        {
            macro.AvailabilityFromGroup = vm.Availability == AvailabilityType.ParentGroup;
            if (vm.Availability == AvailabilityType.Everywhere || vm.Availability == AvailabilityType.ParentGroup)
            {
                macro.WindowNames = null;
                macro.Applications = null;
                macro.ApplicationsBlacklist = null;
            }
            else if (vm.Availability == AvailabilityType.WindowTitle)
            {
                var items = vm.WindowTitles.Split(';').Select(t => t.Trim());
                macro.WindowNames = items.Any() ? items.ToList() : null;
                macro.Applications = null;
                macro.ApplicationsBlacklist = null;
            }
            else if (vm.Availability == AvailabilityType.Application)
            {
                macro.ApplicationsBlacklist = null;
                macro.WindowNames = null;
                var checkedApps = vm.ApplicationsForListBox.Where(a => a.IsChecked).Select(a => a.Application.Id).ToList();
                macro.Applications = appListLoader.Applications.Values.Where(a => checkedApps.Contains(a.Id)).ToList();
            }
            else if (vm.Availability == AvailabilityType.ApplicationBlacklist)
            {
                macro.Applications = null;
                macro.WindowNames = null;
                var checkedApps = vm.ApplicationsForListBox.Where(a => a.IsChecked).Select(a => a.Application.Id).ToList();
                macro.ApplicationsBlacklist = appListLoader.Applications.Values.Where(a => checkedApps.Contains(a.Id)).ToList();
            }
        }

        /// <summary>
        /// Retrieve the actions from the viewmodel and convert them to be saved in the backend
        /// </summary>
        /// <returns>The Action based on child viewmodels, used to save action data in backend</returns>
        public virtual IMacroAction RetrieveAction()
        {
            // Each step maps back to one model action in list order. Every TextSnippetViewModel
            // becomes ActionInsertText_Legacy, even one loaded from ActionText, and the delay is
            // cast to int, which truncates any fraction. Parameter name and value are copied onto
            // each model action after it is added.
            var sequence = new ActionSequence();
            foreach (var action in this.Actions)
            {
                ActionBase actionModel = null;

                if (action is TextSnippetViewModel)
                {
                    actionModel = new ActionInsertText_Legacy { Text = ((TextSnippetViewModel)action).Text };
                }
                else if (action is DelayViewModel)
                {
                    var delayAction = (DelayViewModel)action;
                    actionModel = new ActionWait
                    {
                        Type = delayAction.DelayType.GetValueOrDefault(),
                        TimeInMilliseconds = (int)delayAction.Delay,
                        TimeInSecondsForWindow = delayAction.GetDelayForWindowInSeconds(),
                        WindowTitles = delayAction.WindowTitle,
                        FailWhenWindowNotFound = delayAction.FailWhenWindowNotFound,
                    };
                }
                else if (action is KeyPressViewModel)
                {
                    actionModel = new ActionPressKeys
                    {
                        Keys = ((KeyPressViewModel)action).Keys.Select(k => k.Key).ToList()
                    };
                }
                else if (action is MouseViewModel)
                {
                    var mouseAction = (MouseViewModel)action;
                    actionModel = new ActionMouse
                    {
                        X = mouseAction.X,
                        Y = mouseAction.Y,
                        Type = mouseAction.ActionType.GetValueOrDefault(),
                        OriginalWindowWidth = mouseAction.OriginalWindowWidth,
                        OriginalWindowHeight = mouseAction.OriginalWindowHeight,
                        Origin = (CoordinatesOrigin)mouseAction.Origin.Value,
                    };
                }
                else if (action is WindowViewModel)
                {
                    var windowAction = (WindowViewModel)action;
                    actionModel = new ActionWindow
                    {
                        WindowTitle = windowAction.WindowTitle,
                        Type = windowAction.ActionType.GetValueOrDefault()
                    };
                }
                else if (action is BuiltInCommandViewModel)
                {
                    var commandAction = (BuiltInCommandViewModel)action;
                    actionModel = new ActionBuiltInCommand
                    {
                        CommandId = commandAction.CommandId,
                        CommandParameter = commandAction.CommandParameter
                    };
                }
                else if (action is CommentViewModel)
                {
                    var commentAction = (CommentViewModel)action;
                    actionModel = new ActionComment { Comment = commentAction.Comment };
                }

                if (actionModel != null)
                {
                    sequence.Actions.Add(actionModel);
                }

                actionModel.ParameterName = action.ParameterName;
                actionModel.ParameterValue = action.ParameterValue;
            }

            return sequence;
        }

        /// <summary>
        /// Save the action if this action is dirty. Used as the the Save&Close and x close buttons both do the same stuff
        /// </summary>
        private void Save()
        {
            // A clean macro closes at once; a dirty one closes only if DoApplyChanges succeeds, so
            // a failed validation, a declined duplicate popup or a null apply result leaves the
            // window open.
            if (!IsDirty)
            {
                // is not dirty, just close the window
                _log.Info("User clicked SaveCommand on a clean macro. Just closing window. Macro name: " + this.Name);
                ClosePage?.Execute(null);
            }
            else
            {
                // dirty, save the action
                _log.Info("User clicked SaveCommand on macro window with name: " + this.Name);
                if (DoApplyChanges())
                {
                    ClosePage?.Execute(null);
                }
            }
        }

        public override ValidationResult Validate(bool setHasErrors = true)
        {
            // Validates this model through the base class and then each step with the same flag.
            // The returned result and HasValidationErrors come only from this model's own
            // validation, and step results are not merged in.
            var result = base.Validate(setHasErrors);

            foreach (var actionvm in this.Actions)
            {
                actionvm.Validate(setHasErrors);
            }

            if (setHasErrors)
            {
                HasValidationErrors = result.Errors.Where(kv => kv != null && (kv.CustomState == null || kv.CustomState?.ToString() != SelsaLia.Core.UI.Validations.ValidationType.Warning.ToString())).Count() > 0;
            }

            return result;
        }

        public ICommand CancelCommand => _cancelCommand ?? (_cancelCommand = new Command(
                 _ =>
                {
                    Cancel();
                }));

        private void Cancel()
        {
            // Closes without applying; IsDirty and the edits stay as they are.
            ClosePage?.Execute(null);
        }

        /// <summary>
        /// Raised after a step is appended, once the queued UI work runs.
        /// </summary>
        public event EventHandler<EventArgs> ScrollToEnd;

        /// <summary>
        /// Add a newly created action to the list of actions
        /// </summary>
        /// <param name="newControl">The new action, derived from <see cref="BaseActionViewModel" /></param>
        /// <param name="commandParam"></param>
        private void addAction(BaseActionViewModel newControl, object commandParam)
        {
            // Hooks a new step for list refresh and validation. Unlike loaded steps, it gets no
            // IsDirtyChanged handler, and changes to view-only properties such as Focus, Sequence
            // and highlighting also skip revalidation, so renumbering and focus moves do not
            // trigger it. A drop inserts at its Destination; otherwise the step is appended and
            // ScrollToEnd is queued to run after the list updates.
            newControl.RefreshList += () => UiThreadUtil.Invoke(Actions.Refresh);
            newControl.PropertyChanged += (s, a) =>
            {
                if (a.PropertyName != nameof(newControl.CommentImageSource)
                    && a.PropertyName != nameof(newControl.HighlightedColor)
                    && a.PropertyName != nameof(newControl.Focus)
                    && a.PropertyName != nameof(newControl.Sequence)
                    && a.PropertyName != nameof(newControl.HasErrors)
                    && a.PropertyName != nameof(newControl.Errors))
                {
                    ForceValidation();
                }
            };

            var dropData = commandParam as DropItemData;
            if (dropData != null)
            {
                Actions.Insert(dropData.Destination, newControl);
            }
            else
            {
                Actions.Add(newControl);
                UiThreadUtil.BeginInvoke(() => { ScrollToEnd?.Invoke(this, EventArgs.Empty); });
            }

            IsDirty = true;
        }

        /// <summary>
        /// Runs on every add, remove and move: it renumbers, sets IsDirty and blocks saving while
        /// the list is empty. The UI-thread part updates the placeholder and, when there are
        /// NewItems (also set for a move), clears focus on every step and focuses the first new
        /// one.
        /// </summary>
        private void Actions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateSequenceNumbers();
            IsDirty = true;
            HasValidationErrors = Actions.Count == 0;
            ReevaluteCommands();

            UiThreadUtil.BeginInvoke(() =>
            {
                InstructionsVisible = Actions.Count == 0;
                if (e.NewItems != null)
                {
                    UpdateHighlightedColor();
                    (e.NewItems[0] as BaseActionViewModel).GiveImmediateFocus();
                }
            });
        }

        /// <summary>
        /// Calculates the sequence numbers for all actions
        /// </summary>
        private void UpdateSequenceNumbers()
        {
            var stepNumber = 0;

            // Comment steps get no number and keep their Sequence; for Key, Comment, Wait the
            // numbers are "1" and "2".
            Actions.Where(arg => !(arg is CommentViewModel)).ToList().ForEach(a => a.Sequence = (++stepNumber).ToString());
        }

        public void UpdateHighlightedColor()
        {
           // Clears Focus on every step; the caller then gives focus to the one step that should
           // show as highlighted.
           Actions.ToList().ForEach(a => a.Focus = false);
        }

        public void GiveFocus(BaseActionViewModel viewModel)
        {
            // Focuses the given step directly; null throws here.
            viewModel.GiveImmediateFocus();
        }
    }
}
