/*
 * Formats a SpecialtyAvailability as display text, where window titles, when there are any, win
 * over applications.
 */
using System;
using System.Globalization;
using System.Linq;
using ApplicationInterfaceLib.Core.Macros;
using SelsaLia.Core.Specialty;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Converters
{
	[ValueConversion(typeof(SpecialtyAvailability), typeof(string))]
	public class SpecialtyAvailabilityConverter : IValueConverter
	{
		public object Convert(
			object value,
			Type targetType,
			object parameter,
			CultureInfo culture)
		{
			if (!(value is SpecialtyAvailability))
			{
				return null;
			}

			var availability = (SpecialtyAvailability)value;
		    if (availability.AvailabilityTitles.Any())
		    {
		        // Each title is quoted and separated by comma-space; titles A and B give "A", "B".
		        return "\"" + string.Join("\", \"", availability.AvailabilityTitles) + "\"";
		    }
			else if (availability.AvailabilityApplications.Any())
			{
				return string.Join(", ", availability.AvailabilityApplications.Select(app => app.DisplayText));
			}

			// Returns null when both lists are empty; ConvertBack also returns null, so the
			// binding is effectively one way.
			return null;
		}

		public object ConvertBack(
			object value,
			Type targetType,
			object parameter,
			CultureInfo culture)
		{
			return null;
		}
	}
}
