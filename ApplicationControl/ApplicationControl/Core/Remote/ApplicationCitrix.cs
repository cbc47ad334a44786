/*
 * Represents a Citrix-hosted remote application as an ApplicationRemoteService that has no
 * communication channel. It also tells whether a window or process name belongs to a Citrix client
 * by matching the process name exactly.
 */
using System;
using Configuration.Core;
using DesktopDictation.DictationTarget;

namespace ApplicationControl.Core.Remote
{
    public class ApplicationCitrix : ApplicationRemoteService
    {
        private const string WindowsProcessName = "wfica32";
        private const string MacOSProcessName = "Citrix Viewer";

        public ApplicationCitrix(uint procId, IntPtr winHandle, IEnvironmentExt environment)
            : base(procId, winHandle, environment, null)
        { }

        protected override string GetRemoteType() { return "Citrix"; }

        public static bool isRemoteApp(IAppWindow appWin)
        {
            // For a null window, the null-conditional call yields a null name, which the string
            // overload then rejects.
            return isRemoteApp(appWin?.GetProcessName());
        }

        /// <summary>
        /// The match is exact and case-sensitive against the Windows and macOS client process
        /// names. Any other string, including null, falls to the default branch and returns false.
        /// </summary>
        public static bool isRemoteApp(string processName)
        {
            switch (processName)
            {
                case ApplicationCitrix.WindowsProcessName:
                case ApplicationCitrix.MacOSProcessName:
                    return true;
                default:
                    return false;
            }
        }
    }
}
