using System.Collections.Generic;
using ApplicationInterfaceLib.Core.Macros;

namespace SelsaLia.Core.Specialty
{
    /// <summary>
    /// Where a specialty applies: in windows with these titles, or else in these applications.
    /// Both empty means everywhere.
    /// </summary>
    public class SpecialtyAvailability
    {
        public List<string> AvailabilityTitles { get; set; } = new List<string>();

        public List<MacroApplication> AvailabilityApplications { get; set; } = new List<MacroApplication>();
    }
}
