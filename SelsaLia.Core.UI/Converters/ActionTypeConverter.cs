/*
 * Turns a button-mapping action object into a localized label for display, choosing the resource
 * key by testing the object's runtime type in a fixed order.
 */
using System;
using System.Globalization;
using ApplicationControl.Core.ButtonMapping.Actions;
using ResourceManagement;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Converters
{
	public class ActionTypeConverter : IValueConverter
	{
		public ActionTypeConverter()
		{
		}

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The checks run top to bottom, so an object that matches several of these types gets
			// the first matching label.
			if (value is MapActionBuiltInCommand)
			{
				return Localization.Get("ButtonMapping.Main.Action.BuiltInCommand");
			}
			else if (value is MapActionKeyPress)
			{
				return Localization.Get("ButtonMapping.Main.Action.Keystroke");
			}
			else if (value is MapActionMacro)
			{
				return Localization.Get("ButtonMapping.Main.Action.Command");
			}
			else if (value is MapActionRecording)
			{
				return Localization.Get("ButtonMapping.Main.Action.Recording");
			}

			// Null or any other action type yields an empty string rather than null.
			return string.Empty;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
