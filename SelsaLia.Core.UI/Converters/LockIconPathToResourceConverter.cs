/*
 * Maps the same set of pack URIs for lock and validation icons to bare file names, giving an empty
 * string for any other input.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Converters
{
	public class LockIconPathToResourceConverter: IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Unlike LockIconPathConverter, a non-string or null value becomes null and falls
			// through to default, so it yields an empty string rather than null.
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
			throw new NotImplementedException();
		}
	}
}
