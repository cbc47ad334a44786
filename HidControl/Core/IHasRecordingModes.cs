/*
 * Reads and sets a RecordingMode for each device, keyed by device name.
 */
namespace HidControl.Core
{
	public interface IHasRecordingModes
	{
		RecordingMode GetRecordingMode(string deviceName);

		void SetRecordingMode(string deviceName, RecordingMode recordingMode);
	}
}
