/*
 * Queries and sets, by device name, whether the back button is disabled.
 */
namespace HidControl.Core
{
	public interface IHasUndersideButton
	{
		bool IsBackButtonDisabled(string deviceName);

		void ToggleUndersideButton(string deviceName, bool disableBackButton);
	}
}
