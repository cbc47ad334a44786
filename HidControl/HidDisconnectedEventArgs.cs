/*
 * Carries the handler and the string id of a device that went away.
 */
using System;

namespace HidControl
{
	public class HidDisconnectedEventArgs : EventArgs
	{
		public IHidHandler Handler { get; set; }

		public string DeviceId { get; set; }

		public bool SelectedDeviceDisconnected { get; set; }

		public HidDisconnectedEventArgs()
		{
		}

		/// <summary>
		/// selectedDeviceDisconnected defaults to false, so callers pass it only when the removed
		/// device was the selected one.
		/// </summary>
		public HidDisconnectedEventArgs(IHidHandler handler, string deviceId, bool selectedDeviceDisconnected = false)
		{
			Handler = handler;
			DeviceId = deviceId;
			SelectedDeviceDisconnected = selectedDeviceDisconnected;
		}
	}
}
