using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using CoreGraphics;
using DesktopDictation.DictationTarget;
using Foundation;
using SelsaLia.Core.UI;
using ObjCRuntime;

namespace SelsaLia.macOS.Lib {
	public class MacSystemWindowMonitor : ISystemWindowMonitor {
		private List<int> previousRecordedWindows;

		private readonly AccessibilityService accessibilityService;

		private readonly Timer pollingTimer;

		/// <summary>
		/// Bit 4 of the window-list option asks CoreGraphics to leave out desktop elements, so only
		/// application windows are compared.
		/// </summary>
		private static readonly uint CGWindowListOption_ExcludeDesktopElements = 1 << 4;
		private static readonly uint kCGNullWindowID = 0;

		public event Action<int> WindowClosed;

		public MacSystemWindowMonitor(AccessibilityService accessibilityService) {
			this.accessibilityService = accessibilityService;
			pollingTimer = new Timer(OnTimerTick);
		}

		public void Start() {
			// Polls every 300 ms starting at once; a closed window is reported up to one interval
			// late.
			pollingTimer.Change(0, 300);
		}

		public void Stop() {
			// A period of -1 disables the timer without disposing it, so Start can resume it.
			pollingTimer.Change(-1, -1);
		}

		public int GetWindowNumber(IAppWindow appWindow) {
			var winSize = this.accessibilityService.GetSize(appWindow.GetTopWindowHandle());
			var winTitle = appWindow.GetTopWindowTitle();

			var windowsInfo = GetAllWindowInfos();

			var matchedWindowNumber = -1;

			// Matches on exact integer bounds and title; with several identical matches the last
			// one listed wins, and -1 means nothing matched.
			windowsInfo.ForEach(dict => {
				var bounds = (NSDictionary) ((NSDictionary) dict)["kCGWindowBounds"];
				var title = (NSString) ((NSDictionary) dict)["kCGWindowName"];
				var bHeight = (int) (NSNumber) bounds["Height"];
				var bWidth = (int) (NSNumber) bounds["Width"];
				var bX = (int) (NSNumber) bounds["X"];
				var bY = (int) (NSNumber) bounds["Y"];

				if (bHeight == winSize.Height && bWidth == winSize.Width && bX == winSize.X && bY == winSize.Y && (string) title == winTitle)
				{
					matchedWindowNumber = (int) (NSNumber) ((NSDictionary) dict)["kCGWindowNumber"];
				}
			});

			return matchedWindowNumber;
		}

		private void OnTimerTick(object state) {
			try {
				List<int> windowNumbers = GetAllWindowNumbers();
				// An empty or missing snapshot is only recorded, never compared, so the first tick
				// after start, or after every window went away, raises no WindowClosed.
				if (this.previousRecordedWindows == null || !this.previousRecordedWindows.Any()) {
					this.previousRecordedWindows = windowNumbers;
					return;
				}

				// Runs on a thread-pool thread, so WindowClosed handlers are not called on the UI
				// thread.
				this.previousRecordedWindows.ForEach(prev => {
					if (!windowNumbers.Contains(prev)) {
						WindowClosed?.Invoke(prev);
					}
				});
				this.previousRecordedWindows = windowNumbers;
			}
			catch (Exception ex) {
				Log.Error("An unexpected exception occurred determining closed windows", ex);
			}
		}

		private List<int> GetAllWindowNumbers() {
			var windowsInfo = Runtime.GetNSObject<NSArray>(CGWindowListCopyWindowInfo(CGWindowListOption_ExcludeDesktopElements, kCGNullWindowID), true);

			var numWindows = (int) windowsInfo.Count;

			var windowNumbers = new List<int>(numWindows);

			for (nuint i = 0; i < windowsInfo.Count; i++)
			{
				var info = windowsInfo.GetItem<NSDictionary<NSString, NSObject>>(i);
				var number = (int) (NSNumber) info[new NSString("kCGWindowNumber")];
				windowNumbers.Add(number);
			}

			return windowNumbers;
		}

		private List<NSDictionary<NSString,NSObject>> GetAllWindowInfos()
		{
			var windowsInfo = Runtime.GetNSObject<NSArray>(CGWindowListCopyWindowInfo(CGWindowListOption_ExcludeDesktopElements, kCGNullWindowID), true);

			var numWindows = (int) windowsInfo.Count;

			var infos = new List<NSDictionary<NSString, NSObject>>(numWindows);

			for (nuint i = 0; i < windowsInfo.Count; i++)
			{
				var info = windowsInfo.GetItem<NSDictionary<NSString, NSObject>>(i);
				infos.Add(info);
			}

			return infos;
		}

		[DllImport("/System/Library/Frameworks/QuartzCore.framework/QuartzCore" , EntryPoint = "CGWindowListCopyWindowInfo" )]
		private static extern IntPtr CGWindowListCopyWindowInfo (uint option, uint relativeToWindow);

		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(FocusTracker));
	}
}
