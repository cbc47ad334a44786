/*
 * Yields a bool that flips on whether a string parameter is given. When the bound string equals
 * "Custom...", the result is true only with a string parameter; otherwise it is true only without
 * one, so two bindings can show opposite views.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Converters
{
	public class QuestionTypeToVisibilityConverter : IValueConverter
	{
		public QuestionTypeToVisibilityConverter()
		{
		}

		#region IValueConverter implementation

		public object Convert(
			object value,
			Type targetType,
			object parameter,
			CultureInfo culture)
		{
			var isCustomString = parameter is string;
			var answerValue = value as string;

			if (answerValue == "Custom...")
			{
				return isCustomString;
			}

			return !isCustomString;
		}

		public object ConvertBack(
			object value,
			Type targetType,
			object parameter,
			CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		#endregion
	}
}
