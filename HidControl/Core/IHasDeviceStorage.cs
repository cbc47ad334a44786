/*
 * Controls a device's storage: it toggles or sets read-only mode and copies a file or directory
 * onto the device, and GetReadOnlyMode can return null.
 */
using System.IO;

namespace HidControl.Core
{
	public interface IHasDeviceStorage
	{
		void ToggleReadOnlyMode();

		void SetReadOnlyMode(bool enabled);

		bool? GetReadOnlyMode();

		void CopyToMic(FileInfo file, string pathOnDevice = "");

		void CopyToMic(DirectoryInfo directory, string pathOnDevice = "");
	}
}
