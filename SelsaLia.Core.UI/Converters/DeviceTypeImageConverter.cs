/*
 * Maps a trigger device type to an image path or, when the parameter is the string "tooltip", to a
 * localized name for that device.
 */
using System;
using System.Globalization;
using SelsaLia.Core.ButtonMapping;
using ResourceManagement;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Converters
{
	public class DeviceTypeImageConverter : IValueConverter
	{
		public DeviceTypeImageConverter()
		{
		}

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Unboxes directly, so the value must be a boxed TriggerDeviceType; null throws.
			var deviceTypeImage = (TriggerDeviceType)value;
			// Any parameter other than exactly "tooltip", null included, selects the image path.
			var isTooltip = parameter as string == "tooltip";

			switch (deviceTypeImage)
			{
				case TriggerDeviceType.Microphone:
					return isTooltip ? Localization.Get("ButtonMapping.TriggerType.Microphone") : "Images/DeviceTypes/Microphone.png";
				case TriggerDeviceType.Keyboard:
					return isTooltip ? Localization.Get("ButtonMapping.TriggerType.Keyboard") : "Images/DeviceTypes/Keyboard.png";
				case TriggerDeviceType.MobileApp:
					return isTooltip ? Localization.Get("ButtonMapping.TriggerType.Mobile") : "Images/DeviceTypes/Mobile.png";
				case TriggerDeviceType.FootPedal:
					return isTooltip ? Localization.Get("ButtonMapping.TriggerType.Foot") : "Images/DeviceTypes/Footpedal.png";
				case TriggerDeviceType.HandControl:
					return isTooltip ? Localization.Get("ButtonMapping.TriggerType.Hand") : "Images/DeviceTypes/HandControl.png";
				// Types without a case, such as Unknown, give an empty string in both modes.
				default:
					return string.Empty;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
