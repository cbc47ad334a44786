/*
 * Tracks which running application and which tracked window are currently active, and keeps the
 * one before each in static properties. The constructor seeds both app properties with this
 * process's own application, then observes workspace activation notifications so that each
 * activation moves ActiveApp into PreviousApp. TrackableWindow instances update ActiveWindow and
 * PreviousWindow the same way whenever they become key.
 */
using AppKit;
using Foundation;
using System;

namespace SelsaLia.macOS.Lib
{
	public class ActiveApplicationMonitor
	{
		public static NSRunningApplication PreviousApp { get; private set; }
		public static NSRunningApplication ActiveApp { get; private set; }

		public static NSWindow PreviousWindow { get; internal set; }
		public static NSWindow ActiveWindow { get; internal set; }

		public static bool IsActiveApplication { get; private set; } = true;

		public static bool CanBecomeActiveApplication { get; set; } = true;

		public ActiveApplicationMonitor()
		{
			ActiveApp = NSRunningApplication.GetRunningApplication(Foundation.NSProcessInfo.ProcessInfo.ProcessIdentifier);
			PreviousApp = ActiveApp;
			NSWorkspace.Notifications.ObserveDidActivateApplication((sender, e) =>
			{
				// When CanBecomeActiveApplication is false, this notification leaves
				// IsActiveApplication unchanged and sets the flag back to true, so clearing it
				// skips exactly one update. PreviousApp and ActiveApp still shift either way.
				if (CanBecomeActiveApplication)
					IsActiveApplication = NSProcessInfo.ProcessInfo.ProcessIdentifier == e.Application.ProcessIdentifier;
				else
					CanBecomeActiveApplication = true;
				PreviousApp = ActiveApp;
				ActiveApp = e.Application;
			});
		}

		public class TrackableWindow : NSWindow
		{
			public TrackableWindow()
			{
				WeakDelegate = null;
				MacAquaAppearance.Apply(this);
				this.DidBecomeKey += (sender, args) =>
				{
					// Moving the current window into PreviousWindow before assigning this one
					// keeps the old value; swapping the two steps would leave both properties
					// pointing at this window.
					ActiveApplicationMonitor.PreviousWindow = ActiveApplicationMonitor.ActiveWindow;
					ActiveApplicationMonitor.ActiveWindow = this;
				};
			}

			/// <summary>
			/// Wraps an existing native window from its handle and subscribes DidBecomeKey once, so
			/// the window records itself once per key change.
			/// </summary>
			public TrackableWindow(IntPtr ptr) : base(ptr)
			{
				WeakDelegate = null;
				this.DidBecomeKey += (sender, args) =>
				{
					ActiveApplicationMonitor.PreviousWindow = ActiveApplicationMonitor.ActiveWindow;
					ActiveApplicationMonitor.ActiveWindow = this;
				};
			}
		}
	}
}
