/*
 * Decides whether a window counts as remote and looks up the process in this login session whose
 * name starts with fdconnect, ignoring case. Enabled needs both settings to be on, and the current
 * process must not itself be named fdconnect. GetProcessId returns 0 for windows that are not
 * remote, or when no matching process is running.
 */
using DesktopDictation.Config;
using DesktopDictation.DictationTarget;
using System;
using System.Diagnostics;
using System.Linq;
using ApplicationControl.Core.Remote;
using WelreVan.VCC.Channels;

namespace SelsaLia.macOS.Lib
{
	public class FDConnectTestFactory : IFDConnectTestFactory
	{
		public static bool Enabled
		{
			get
			{
				return AppSettings.Get(SettingKeys.RemoteHandlerEnabled, true) &&
				       AppSettings.Get(SettingKeys.EnableLocalFDConnect, false) &&
				       !Process.GetCurrentProcess().ProcessName.ToLower().StartsWith("fdconnect");
			}
		}

		/// <summary>
		/// Read once when the type is initialized, so both process searches match only processes in
		/// the same login session.
		/// </summary>
		static int _sessionId = Process.GetCurrentProcess().SessionId;

		public uint GetProcessId(IAppWindow appWin)
		{
			if (!IsRemoteApp(appWin))
				return 0;

			var fdcProcess = Process.GetProcesses().FirstOrDefault(p =>
				p.SessionId == _sessionId && p.ProcessName.ToLower().StartsWith("fdconnect"));

			return fdcProcess == null ? 0 : (uint) fdcProcess.Id;
		}

		public string FDConnectProcessName()
		{
			// Returns null when no matching process is running, because of FirstOrDefault and the
			// null-conditional access.
			return Process.GetProcesses()
				.FirstOrDefault(p => p.SessionId == _sessionId &&
				                     p.ProcessName.ToLower().StartsWith("fdconnect"))
				?.ProcessName;
		}

		public bool IsRemoteApp(IAppWindow appWin)
		{
			// Returns true only when the process is not named selsalia and none of the
			// Citrix, Terminal Services or VMWare checks claims the window.
			if (!appWin.GetProcessName().ToLower().StartsWith("selsalia") &&
			    !ApplicationCitrix.isRemoteApp(appWin) &&
			    !ApplicationTerminalServices.isRemoteApp(appWin) &&
			    !ApplicationVMWareBridged.isRemoteApp(appWin))
				return true;
			return false;
		}

		public ICommunicationChannel CreateChannel()
		{
			return null;
		}

		public string GetProcessName()
		{
			return string.Empty;
		}
	}
}
