using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using ApplicationControl.Core;
using ApplicationInterfaceLib.Core;
using ApplicationInterfaceLib.Core.Macros;
using HidControl.Core;
using log4net;
using ResourceManagement;
using SelsaLia.Core.ButtonMapping;
using SelsaLia.Core.Macros;
using SelsaLia.Core.RecognizerMonitoring;
using SelsaLia.Core.UI.Pages;
using SelsaLia.Core.UI.ViewModel.MacroEditor.Actions;
using WelreVan.Common;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.ViewModel.MacroEditor
{
    /// <summary>
    /// The command manager: the user's command groups and their commands, read from the user
    /// settings. Adding or editing a group or a command opens its editor; what the editors save is
    /// written back into the user settings, which are saved, so the commands work at once.
    /// </summary>
    public class MainMacrosViewModel : BaseViewModel, IDisposable
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IPageFactory _pageFactory;
        private readonly UserSettingsMonitor _userSettingsMonitor;
        private readonly UserSessionDetails _sessionDetails;
        private readonly RecordingControl _recordingControl;
        private readonly ButtonMappingExecutor _btnExecutor;
        private readonly IUnifiedHidHandler _unifiedHidHandler;
        private readonly IMouseCapture _mouseCapture;
        private readonly MacroDuplicationList _duplicateList = new MacroDuplicationList();

        private MacroGroupModel _currentGroup;
        private bool _isMaximized;

        public MainMacrosViewModel(IPageFactory pageFactory, UserSettingsMonitor userSettingsMonitor, UserSessionDetails sessionDetails,
            RecordingControl recordingControl, ButtonMappingExecutor btnExecutor, IUnifiedHidHandler unifiedHidHandler, IMouseCapture mouseCapture)
        {
            _pageFactory = pageFactory;
            _userSettingsMonitor = userSettingsMonitor;
            _sessionDetails = sessionDetails;
            _recordingControl = recordingControl;
            _btnExecutor = btnExecutor;
            _unifiedHidHandler = unifiedHidHandler;
            _mouseCapture = mouseCapture;

            LoadGroups();
            _userSettingsMonitor.ChangeDetected += UserSettingsMonitor_ChangeDetected;
        }

        public event EventHandler<MacroViewModel> ShowMacro;

        public event EventHandler<MacroGroupViewModel> ShowCommandGroupWindow;

        public event EventHandler CloseWindow;

        public event EventHandler MinimizeWindow;

        public event EventHandler ResizeWindow;

        public string WindowIdentifier { get; set; }

        public bool IsMaximized
        {
            get => _isMaximized;
            set
            {
                _isMaximized = value;
                NotifyPropertyChanged(nameof(IsMaximized));
            }
        }

        public ObservableCollection<MacroGroupModel> Groups { get; } = new ObservableCollection<MacroGroupModel>();

        public MacroGroupModel CurrentGroup
        {
            get => _currentGroup;
            set
            {
                _currentGroup = value;
                NotifyPropertyChanged(nameof(CurrentGroup));
            }
        }

        /// <summary>
        /// Choosing a command in the list opens it in the editor.
        /// </summary>
        public MacroModel SelectedMacro
        {
            get => null;
            set
            {
                if (value != null)
                {
                    OpenMacro(value);
                }
                NotifyPropertyChanged(nameof(SelectedMacro));
            }
        }

        /// <summary>
        /// The commands of all groups by name, rebuilt whenever the groups are read.
        /// </summary>
        public MacroDuplicationList DuplicateList => _duplicateList;

        public ICommand AddMacroCommand => new Command(() => OpenMacro(null));

        public ICommand AddCommandGroup => new Command(() =>
        {
            var vm = new MacroGroupViewModel(null, false, Groups.Select(g => g.DisplayForm), _userSettingsMonitor, _recordingControl, _btnExecutor,
                _unifiedHidHandler, _mouseCapture);
            vm.MacroGroupSaved += (sender, e) => SaveGroup(e.Value);
            ShowCommandGroupWindow?.Invoke(this, vm);
        });

        public ICommand CloseCommand => new Command(() => CloseWindow?.Invoke(this, EventArgs.Empty));

        public ICommand MinimizeCommand => new Command(() => MinimizeWindow?.Invoke(this, EventArgs.Empty));

        public ICommand ResizeCommand => new Command(() => ResizeWindow?.Invoke(this, EventArgs.Empty));

        /// <summary>
        /// Applies the availability chosen for a command to it.
        /// </summary>
        public static void EditMacroAvailability(MacroModel macro, MacroAvailabilityViewModel vm, ApplicationListLoader appListLoader)
        {
            MacroViewModel.EditMacroAvailability(macro.Macro, vm, appListLoader);
        }

        /// <summary>
        /// Stores what a command editor applies: the command, changed or new, goes into the
        /// editor's group (and out of the one it was in), and the settings are saved. The stored
        /// command is returned; null when nobody is signed in.
        /// </summary>
        public void SaveMacroUsing(MacroViewModel vm, MacroModel original, out MacroModel result)
        {
            result = null;
            var group = Groups.FirstOrDefault(g => g == vm.Group) ?? Groups.FirstOrDefault(g => g.DisplayForm == vm.Group.DisplayForm);
            if (group == null)
            {
                group = vm.Group;
                Groups.Add(group);
            }

            var macro = original == null ? new Macro() : original.Macro.CloneShallow();
            // The edited command keeps the original's id, so it replaces the original below.
            if (original != null)
            {
                macro.MacroID = original.Macro.MacroID;
            }
            macro.DisplayForm = vm.Name?.Trim();
            macro.Grammar = vm.Grammar;
            macro.Description = vm.Description;
            macro.IsHidden = vm.IsHidden;
            macro.DoNotRequirePauses = vm.DoNotRequirePauses;
            macro.Variables = vm.Variables.ToDictionary(v => v.Key, v => v.Value);
            macro.Action = vm.RetrieveAction();

            // The availability editor works on a copy; without one the command keeps its own.
            var availability = vm.MacroAvailability?.Macro;
            if (availability != null && availability != original?.Macro)
            {
                macro.AvailabilityFromGroup = availability.AvailabilityFromGroup;
                macro.WindowNames = availability.WindowNames;
                macro.Applications = availability.Applications;
                macro.ApplicationsBlacklist = availability.ApplicationsBlacklist;
            }

            foreach (var g in Groups)
            {
                g.MacroGroup.Macros.RemoveAll(m => m.MacroID == macro.MacroID);
                g.Macros.RemoveAll(m => m.Macro.MacroID == macro.MacroID);
            }

            var model = new MacroModel(macro);
            group.MacroGroup.Macros.Add(macro);
            group.Macros.Add(model);
            CurrentGroup = group;

            if (SaveGroups())
            {
                result = model;
            }
        }

        /// <summary>
        /// A group editor's result: the new group with its name and availability.
        /// </summary>
        private void SaveGroup(MacroGroupViewModel vm)
        {
            var model = new MacroGroupModel(new MacroGroup());
            Groups.Add(model);

            var group = model.MacroGroup;
            group.DisplayForm = vm.GroupName?.Trim();
            group.WindowNames = vm.Availability == AvailabilityType.WindowTitle
                ? vm.WindowTitle.Split(';').Select(t => t.Trim()).Where(t => t.Length > 0).ToList()
                : new List<string>();
            var apps = vm.Applications?.Select(a => a.Application).ToList() ?? new List<MacroApplication>();
            group.Applications = vm.Availability == AvailabilityType.Application ? apps : new List<MacroApplication>();
            group.ApplicationsBlacklist = vm.Availability == AvailabilityType.ApplicationBlacklist ? apps : new List<MacroApplication>();

            CurrentGroup = model;
            SaveGroups();
        }

        private void OpenMacro(MacroModel macro)
        {
            ShowMacro?.Invoke(this, CreateMacroEditor(macro?.Macro.DisplayForm, macro));
        }

        /// <summary>
        /// An editor for the command (null for a new one named name) whose changes are stored here.
        /// </summary>
        internal MacroViewModel CreateMacroEditor(string name, MacroModel macro)
        {
            var group = macro == null ? CurrentGroup : Groups.FirstOrDefault(g => g.Macros.Contains(macro));
            var vm = new MacroViewModel(name, macro, Groups.ToList(), group ?? CurrentGroup, _userSettingsMonitor, _recordingControl, _btnExecutor,
                _unifiedHidHandler, _mouseCapture);
            vm.ApplyingChanges += SaveMacroUsing;
            return vm;
        }

        /// <summary>
        /// The user's own groups and commands (inherited ones stay with their owner) go into the
        /// user settings, which are saved; the settings monitor then tells the command manager.
        /// </summary>
        private bool SaveGroups()
        {
            var bundle = CommonResourceProvider.Instance.GetBundle();
            if (bundle.UserSettings == null)
            {
                _log.Warn("nobody is signed in; the commands are not saved");
                return false;
            }

            var groups = Groups.Select(g => g.MacroGroup).Where(g => !g.IsInherited).Select(g =>
            {
                var own = g.CloneShallow();
                own.Macros = g.Macros.Where(m => !m.IsInherited).ToList();
                return own;
            });
            var settings = bundle.UserSettings;
            settings.setProperty(UserSettingsConstants.CoreMacrosJsonSerialization, MacroGroupSerialization.Serialize(groups));
            if (bundle.UserManager != null)
            {
                bundle.UserManager.AsyncSaveSettings(settings, _sessionDetails);
            }

            _log.Info($"saving {Groups.Count} command groups");
            return true;
        }

        private void LoadGroups()
        {
            var current = CurrentGroup?.DisplayForm;
            Groups.Clear();
            foreach (var group in _userSettingsMonitor.GetMacros())
            {
                Groups.Add(new MacroGroupModel(group));
            }

            // Commands need a group to go in: a user without any gets one named after them.
            if (Groups.Count == 0)
            {
                Groups.Add(new MacroGroupModel(new MacroGroup { DisplayForm = Localization.GetFormat("Macros.Main.Group.ReservedName", _sessionDetails?.LoginName) }));
            }

            _duplicateList.Build(Groups);
            CurrentGroup = Groups.FirstOrDefault(g => g.DisplayForm == current) ?? Groups.First();
        }

        private void UserSettingsMonitor_ChangeDetected(object sender, EventArgs e)
        {
            UiThreadUtil.Invoke(LoadGroups);
        }

        public void Dispose()
        {
            _userSettingsMonitor.ChangeDetected -= UserSettingsMonitor_ChangeDetected;
        }
    }
}
