/*
 * Wraps a list of setting choices as drop-down items so a menu can show them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SelsaLia.Core.Settings;
using static SelsaLia.Core.UI.Element.DropDown;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Converters
{
	[ValueConversion(typeof(List<SettingChoice>), typeof(IList<DropDownItem>))]
	public class ChoiceToMenuConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Only a List<SettingChoice>, or a subclass of it, is accepted; anything else,
			// including null, gives null.
			if (!(value is List<SettingChoice> choices))
			{
				return null;
			}

			if (choices != null)
			{
				// Each item keeps the original choice as its Value and uses Display as its title,
				// so a selected item leads straight back to its choice.
				return choices.Select(x => new DropDownItem {Title = x.Display, Value = x}).ToList();
			}

			return null;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return null;
		}
	}
}
