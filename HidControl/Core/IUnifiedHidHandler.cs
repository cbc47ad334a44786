namespace HidControl.Core
{
	/// <summary>
	/// One front for the handlers of all device vendors: it raises their events as its own and
	/// routes LED, mode, storage and model calls to the handler of the named device.
	/// </summary>
	public interface IUnifiedHidHandler : IHidHandler, IHasButtonModes, IHasRecordingModes, IHasUndersideButton, IHasDeviceStorage
	{
		string GetDeviceFullName(string deviceName);
	}
}
