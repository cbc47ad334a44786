/*
 * Backs the add/edit dialog for a macro group. It holds the group name, an availability mode
 * (everywhere, by window titles, only in chosen applications, or everywhere except chosen
 * applications) and a checkable list of installed applications. The constructor loads the
 * installed applications and hooks each one to revalidate the list. It then fills the fields from
 * an existing group, and that decides the starting mode. Every mode change passes through
 * SetApplications, which remembers the checked ids for the whitelist and blacklist separately.
 * Save validates and raises MacroGroupSaved. MacroGroupViewModelValidator holds the name, title
 * and application-list rules.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using ApplicationInterfaceLib.Core.Macros;
using SelsaLia.Core.ButtonMapping;
using SelsaLia.Core.RecognizerMonitoring;
using SelsaLia.Core.UI.Validations;
using FluentValidation;
using FluentValidation.Results;
using HidControl;
using WelreVan.Common;
using ResourceManagement;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using EventArgs = System.EventArgs;
using SelsaLia.Core.Macros;
using Color = Xamarin.Forms.Color;

namespace SelsaLia.Core.UI.ViewModel.MacroEditor
{
	public class MacroGroupViewModel : BaseViewModel
	{
		/// <summary>
		/// Name at construction time (null for a new group). IsNameInvalid always accepts it, so an
		/// edited group can keep its own name even if that name is in _unavailableGroupNames.
		/// </summary>
		private readonly string _initialName;
		private readonly UserSettingsMonitor _userSettingsMonitor;
		private readonly ApplicationListLoader _appListLoader;
		private readonly RecordingControl _recordingControl;
		private readonly ButtonMappingExecutor _btnExecutor;
		private readonly IHidHandler _unifiedHidHandler;
		private readonly IMouseCapture _mouseCapture;
		private readonly IEnumerable<string> _unavailableGroupNames;

		/// <summary>
		/// Checked application ids remembered per list mode. Each stays null until its mode has
		/// been left once, and SetApplications restores it when that mode is entered again.
		/// </summary>
		private List<string> _applicationIdCacheWhitelist;
		private List<string> _applicationIdCacheBlacklist;
		private string _groupName;
		private bool _applicationListBoxError;
		private string _title;
		private List<MacroViewModel> _macros = new List<MacroViewModel>();
		private Color _selectionColor;
		private bool _isDeleteVisible;
		private bool _isMouseOver;
		private AvailabilityType _availability;
		private System.Collections.ObjectModel.ObservableCollection<MacroApplicationViewModel> _installedApps;
		private string _windowTitle;
		private string _availabilityWindowTitlesLabel;
		private string _availabilityApplicationsLabel;
		private string _availabilityApplicationsBlacklistLabel;
		private bool _availableInMobileSelected;
		private ICommand _saveCommand;
		private ICommand _cancelCommand;
		private string _warningBannerMessage;
		private string _warningBannerIcon;

		public List<MacroGroup> MacroGroups { get; private set; }

		public MacroGroupViewModel(IEnumerable<string> unavailableGroupNames, UserSettingsMonitor userSettingsMonitor, RecordingControl recordingControl, ButtonMappingExecutor btnExecutor,
			IHidHandler unifiedHidHandler, IMouseCapture mouseCapture)
			: this(null, false, unavailableGroupNames, userSettingsMonitor, recordingControl, btnExecutor, unifiedHidHandler, mouseCapture)
		{
		}

		public MacroGroupViewModel(MacroGroupModel group, bool isDefaultGroup, IEnumerable<string> unavailableGroupNames, UserSettingsMonitor userSettingsMonitor,
			RecordingControl recordingControl, ButtonMappingExecutor btnExecutor, IHidHandler unifiedHidHandler, IMouseCapture mouseCapture)
		{
			_recordingControl = recordingControl;
			_btnExecutor = btnExecutor;
			_unifiedHidHandler = unifiedHidHandler;
			_userSettingsMonitor = userSettingsMonitor;
			// The loader is initialized before InstalledApps is built from its Applications below.
			_appListLoader = new ApplicationListLoader();
			_appListLoader.Initialize();

			_mouseCapture = mouseCapture;
			_unavailableGroupNames = unavailableGroupNames;

			IsDefaultGroup = isDefaultGroup;

			// InstalledApps is still null at this point, so the null-conditional ForEach calls
			// inside SetApplications do nothing.
			Availability = AvailabilityType.Everywhere;
			InstalledApps = new System.Collections.ObjectModel.ObservableCollection<MacroApplicationViewModel>(_appListLoader.Applications.Select(x => new MacroApplicationViewModel(x.Value, false))
				.OrderBy(x => x.Application.DisplayText)
				.ToList());

			// Each check or uncheck revalidates InstalledApps, so the list-box error clears as
			// soon as an item is ticked. Only apps in this initial collection get the handler.
			foreach (var a in InstalledApps)
				a.PropertyChanged += (sender, e) =>
				{
					var validationResult = this.ValidateProperty(nameof(InstalledApps));
					ApplicationListBoxError = !validationResult.IsValid;
				};

			IsEdit = false;
			if (group != null)
			{
				IsEdit = true;
				IsInherited = group.MacroGroup.IsInherited;
				// Window names are joined with "; ", e.g. ["Editor", "Chat"] becomes "Editor;
				// Chat".
				WindowTitle = null;
				GroupName = group.DisplayForm;
				Title = Localization.Get("Macros.Group.Edit.WindowTitle");

				if (group.LockData != null)
				{
					WarningBannerIcon = group.LockData.LockIconPath;
					WarningBannerMessage = group.LockData.Banner;
				}

				if (group.MacroGroup.WindowNames != null && group.MacroGroup.WindowNames.Any())
				{
					WindowTitle = string.Join("; ", group.MacroGroup.WindowNames);
				}

				// Order decides the mode. Window titles set WindowTitle first, and applications
				// then override it. The whitelist takes precedence over the blacklist because of
				// the else-if. A group with both window names and a whitelist therefore opens in
				// Application mode.
				if (!string.IsNullOrWhiteSpace(WindowTitle))
				{
					Availability = AvailabilityType.WindowTitle;
				}

				if (group.MacroGroup.Applications?.Any() == true)
				{
					Availability = AvailabilityType.Application;
					// The items are checked only after Availability is set. With an empty cache,
					// that setter's SetApplications unchecks everything, so checking first would
					// be wiped out.
					foreach (var a in InstalledApps.Where(a => group.MacroGroup.Applications.Any(aa => aa.Id == a.Application.Id)))
						a.IsChecked = true;
				} else if (group.MacroGroup.ApplicationsBlacklist?.Any() == true)
				{
					Availability = AvailabilityType.ApplicationBlacklist;
					foreach (var a in InstalledApps.Where(a => group.MacroGroup.ApplicationsBlacklist.Any(aa => aa.Id == a.Application.Id)))
						a.IsChecked = true;
				}
			}
			else
			{
				Title = Localization.Get("Macros.Group.Add.WindowTitle");
				Availability = AvailabilityType.Everywhere;
			}

			// Captured after GroupName is set, so it is the edited group's display name, or null
			// when adding.
			_initialName = GroupName;
		}

		public string GroupName
		{
			get { return _groupName; }
			set
			{
				_groupName = value;
				NotifyPropertyChanged(nameof(GroupName));
			}
		}

		public IEnumerable<string> UnavailableGroupNames => _unavailableGroupNames;

		public bool IsInherited { get; private set; }

		public bool IsAlwaysEnabled
		{
			get { return Availability != AvailabilityType.ApplicationBlacklist && Availability != AvailabilityType.Application && Availability != AvailabilityType.WindowTitle; }
		}

		/// <summary>
		/// Returns null outside the two list modes. In either list mode it returns the checked
		/// items, so callers must read Availability to know whether these are included or excluded
		/// apps.
		/// </summary>
		public List<MacroApplicationViewModel> Applications
		{
			get
			{
				if (Availability != AvailabilityType.Application && Availability != AvailabilityType.ApplicationBlacklist)
					return null;
				return InstalledApps?.Where(x => x.IsChecked).ToList();
			}
		}

		public bool ApplicationListBoxError
		{
			get { return _applicationListBoxError; }
			set
			{
				_applicationListBoxError = value;
				NotifyPropertyChanged(nameof(ApplicationListBoxError));
			}
		}

		public string Title
		{
			get { return _title; }
			set
			{
				_title = value;
				NotifyPropertyChanged(nameof(Title));
			}
		}

		public bool IsDefaultGroup { get; set; }

		public bool IsEdit { get; private set; }

		public List<MacroViewModel> Macros
		{
			get { return _macros; }
			set
			{
				_macros = value;
				NotifyPropertyChanged(nameof(Macros));
			}
		}

		public Color SelectionColor
		{
			get { return _selectionColor; }
			set
			{
				_selectionColor = value;
				NotifyPropertyChanged(nameof(SelectionColor));
			}
		}

		public bool IsDeleteVisible
		{
			get { return _isDeleteVisible; }
			set
			{
				_isDeleteVisible = value;
				NotifyPropertyChanged(nameof(IsDeleteVisible));
			}
		}

		public bool IsMouseOver
		{
			get { return _isMouseOver; }
			set
			{
				_isMouseOver = value;
				// Recomputed on every hover change. Default and inherited groups never show the
				// delete button.
				IsDeleteVisible = _isMouseOver && !IsDefaultGroup && !IsInherited;
				NotifyPropertyChanged(nameof(IsMouseOver));
			}
		}

		public string AvailabilityText
		{
			get
			{
				return "";
			}
		}

#region Available In

		public AvailabilityType Availability
		{
			get => _availability;
			set
			{
				// Unknown is ignored and leaves the mode unchanged. SetApplications must run
				// before the field is overwritten because it needs the old mode as its source.
				// HasErrors is cleared so errors raised for the previous mode disappear.
				if (value != AvailabilityType.Unknown)
				{
					SetApplications(_availability, value);
					_availability = value;
					NotifyPropertyChanged(nameof(WindowsSelected));
					NotifyPropertyChanged(nameof(ApplicationListBoxVisible));
					NotifyPropertyChanged(nameof(EverywhereSelected));
					NotifyPropertyChanged(nameof(Availability));
					NotifyPropertyChanged(nameof(AvailabilityText));
					HasErrors = false;
					NotifyPropertyChanged("HasErrors");
					UpdateLabels();
				}
			}
		}

		public System.Collections.ObjectModel.ObservableCollection<MacroApplicationViewModel> InstalledApps
		{
			get => _installedApps;
			set
			{
				_installedApps = value;
				NotifyPropertyChanged(nameof(InstalledApps));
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
		public string AvailabilityWindowTitlesLabel
		{
			get => _availabilityWindowTitlesLabel;
			set
			{
				_availabilityWindowTitlesLabel = value;
				NotifyPropertyChanged(nameof(AvailabilityWindowTitlesLabel));
			}
		}

		public string AvailabilityApplicationsLabel
		{
			get => _availabilityApplicationsLabel;
			set
			{
				_availabilityApplicationsLabel = value;
				NotifyPropertyChanged(nameof(AvailabilityApplicationsLabel));
			}
		}

		public string AvailabilityApplicationsBlacklistLabel
		{
			get => _availabilityApplicationsBlacklistLabel;
			set
			{
				_availabilityApplicationsBlacklistLabel = value;
				NotifyPropertyChanged(nameof(AvailabilityApplicationsBlacklistLabel));
			}
		}

		public void UpdateLabels()
		{
			AvailabilityWindowTitlesLabel = Availability != AvailabilityType.WindowTitle ? Localization.Get("Macros.Group.Availability.Titles.Off") : Localization.Get("Macros.Group.Availability.Titles.On");
			AvailabilityApplicationsLabel = Availability != AvailabilityType.Application ? Localization.Get("Macros.Group.Availability.Apps.Off") : Localization.Get("Macros.Group.Availability.Apps.On");
			AvailabilityApplicationsBlacklistLabel = Availability != AvailabilityType.ApplicationBlacklist ? Localization.Get("Macros.Group.Availability.AppsBlacklist.Off") : Localization.Get("Macros.Group.Availability.AppsBlacklist.On");
		}
		/// <summary>
		/// Radio-style: only true changes the mode. False is left for another option's setter to
		/// handle. The notification still fires so the bound control resyncs.
		/// </summary>
		public bool WindowsSelected
		{
			get { return Availability == AvailabilityType.WindowTitle; }
			set
			{
				if (value)
				{
					Availability = AvailabilityType.WindowTitle;
				}
				NotifyPropertyChanged(nameof(WindowsSelected));
			}
		}

		public bool ApplicationListBoxVisible
		{
			get
			{
				return Availability == AvailabilityType.Application || Availability == AvailabilityType.ApplicationBlacklist; 
			}
		}

		public bool EverywhereSelected
		{
			get { return Availability == AvailabilityType.Everywhere; }
			set
			{
				if (value)
				{
					Availability = AvailabilityType.Everywhere;
				}
				NotifyPropertyChanged(nameof(EverywhereSelected));
			}
		}

		public bool AvailableInMobileSelected
		{
			get { return _availableInMobileSelected; }
			set
			{
				_availableInMobileSelected = value;
				NotifyPropertyChanged(nameof(AvailableInMobileSelected));
			}
		}
#endregion

		public event EventHandler ClosePageTriggered;

		/// <summary>
		/// A new Command is built on each access. Save and Cancel execute it to raise
		/// ClosePageTriggered.
		/// </summary>
		public ICommand ClosePage => new Command(() => ClosePageTriggered?.Invoke(this, EventArgs.Empty));

		public ICommand OpenHelpUrl => new Command(() => HelpProvider.ShowHelp(HelpTopicIds.Macros));

		public event EventHandler<EventArgs<MacroGroupViewModel>> MacroGroupSaved;

		/// <summary>
		/// Created once and cached. CanExecute is false for inherited groups, so they cannot be
		/// saved.
		/// </summary>
		public virtual ICommand SaveCommand => _saveCommand ?? (_saveCommand = new Command(_ => Save(), _ => !IsInherited));

		void Save()
		{
			HasErrors = false;
			var validationResult = Validate(true);
			// The list-box error reflects only failures on InstalledApps. For example, an empty
			// name with apps checked leaves it false.
			ApplicationListBoxError = !validationResult.IsValid && validationResult.Errors.Any(x => x.PropertyName == nameof(InstalledApps));

			// On success the saved event is raised before the page is closed. On failure HasErrors
			// stays set for the view.
			if (validationResult.IsValid)
			{
				MacroGroupSaved?.Invoke(this, new EventArgs<MacroGroupViewModel>(this));
				ClosePage?.Execute(null);
				return;
			}

			HasErrors = true;
		}

		public ICommand CancelCommand => _cancelCommand ?? (_cancelCommand = new Command(_ => Cancel()));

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

		private void Cancel()
		{
			ClosePage?.Execute(null);
		}

		/// <summary>
		/// Joins the display texts of the checked apps with ", ", e.g. "Alpha, Beta". It returns an
		/// empty string when nothing is checked.
		/// </summary>
		private string GetApplicationsList()
		{
			var list = new List<string>();
			foreach (var appVm in InstalledApps)
			{
				if (appVm.IsChecked)
				{
					list.Add(appVm.Application.DisplayText);
				}
			}
			return string.Join(", ", list);
		}

		/// <summary>
		/// Returns true only for a collision with another group. Names equal to the initial name
		/// (case-insensitive, untrimmed) pass, and so do empty names, which the NotEmpty rule
		/// reports. Otherwise both sides are trimmed: " Games " against an existing "games" is
		/// invalid.
		/// </summary>
		public bool IsNameInvalid(string name)
		{
			if (_initialName != null && _initialName.Equals(name, StringComparison.OrdinalIgnoreCase))
				return false;

			if (string.IsNullOrEmpty(name))
				return false;

			return _unavailableGroupNames.Any(n => n.Trim().Equals(name.Trim(), StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// Example: in Application mode with A and B checked, switching to ApplicationBlacklist
		/// stores [A, B] in the whitelist cache. The blacklist cache is still null, so everything
		/// is unchecked. If C is then checked and the mode switched back, the blacklist cache
		/// becomes [C] and A and B are rechecked. Moving to Everywhere or WindowTitle unchecks all
		/// items but keeps both caches.
		/// </summary>
		private void SetApplications(AvailabilityType from, AvailabilityType to)
		{
			if(from == AvailabilityType.Application)
				_applicationIdCacheWhitelist = InstalledApps.Where(i => i.IsChecked).Select(i => i.Application.Id).ToList();
			else if (from == AvailabilityType.ApplicationBlacklist) 
				_applicationIdCacheBlacklist = InstalledApps.Where(i => i.IsChecked).Select(i => i.Application.Id).ToList();

			if (to == AvailabilityType.Application && _applicationIdCacheWhitelist != null)
			{
				InstalledApps?.ForEach(i => i.IsChecked = _applicationIdCacheWhitelist.Contains(i.Application.Id));
			} else if (to == AvailabilityType.ApplicationBlacklist && _applicationIdCacheBlacklist != null)
			{
				InstalledApps?.ForEach(i => i.IsChecked = _applicationIdCacheBlacklist.Contains(i.Application.Id));
			}
			else
			{
				InstalledApps?.ForEach(i => i.IsChecked = false);
			}
		}
	}

	/// <summary>
	/// Messages are looked up once, when the validator is constructed, so they use the localization
	/// active at that time.
	/// </summary>
	public class MacroGroupViewModelValidator : ViewModelValidator<MacroGroupViewModel>
	{
		public MacroGroupViewModelValidator()
		{
			RuleFor(vm => vm.GroupName)
				.NotEmpty()
				.WithMessage(Localization.Get("Macros.Group.Error.NoName"));

			// NotDuplicate ignores its argument and rereads vm.GroupName, which is the same value.
			RuleFor(vm => vm.GroupName)
				.Must(NotDuplicate)
				.WithMessage(Localization.Get("Macros.Group.Error.DupeName"));

			// Checked only in WindowTitle mode. A whitespace-only title passes, since only null or
			// empty fails.
			RuleFor(vm => vm.WindowTitle)
				.Must(arg => !string.IsNullOrEmpty(arg))
				.When(arg => arg.Availability == AvailabilityType.WindowTitle)
				.WithMessage(Localization.Get("Macros.Group.Error.NoTitles"));

			// The same checked-item rule applies to both list modes and shares one message.
			// Outside these modes an empty selection is allowed.
			RuleFor(vm => vm.InstalledApps)
				.Must(x => x.Any(item => item.IsChecked))
				.When(x => x.Availability == AvailabilityType.Application)
				.WithMessage(Localization.Get("Macros.Group.Error.NoApps"));

			RuleFor(vm => vm.InstalledApps)
				.Must(x => x.Any(item => item.IsChecked))
				.When(x => x.Availability == AvailabilityType.ApplicationBlacklist)
				.WithMessage(Localization.Get("Macros.Group.Error.NoApps"));
		}

		private bool NotDuplicate(MacroGroupViewModel vm, string arg)
		{
			return !vm.IsNameInvalid(vm.GroupName);
		}
	}
}
