/*
 * Builds AppWindow wrappers around window handles, either from a given handle or by finding a
 * window with a given title through the accessibility service.
 */
using System;
using DesktopDictation.DictationTarget;

namespace SelsaLia.macOS.Lib
{
	public class MacAppWindowFactory : IAppWindowFactory
	{
		private AccessibilityService _accessibilityService;
		public MacAppWindowFactory(AccessibilityService accessibilityService)
		{
			_accessibilityService = accessibilityService;
		}

		public IAppWindow CreateAppWindow(IntPtr windowHandle)
		{
			return new AppWindow(windowHandle, _accessibilityService);
		}

		public IAppWindow CreateAppWindow(uint processId, string windowTitle)
		{
			var windowHandle = _accessibilityService.GetWindowWithTitle(windowTitle);
			// A zero handle means no window with that title was found, so the caller gets null
			// instead of a wrapper.
			if(windowHandle == IntPtr.Zero)
			{
				return null;
			}

			return new AppWindow(windowHandle, _accessibilityService);
		}
	}
}
