/*
 * Decides whether a button mapping may be deleted, and returns a boolean for binding.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Converters
{
	public class ButtonMappingDeleteBooleanConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (!(value is SelsaLia.Core.ButtonMapping.Mapping mapping))
			{
				return false;
			}

			// True only when the mapping is not inherited and its lock icon path is null, empty or
			// whitespace; any value that isn't a mapping gives false.
			return !mapping.IsInherited && string.IsNullOrWhiteSpace(mapping.LockData.LockIconPath);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
