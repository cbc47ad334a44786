/*
 * Carries the handler and the HidInfo of a device that has connected, for DeviceConnected
 * subscribers.
 */
using System;

namespace HidControl
{
	public class HidConnectedEventArgs : EventArgs
	{
		public IHidHandler Handler { get; set; }

		public HidInfo DeviceInfo { get; set; }

		public HidConnectedEventArgs()
		{
		}

		public HidConnectedEventArgs(IHidHandler handler, HidInfo deviceInfo)
		{
			Handler = handler;
			DeviceInfo = deviceInfo;
		}
	}
}
