using System;
using log4net;
using ApplicationInterfaceLib.Core.Macros;
using System.Linq;
using DesktopDictation.DictationTarget;

namespace ApplicationControl.Core.Extensions
{
    public static class MacroApplicationExtension
    {
        /// <summary>
        /// Mobile apps never match a window. Titles match as case-insensitive substrings, while
        /// process names must match whole, again ignoring case.
        /// </summary>
        public static bool MatchesWindow(this MacroApplication macroApp, IAppWindow window)
        {
            if (macroApp.IsMobile)
            {
                return false;
            }

            if (window == null)
            {
                return false;
            }

            //since window titles can be null, we need to handle things better so unit tests can pass
            string title = window.GetTopWindowTitle() ?? "??";
            //is window title a substring of the app window title?
            if (macroApp.WindowTitles != null &&
                macroApp.WindowTitles.Any(t => title.IndexOf(t, StringComparison.CurrentCultureIgnoreCase) != -1))
            {
                return true;
            }

            string process = window.GetProcessName() ?? "??";
            //do we match the process name?
            if (macroApp.ProcessNames != null &&
                macroApp.ProcessNames.Any(p => process.Equals(p, StringComparison.CurrentCultureIgnoreCase)))
            {
                return true;
            }

            return false;
        }
    }
}
