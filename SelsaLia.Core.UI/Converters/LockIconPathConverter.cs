/*
 * Maps a known set of pack URIs for lock and validation icons to bare file names, and gives an
 * empty string for any other path.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Converters
{
	[ValueConversion(typeof(string), typeof(string))]
	public class LockIconPathConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Non-strings, null included, give null, whereas a string that matches no case gives
			// an empty string.
			if (!(value is string))
			{
				return null;
			}

			var imageSource = value as string;
			switch (imageSource)
			{
				case "pack://application:,,,/DesktopDictation;component/Resources/icon_lock_closed.png":
					return "icon_lock_closed.png";
				case "pack://application:,,,/DesktopDictation;component/Resources/icon_lock_open.png":
					return "icon_lock_open.png";
				case "pack://application:,,,/DesktopDictation;component/Resources/icon_lock_open_star.png":
					return "icon_lock_open_star.png";
				case "pack://application:,,,/DesktopDictation;component/Resources/ValidationError.png":
					return "ValidationError.png";
				default:
					return "";
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Converting back always returns null.
			return null;
		}
	}
}
