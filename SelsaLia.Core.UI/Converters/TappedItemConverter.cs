/*
 * Pulls the tapped Item out of an ItemTappedEventArgs so a binding receives the data item rather
 * than the event arguments. Any other value, and every ConvertBack, yields null.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Converters
{
	public class TappedItemConverter : IValueConverter
	{
		public object Convert(
			object value,
			Type targetType,
			object parameter,
			CultureInfo culture)
		{
			var args = value as ItemTappedEventArgs;
			if (args != null)
			{
				return args.Item;
			}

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
