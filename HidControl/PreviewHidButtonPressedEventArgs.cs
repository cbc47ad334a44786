/*
 * Carries the same payload as the button-pressed args plus a Handled flag that subscribers can
 * set; neither constructor sets it, so it starts false.
 */
using System;

namespace HidControl
{
	public class PreviewHidButtonPressedEventArgs : EventArgs
	{
		public IHidHandler Handler { get; set; }

		public HidInfo DeviceInfo { get; set; }

		public HidButton Button { get; set; }

		public bool IsReleased { get; set; }

		public bool Handled { get; set; }

		public PreviewHidButtonPressedEventArgs()
		{
		}

		public PreviewHidButtonPressedEventArgs(IHidHandler handler, HidInfo deviceInfo, HidButton button, bool isReleased)
		{
			Handler = handler;
			DeviceInfo = deviceInfo;
			Button = button;
			IsReleased = isReleased;
		}
	}
}
