/*
 * Gives named constants to HID vendor ID values, one per device.
 */
namespace SelsaLia.macOS.Lib.HID
{
	public enum HidVendorId
	{
		PhilipsSpeechMikePro = 0x0911,
		OlympusRecMic = 0x07B4,
		NormenexPowerMic = 0x0554
	}
}
