/*
 * Tells whether a command name takes spoken words by checking its text for a literal placeholder.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Converters
{
	public class CommandNameToVisibilityConverter : IValueConverter
	{
		public CommandNameToVisibilityConverter()
		{
		}

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// A non-string value becomes null and so yields false.
			return IsParameterized(value as string);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Delegates to the string overload with the item's Text; a null item gives false.
		/// </summary>
		public static bool IsParameterized(Element.AutoCompleteTextView.AutoCompleteDataItem item)
		{
			if (item == null)
				return false;

			return IsParameterized(item.Text);
		}

		public static bool IsParameterized(string commandName)
		{
			if (commandName == null)
				return false;

			// Case-sensitive substring check: "search for <word(s)>" gives true.
			return commandName.Contains("<word(s)>");
		}
	}
}
