/*
 * Returns true for every trigger device type except Unknown and MobileApp.
 */
using System;
using System.Globalization;
using SelsaLia.Core.ButtonMapping;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Converters
{
	public class DeviceTypeImageToBoolConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The value must be a boxed TriggerDeviceType; null throws.
			var deviceTypeImage = (TriggerDeviceType)value;

			return deviceTypeImage != TriggerDeviceType.Unknown && deviceTypeImage != TriggerDeviceType.MobileApp;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
