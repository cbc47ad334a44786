using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using ApplicationControl.Core;
using DesktopDictation.Config;
using Interop.AnyModalCaptureCLR;
using log4net;
using ResourceManagement;
using SelsaLia.Core.Specialty;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.ViewModel
{
    /// <summary>
    /// The specialty window (and the specialty step of the first-run setup): the recognizer's
    /// specialties, searchable by name or alternative name, with the user's specialty chosen.
    /// Ok stores the chosen specialty in the user's settings and saves them.
    /// </summary>
    public class MedicalSpecialtyViewModel : BaseViewModel
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly UserSessionDetails _sessionDetails;
        private readonly List<SpecialtyItemViewModel> _specialties = new List<SpecialtyItemViewModel>();

        public static string WindowIdentifier { get; set; }

        public event EventHandler Close;
        public event EventHandler CloseWindow;
        public event EventHandler MinimizeWindow;

        public MedicalSpecialtyViewModel(UserSessionDetails sessionDetails)
        {
            _sessionDetails = sessionDetails;

            IUserManager userManager = CommonResourceProvider.CurrentUserManager;
            IUserSettings settings = CommonResourceProvider.CurrentUserSettings;
            // The current id comes from the user's settings when they hold a specialty id, and
            // otherwise from the app-wide default.
            var currentId = settings != null && settings.hasProperty(UserSettingsConstants.SpecialtyId)
                ? settings.getProperty(UserSettingsConstants.SpecialtyId)
                : AppSettings.Get(SettingKeys.DefaultSpecialtyId, string.Empty);

            // Without a user manager no specialties are loaded, so the list stays empty and Ok
            // stores nothing.
            if (userManager != null)
            {
                foreach (var specialty in SpecialtyList.Get(AmccFactories.RecognizerFactory, userManager.storageManager))
                {
                    // An item starts chosen when its id equals the current id. If no id matches,
                    // SelectedSpecialty stays null until the user picks one.
                    var item = new SpecialtyItemViewModel(specialty) { IsSpecialtySelected = specialty.Id == currentId };
                    item.Selected += Item_Selected;
                    _specialties.Add(item);
                }
            }

            // Filter runs once here so SpecialtiesFiltered is filled before anything binds to it.
            // With no search text every specialty is listed.
            Filter();
        }

        public ObservableCollection<SpecialtyItemViewModel> SpecialtiesFiltered { get; } = new ObservableCollection<SpecialtyItemViewModel>();

        private string _searchText;
        public string SearchText
        {
            get { return _searchText; }
            set
            {
                _searchText = value;
                NotifyPropertyChanged(nameof(SearchText));
                Filter();
            }
        }

        /// <summary>
        /// This is recomputed from the item flags on every read. If several items are flagged, the
        /// first in load order wins.
        /// </summary>
        public SpecialtyItemViewModel SelectedSpecialty => _specialties.FirstOrDefault(s => s.IsSpecialtySelected);

        /// <summary>
        /// Without a choice or a signed-in user nothing is stored, and the window still closes.
        /// </summary>
        public ICommand OkCommand => new Command(() =>
        {
            var selected = SelectedSpecialty;
            IUserSettings settings = CommonResourceProvider.CurrentUserSettings;
            if (selected != null && settings != null)
            {
                _log.Info($"specialty chosen id={selected.Specialty.Id}");
                settings.setProperty(UserSettingsConstants.SpecialtyId, selected.Specialty.Id);
                // The user manager is read again at save time, not taken from the constructor.
                CommonResourceProvider.CurrentUserManager.AsyncSaveSettings(settings, _sessionDetails);
            }

            Close?.Invoke(this, EventArgs.Empty);
        });

        /// <summary>
        /// Only one specialty is chosen at a time.
        /// </summary>
        private void Item_Selected(object sender, EventArgs e)
        {
            // sender is the item that raised Selected. Every other item is cleared, so at most one
            // flag stays set.
            foreach (var other in _specialties.Where(s => s != sender))
            {
                other.IsSpecialtySelected = false;
            }
            NotifyPropertyChanged(nameof(SelectedSpecialty));
        }

        private void Filter()
        {
            // Whitespace-only text trims to an empty string, which lists every specialty.
            var text = SearchText?.Trim();
            // The filtered list is rebuilt on every change of the search text and keeps load
            // order. Matching is a case-insensitive substring test on Name or AlternativeName, so
            // "card" matches "Cardiology".
            SpecialtiesFiltered.Clear();
            foreach (var item in _specialties.Where(s => string.IsNullOrEmpty(text)
                                                         || s.Specialty.Name.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0
                                                         || s.Specialty.AlternativeName.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0))
            {
                SpecialtiesFiltered.Add(item);
            }
        }
    }
}
