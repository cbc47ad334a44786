/*
 * Builds a label style from a validation flag: a fixed font family and a size of 11, plus a text
 * color that depends on whether the flag is true.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Converters
{
	public class ChPwdBoolToStyleConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Unboxes directly, so the bound value must be a bool; null throws.
			var isValidated = (bool)value;
			// A new Style is created on every conversion rather than shared.
			var labelViewStyle = new Style(typeof(Label));
			labelViewStyle.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = "OpenSans" });
			labelViewStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 11 });
			if (isValidated)
				labelViewStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = "#37A320" });
			else
				labelViewStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = "#FFFFFF" });

			return labelViewStyle;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
