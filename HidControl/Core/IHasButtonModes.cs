/*
 * Gets and sets a ButtonMode for each device, keyed by device name.
 */
namespace HidControl.Core
{
	public interface IHasButtonModes
	{
		void SetButtonMode(string deviceName, ButtonMode buttonMode);

		ButtonMode GetButtonMode(string deviceName);
	}
}
