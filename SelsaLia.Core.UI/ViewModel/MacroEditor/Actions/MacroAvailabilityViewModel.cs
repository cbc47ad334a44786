using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using ApplicationInterfaceLib.Core.Macros;
using SelsaLia.Core.Macros;
using WelreVan.Common;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.ViewModel.MacroEditor.Actions
{
    /// <summary>
    /// Chooses where one command works: as its group, everywhere, in windows with certain
    /// titles, only in, or everywhere except, certain applications. It starts from the command's
    /// stored availability; a new command (null) takes its group's.
    /// </summary>
    public class MacroAvailabilityViewModel : BaseViewModel
    {
        private AvailabilityType _availability;
        private string _windowTitles;

        public MacroAvailabilityViewModel(MacroModel macro, List<MacroApplication> applications)
        {
            var stored = macro?.Macro;
            var checkedIds = new List<string>();
            // The order decides the result when the stored macro holds more than one kind: window
            // titles win over applications, and applications win over the excluded list.
            if (stored == null || stored.AvailabilityFromGroup)
            {
                _availability = AvailabilityType.ParentGroup;
            }
            else if (stored.WindowNames?.Any() == true)
            {
                _availability = AvailabilityType.WindowTitle;
                // Titles are joined with "; ", so {"A", "B"} shows as "A; B".
                _windowTitles = string.Join("; ", stored.WindowNames);
            }
            else if (stored.Applications?.Any() == true)
            {
                _availability = AvailabilityType.Application;
                checkedIds = stored.Applications.Select(a => a.Id).ToList();
            }
            else if (stored.ApplicationsBlacklist?.Any() == true)
            {
                _availability = AvailabilityType.ApplicationBlacklist;
                checkedIds = stored.ApplicationsBlacklist.Select(a => a.Id).ToList();
            }
            else
            {
                // A stored macro that does not take its group's availability and has all three
                // lists null or empty works everywhere.
                _availability = AvailabilityType.Everywhere;
            }

            // applications must not be null. Every one of them is listed, ticked when its Id was
            // stored, and sorted by shown text. Stored ids not found among them are not shown.
            ApplicationsForListBox = new ObservableCollection<MacroApplicationViewModel>(applications
                .Select(a => new MacroApplicationViewModel(a, checkedIds.Contains(a.Id)))
                .OrderBy(a => a.Application.DisplayText));
        }

        public event EventHandler<EventArgs<MacroAvailabilityViewModel>> AvailabilitySaved;

        public event EventHandler ClosePageTriggered;

        /// <summary>
        /// The choices offered, in the order shown.
        /// </summary>
        public List<AvailabilityType> AvailabilityTypes { get; } = new List<AvailabilityType>
        {
            AvailabilityType.ParentGroup,
            AvailabilityType.Everywhere,
            AvailabilityType.WindowTitle,
            AvailabilityType.Application,
            AvailabilityType.ApplicationBlacklist,
        };

        public AvailabilityType Availability
        {
            get => _availability;
            set
            {
                _availability = value;
                NotifyPropertyChanged(nameof(Availability));
            }
        }

        /// <summary>
        /// Window titles separated by ';'.
        /// </summary>
        public string WindowTitles
        {
            get => _windowTitles;
            set
            {
                _windowTitles = value;
                NotifyPropertyChanged(nameof(WindowTitles));
            }
        }

        public ObservableCollection<MacroApplicationViewModel> ApplicationsForListBox { get; }

        /// <summary>
        /// Hands the choice to the editor only when it is valid.
        /// </summary>
        public ICommand SaveCommand => new Command(() =>
        {
            // A null result is treated as passing.
            var result = Validate(true);
            if (result == null || result.IsValid)
            {
                // Only the saved event is raised here. ClosePageTriggered comes from CancelCommand
                // alone.
                AvailabilitySaved?.Invoke(this, new EventArgs<MacroAvailabilityViewModel>(this));
            }
        });

        public ICommand CancelCommand => new Command(() => ClosePageTriggered?.Invoke(this, EventArgs.Empty));
    }
}
