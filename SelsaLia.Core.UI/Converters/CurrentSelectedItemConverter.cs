/*
 * Chooses a highlight color for an element whose binding context matches the current selection,
 * and transparent otherwise.
 */
using System;
using System.Globalization;
using SelsaLia.Core.Macros;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Converters
{
	[ValueConversion(typeof(string), typeof(Color))]
	public class CurrentSelectedItemConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// When value is non-null, parameter must be a VisualElement, because the cast below
			// throws otherwise.
			if (value == null && !(parameter is VisualElement))
			{
				return Color.Transparent;
			}

			var selectedItem = value;
			var frame = (VisualElement)parameter;
			if (selectedItem != null)
			{

				// Macro groups match by display form, compared case-insensitively under the
				// current culture, rather than by object equality.
				if (selectedItem is MacroGroupModel && frame.BindingContext is MacroGroupModel)
				{
					var sMacroModel = selectedItem as MacroGroupModel;
					var fMacroModel = frame.BindingContext as MacroGroupModel;
					if ( sMacroModel.DisplayForm.Equals(fMacroModel.DisplayForm, StringComparison.CurrentCultureIgnoreCase))
					{
						return Color.FromHex("#75baff");
					}
					else
					{
						return Color.Transparent;
					}
				}

				// Every other kind of item matches through Equals against the element's binding
				// context.
				if (selectedItem.Equals(frame.BindingContext))
				{
					return Color.FromHex("#75baff");
				}
			}

			return Color.Transparent;

		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return null;
		}
	}
}
