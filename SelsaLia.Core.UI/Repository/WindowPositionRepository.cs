/*
 * Saves and restores window size and position in machine user settings, keyed per login and window
 * prefix. PersistLocation reads the current frame from the window manager, stores height, width,
 * top, left and a maximized flag under keys shaped like login_prefix_WinTopPos_Mac, then saves the
 * settings. RetrieveLocation reads the same keys back. It returns null when nothing should or can
 * be restored, and Rectangle.Zero to mean the window was maximized.
 */
using System.Reflection;
using ApplicationControl.Core;
using SelsaLia.Contracts.UI;
using SelsaLia.Core.Settings;
using SelsaLia.Core.UI.NativeWindow;
using log4net;
using ResourceManagement;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Repository
{
	public class WindowPositionRepository
	{
		private readonly UserSessionDetails userSessionDetails;
		private readonly UserSettingsMonitor userSettingsMonitor;
		private readonly IWindowManager windowManager;
		private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public WindowPositionRepository(UserSessionDetails userSessionDetails, UserSettingsMonitor userSettingsMonitor,
			IWindowManager windowManager)
		{
			this.userSessionDetails = userSessionDetails;
			this.userSettingsMonitor = userSettingsMonitor;
			this.windowManager = windowManager;
		}

		/// <summary>
		/// Persists the window's position, height, and width into the MachineUserSettings and Saves them.
		/// </summary>
		/// <param name="windowIdentifier">The window Identifier.</param>
		/// <param name="positionRestorable">The position restorable window.</param>
		public void PersistLocation(string windowIdentifier, IPositionRestorable positionRestorable)
		{
			if (positionRestorable == null)
				return;

			if (!positionRestorable.ShouldPersistLocation)
				return;

			var loginName = userSessionDetails?.LoginName;
			var windowPrefix = positionRestorable.WindowPrefix;
			var windowFrame = windowManager.GetWindowFrame(windowIdentifier);
			if (windowFrame == null)
				return;

			// Coordinates are truncated to whole numbers; a frame 812.6 high is stored as 812.
			MachineUserSettings.Set($"{loginName}_{windowPrefix}_WinHeight_Mac", (int)windowFrame.Height);
			MachineUserSettings.Set($"{loginName}_{windowPrefix}_WinWidth_Mac", (int)windowFrame.Width);
			MachineUserSettings.Set($"{loginName}_{windowPrefix}_WinTopPos_Mac", (int)windowFrame.Y);
			MachineUserSettings.Set($"{loginName}_{windowPrefix}_WinLeftPos_Mac", (int)windowFrame.X);
			MachineUserSettings.Set($"{loginName}_{windowPrefix}_WinIsMaximized_Mac",
				windowManager.IsWindowMaximized(windowIdentifier));
			MachineUserSettings.Save(CommonResourceProvider.CurrentUserManager,
				CommonResourceProvider.CurrentUserSettings);
		}


		/// <summary>
		/// Pages that do not implement IPositionRestorable become null through the as cast and get
		/// no stored location.
		/// </summary>
		public Rectangle? RetrieveLocation(ContentPage page)
		{
			return RetrieveLocation(page as IPositionRestorable);
		}

		/// <summary>
		/// Retrieves the position of the window from the MachineUserSettings, and returns
		/// a Rectangle filled with the position of the window if it exists.
		/// </summary>
		/// <param name="positionRestorable">object for which the position is being restored</param>
		/// <returns>Rectangle filled with window position.</returns>
		private Rectangle? RetrieveLocation(IPositionRestorable positionRestorable)
		{
			if (positionRestorable == null)
				return null;

			if (!positionRestorable.ShouldRestoreLocation)
				return null;

			var windowPrefix = positionRestorable.WindowPrefix;
			// Scope defaults to true. For sharable windows it is true only when the
			// window-location setting is the string global, and that scope is passed to each
			// lookup below.
			var scope = true;
			if (positionRestorable.WindowLocationSharable)
			{
				scope = userSettingsMonitor.GetSettings()[FdSetting.WindowLocation].Value as string == "global";
			}
			var loginName = userSessionDetails.LoginName;
			// The top-position key alone decides whether a stored location exists; the other keys
			// fall back to -1 when absent.
			if (!MachineUserSettings.Contains($"{loginName}_{windowPrefix}_WinTopPos_Mac", scope))
				return null;

			try
			{
				var shouldPositionWindow = MachineUserSettings.Get($"{loginName}_{windowPrefix}_WinIsMaximized_Mac", false, scope);
				// A stored maximized flag wins over any stored size, and Rectangle.Zero tells the
				// caller to maximize instead of positioning.
				if (shouldPositionWindow)
				{
					_log.Info($"Restoring {windowPrefix} to be maximized");
					return Rectangle.Zero;
				}

				var prefHeight = MachineUserSettings.Get($"{loginName}_{windowPrefix}_WinHeight_Mac", -1, scope);
				var prefWidth = MachineUserSettings.Get($"{loginName}_{windowPrefix}_WinWidth_Mac", -1, scope);
				var topPos = MachineUserSettings.Get($"{loginName}_{windowPrefix}_WinTopPos_Mac", -1, scope);
				var leftPos = MachineUserSettings.Get($"{loginName}_{windowPrefix}_WinLeftPos_Mac", -1, scope);

				// For login user1 and prefix DebugWindow, the left value comes from the key
				// user1_DebugWindow_WinLeftPos_Mac.
				Rectangle rectangle = new Rectangle
				{
					Left = leftPos,
					Top = topPos,
					Width = prefWidth,
					Height = prefHeight
				};

				_log.Info($"Restoring {windowPrefix} to size: {rectangle}");
				return rectangle;
			}
			catch (System.Exception ex)
			{
				// Any failure while reading settings is logged and treated as no stored location.
				_log.Error(ex);
				return null;
			}
		}
	}
}
