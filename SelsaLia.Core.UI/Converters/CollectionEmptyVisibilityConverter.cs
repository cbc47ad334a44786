/*
 * Reports whether a bound collection is empty, returning a boolean for visibility bindings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Converters
{
	public class CollectionEmptyVisibilityConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value is ICollection itemsSource)
			{
				return itemsSource.Count == 0;
			}


			// A sequence that isn't an ICollection is counted by enumerating all of it; sequences
			// of value types don't match IEnumerable<object>, and they and null give false.
			if (value is IEnumerable<object> enums)
			{
				return enums.Count() == 0;
			}

			return false;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return null;
		}
	}
}
