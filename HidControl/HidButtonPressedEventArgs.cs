/*
 * Reports a button event from a device: the handler and device it came from, which HidButton, and
 * whether it was released rather than pressed.
 */
using System;

namespace HidControl
{
	public class HidButtonPressedEventArgs : EventArgs
	{
		public IHidHandler Handler { get; set; }

		public HidInfo DeviceInfo { get; set; }

		public HidButton Button { get; set; }

		public bool IsReleased { get; set; }

		public HidButtonPressedEventArgs()
		{
		}

		public HidButtonPressedEventArgs(IHidHandler handler, HidInfo deviceInfo, HidButton button, bool isReleased)
		{
			Handler = handler;
			DeviceInfo = deviceInfo;
			Button = button;
			IsReleased = isReleased;
		}
	}
}
