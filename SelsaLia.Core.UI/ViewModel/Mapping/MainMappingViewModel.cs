using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using ApplicationControl.Core;
using ApplicationControl.Core.ButtonMapping.Actions;
using ApplicationControl.Core.Recording;
using ApplicationInterfaceLib.Core.Macros;
using HidControl;
using SelsaLia.Core.ButtonMapping;
using SelsaLia.Core.UI.Pages;
using SelsaLia.Core.UI.Pages.Mapping;
using log4net;
using ResourceManagement;
using WelreVan.Common.Core.Validation;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.ViewModel.Mapping
{
    /// <summary>
    /// The user's button mappings as stored in the current settings, narrowed by the search text.
    /// Adding one opens the mapping editor over this window; the new mapping is saved into the
    /// settings' "DD.Shortcuts" with the user's other own mappings.
    /// </summary>
    public class MainMappingViewModel : BaseViewModel
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const string ClosedLockIcon = "pack://application:,,,/DesktopDictation;component/Resources/icon_lock_closed.png";
        private const string OpenLockIcon = "pack://application:,,,/DesktopDictation;component/Resources/icon_lock_open.png";
        private const string SharedLockIcon = "pack://application:,,,/DesktopDictation;component/Resources/icon_lock_open_star.png";

        private readonly IPageFactory _pageFactory;
        private readonly UserSettingsMonitor _settingsMonitor;
        private readonly UserSessionDetails _sessionDetails;
        private readonly IBindingValidatorFactory _validatorFactory;
        private readonly IRecordingControl _recordingControl;
        private readonly ButtonMappingExecutor _buttonMappingExecutor;
        private readonly IHidHandler _hidHandler;
        private List<SelsaLia.Core.ButtonMapping.Mapping> _allMappings = new List<SelsaLia.Core.ButtonMapping.Mapping>();
        private string _searchText;
        private bool _isMaximized;

        public event Action OnClose;
        public event EventHandler MinimizeWindow;
        public event Action MaximizeWindow;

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

        /// <summary>
        /// The mapping editor while it is open; the list is not refreshed meanwhile.
        /// </summary>
        public MappingPage ChildWindow { get; private set; }

        /// <summary>
        /// The mappings whose trigger or action contains the search text, ignoring case.
        /// </summary>
        public ObservableCollection<SelsaLia.Core.ButtonMapping.Mapping> Mappings { get; } = new ObservableCollection<SelsaLia.Core.ButtonMapping.Mapping>();

        public string SearchText
        {
            get => _searchText;
            set
            {
                _searchText = value;
                NotifyPropertyChanged(nameof(SearchText));
                ApplySearch();
            }
        }

        public ICommand AddMappingCommand => new Command(ShowNewMapping);

        public ICommand ClosePage => new Command(() => OnClose?.Invoke());

        public ICommand MinimizePage => new Command(() => MinimizeWindow?.Invoke(this, EventArgs.Empty));

        public ICommand MaximizePage => new Command(() => MaximizeWindow?.Invoke());

        public MainMappingViewModel(IPageFactory pageFactory, UserSettingsMonitor settingsMonitor, UserSessionDetails sessionDetails,
            IBindingValidatorFactory validatorFactory, IRecordingControl recordingControl, ButtonMappingExecutor buttonMappingExecutor,
            IHidHandler hidHandler)
        {
            _pageFactory = pageFactory;
            _settingsMonitor = settingsMonitor;
            _sessionDetails = sessionDetails;
            _validatorFactory = validatorFactory;
            _recordingControl = recordingControl;
            _buttonMappingExecutor = buttonMappingExecutor;
            _hidHandler = hidHandler;

            RefreshMappings();
        }

        /// <summary>
        /// Reads the mappings again from the current settings; mappings that could not be read are
        /// not listed.
        /// </summary>
        public void RefreshMappings()
        {
            var mappings = _settingsMonitor.GetMappings().Where(m => !m.DeserializationFailed).ToList();
            GenerateAllLockData(mappings, _settingsMonitor.GetMacros(), _sessionDetails.IsAdmin, _sessionDetails.IsGroup);
            _allMappings = mappings;
            ApplySearch();
        }

        /// <summary>
        /// Gives each mapping its lock: an inherited mapping that the user has not replaced is
        /// locked (open for an administrator); the mappings of a group profile are shared with its
        /// members; the user's own mappings are not locked. A mapping that runs a command of an
        /// inherited command group is locked like an inherited mapping.
        /// </summary>
        public static void GenerateAllLockData(List<SelsaLia.Core.ButtonMapping.Mapping> mappings, List<MacroGroup> macros, bool isAdmin, bool isGroup)
        {
            foreach (var mapping in mappings)
            {
                var inheritedFrom = mapping.IsInherited && !mapping.IsLocalShadow ? mapping.InheritedFrom : null;
                if (inheritedFrom == null && mapping.Action is MapActionMacro macroAction)
                {
                    inheritedFrom = macros?.FirstOrDefault(g => g.IsInherited && g.ContainsMacro(macroAction.DisplayName))?.InheritedFrom;
                }

                if (inheritedFrom != null)
                {
                    mapping.LockData = new LockData { LockIconPath = isAdmin ? OpenLockIcon : ClosedLockIcon, Banner = inheritedFrom };
                }
                else
                {
                    mapping.LockData = new LockData { LockIconPath = isGroup ? SharedLockIcon : string.Empty };
                }
            }
        }

        private void ApplySearch()
        {
            var search = SearchText?.Trim();
            Mappings.Clear();
            _allMappings.Where(m => string.IsNullOrEmpty(search)
                                    || (m.Trigger?.DisplayName ?? string.Empty).IndexOf(search, StringComparison.CurrentCultureIgnoreCase) >= 0
                                    || (m.Action?.DisplayName ?? string.Empty).IndexOf(search, StringComparison.CurrentCultureIgnoreCase) >= 0)
                .ToList()
                .ForEach(Mappings.Add);
        }

        private void ShowNewMapping()
        {
            var mappingPage = _pageFactory.Create<MappingPage, MappingViewModel>(_validatorFactory, _settingsMonitor, _recordingControl,
                _buttonMappingExecutor, null, _hidHandler, true, false);
            ChildWindow = mappingPage;
            mappingPage.ViewModel.OnClose += () =>
            {
                ChildWindow = null;
                if (mappingPage.ViewModel.DialogResult)
                {
                    Save(mappingPage.ViewModel.ConstructMapping(mappingPage.ViewModel));
                }
            };
            mappingPage.Show(WindowIdentifier);
        }

        /// <summary>
        /// Only the user's own mappings (and own copies of inherited ones) are written, as the
        /// microphone setup does.
        /// </summary>
        private void Save(SelsaLia.Core.ButtonMapping.Mapping newMapping)
        {
            var localMappings = _settingsMonitor.GetMappings();
            localMappings.Add(newMapping);
            var serialized = MappingSerializer.Serialize(localMappings.Where(m => !m.IsInherited || m.IsLocalShadow).ToList());

            var bundle = CommonResourceProvider.Instance.GetBundle();
            bundle.UserSettings.setProperty(UserSettingsConstants.ShortcutMappings, serialized);
            bundle.UserManager.AsyncSaveSettings(bundle.UserSettings, _sessionDetails);
            _log.Info("button mapping saved");

            RefreshMappings();
        }
    }
}
