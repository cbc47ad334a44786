using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using SelsaLia.Core.Specialty;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.ViewModel
{
    /// <summary>
    /// Shows where a specialty applies: the window titles, or else the applications; neither
    /// means everywhere.
    /// </summary>
    public class SpecialtyAvailabilityViewModel : BaseViewModel
    {
        public SpecialtyAvailabilityViewModel(SpecialtyAvailability availability)
        {
            Availability = availability;
        }

        public event EventHandler CloseWindow;

        public SpecialtyAvailability Availability { get; }

        /// <summary>
        /// Both lists are built anew on each read, and no change notification is raised when
        /// Availability changes.
        /// </summary>
        public List<string> WindowTitles => Availability.AvailabilityTitles.ToList();

        public List<string> Applications => Availability.AvailabilityApplications.Select(a => a.DisplayText).ToList();

        public bool IsEverywhere => !Availability.AvailabilityTitles.Any() && !Availability.AvailabilityApplications.Any();

        /// <summary>
        /// The owner of the window handles CloseWindow; this view model only raises it.
        /// </summary>
        public ICommand CloseCommand => new Command(() => CloseWindow?.Invoke(this, EventArgs.Empty));
    }
}
