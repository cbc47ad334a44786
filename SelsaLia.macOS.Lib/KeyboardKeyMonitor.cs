/*
 * Raises KeyDown, with a null sender, for each key-down event AppKit delivers to this application,
 * and passes the event on unchanged.
 */
using System;
using AppKit;
using SelsaLia.Core.UI;

namespace SelsaLia.macOS.Lib
{
	public class KeyboardKeyMonitor : IKeyboardKeyMonitor
	{
		public event EventHandler KeyDown;

		public KeyboardKeyMonitor()
		{
			NSEvent.AddLocalMonitorForEventsMatchingMask(NSEventMask.KeyDown, (theEvent) =>
			{
				KeyDown?.Invoke(null, EventArgs.Empty);

				return theEvent;
			});
		}
	}
}
