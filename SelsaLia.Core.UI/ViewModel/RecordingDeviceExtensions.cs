/*
 * Wraps a recording device as a single-line drop-down entry whose value is the device itself.
 */
using SelsaLia.Core.RecognizerMonitoring;
using static SelsaLia.Core.UI.Element.DropDown;

namespace SelsaLia.Core.UI.ViewModel
{
	public static class RecordingDeviceExtensions
	{
		public static DropDownItem<RecordingDevice> ToDropDownItem(this RecordingDevice recordingDevice)
		{
			// Only a device named exactly "IPhone" shows the localized link-mobile text; any other
			// name is shown unchanged.
			return new DropDownItem<RecordingDevice>
			{
				Title = recordingDevice.Name == "IPhone" ? ResourceManagement.Localization.Get("MicSetup.Main.Menu.LinkMobile") : recordingDevice.Name,
				MultiLine = false,
				Value = recordingDevice
			};
		}
	}
}
