/*
 * Wraps a SettingChoice in a DropDownItem titled with its Display text and unwraps it on the way
 * back. Because the item's Value is the choice itself, ConvertBack returns the same object Convert
 * started from, and any other input type gives null.
 */
using System;
using System.Globalization;
using SelsaLia.Core.Settings;
using static SelsaLia.Core.UI.Element.DropDown;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Converters
{
	[ValueConversion(typeof (SettingChoice), typeof (DropDownItem))]
	public class MenuItemToChoiceConverter : IValueConverter
	{
		public object Convert(
			object value,
			Type targetType,
			object parameter,
			CultureInfo culture)
		{
			if (!(value is SettingChoice))
			{
				return null;
			}

			var choice = (SettingChoice) value;

			return new DropDownItem { Title = choice.Display, Value = choice };
		}

		public object ConvertBack(
			object value,
			Type targetType,
			object parameter,
			CultureInfo culture)
		{
			if (!(value is DropDownItem))
			{
				return null;
			}

			return ((DropDownItem)value).Value;
		}
	}
}
