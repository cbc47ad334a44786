/*
 * Extension predicates over IAppWindow that classify an accessibility element by owning process,
 * top window title, role and bundle identifier, which the text controls use to choose how text is
 * read and written. Every predicate returns false for a null or invalid element before any other
 * lookup, and GetBundleIdentifier returns null in that case. Each bundle check goes through
 * GetBundleIdentifier, which maps the element's process id to a running application. IsText widens
 * the plain text roles with IsPossibleMSTextAncestor, so container roles in MS_OFFICE_SUITE apps
 * also count as text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using ApplicationControl.Core;
using DesktopDictation.DictationTarget;
using Foundation;
using SelsaLia.Core.UI.ViewModel;
using log4net;
using ResourceManagement;

namespace SelsaLia.macOS.Lib.TextControls
{
    public static class AppWindowExtensions
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(AppWindowExtensions));
        /// <summary>
        /// IsMsOfficeSuiteApp compares against these entries with ==, so a bundle identifier must
        /// match one of them exactly, including case.
        /// </summary>
        static readonly List<string> MS_OFFICE_SUITE = new List<string>()
        {
            "com.microsoft.Word",
            "com.microsoft.Outlook",
            "com.microsoft.Excel",
            "com.microsoft.onenote.mac"
        };


        /// <summary>
        /// Matched with List.Contains, which uses ordinal, case-sensitive string equality.
        /// </summary>
        private static readonly List<string> VS_CODE_BUNDLE_IDS = new List<string>()
        {
            "com.microsoft.VSCode",
            "com.microsoft.VSCodeInsiders"
        };

        /// <summary>
        /// Container roles that IsPossibleMSTextAncestor accepts only when the owning app's bundle
        /// is in MS_OFFICE_SUITE; they are compared ignoring case.
        /// </summary>
        private static readonly List<string> MS_OFFICE_ROLES = new List<string>()
        {
            "AXSplitGroup",
            "AXGroup",
            "AXScrollArea"
        };

        /// <summary>
        /// True only when the element's process id equals this process's id, meaning the element
        /// belongs to this application.
        /// </summary>
        public static bool IsSelf(this IAppWindow appWindow) =>
            appWindow != null && appWindow.IsValid() && appWindow.GetProcessId() == NSProcessInfo.ProcessInfo.ProcessIdentifier;

        /// <summary>
        /// Compares the top window title with the localized Speech Box title, ignoring case under
        /// the current culture, so the match follows the UI language.
        /// </summary>
        public static bool IsSpeechBoxWindow(this IAppWindow appWindow) =>
            appWindow != null && appWindow.IsValid() &&
            string.Equals(appWindow.GetTopWindowTitle(), Localization.Get("Speechbox.WindowTitle"), StringComparison.CurrentCultureIgnoreCase);
        public static bool IsSpeechBox(this IAppWindow appWindow) => appWindow != null && appWindow.IsText() && IsSpeechBoxWindow(appWindow);
        /// <summary>
        /// A null role returns false before any comparison. IsPossibleMSTextAncestor adds a bundle
        /// lookup, so an AXGroup outside MS_OFFICE_SUITE apps is not text.
        /// </summary>
        public static bool IsText(this IAppWindow appWindow)
        {
            if (appWindow != null && appWindow.IsValid())
            {
                var role = appWindow.GetRealClassName();
                return role != null &&
                       (string.Equals(role, "AXTextField", StringComparison.CurrentCultureIgnoreCase) ||
                        string.Equals(role, "AXTextArea", StringComparison.CurrentCultureIgnoreCase) ||
                        string.Equals(role, "AXStaticText", StringComparison.CurrentCultureIgnoreCase)||
                        appWindow.IsPossibleMSTextAncestor());
            }

            return false;
        }

        /// <summary>
        /// Matches an AXTextArea of the hard-coded bundle that has exactly one child whose role is
        /// AXStaticText. A text area with zero children, several children or a single non-static
        /// child returns false.
        /// </summary>
        public static bool IsEpicSmartTextBox(this IAppWindow appWindow)
        {
            if (appWindow == null || !appWindow.IsValid() || appWindow.GetBundleIdentifier() != "com.epic.hyperspace" || appWindow.GetRealClassName() != "AXTextArea")
            {
                return false;
            }

            var children = appWindow.GetChildren();
            if (children == null || children.Count != 1 || children[0].GetRealClassName() != "AXStaticText")
            {
                return false;
            }

            _log.Debug("Returns true");
            return true;
        }

        /// <summary>
        /// Uses the same bundle and role test as IsEpicSmartTextBox but requires no children,
        /// either a null or an empty list, so the two predicates never both hold for one element.
        /// </summary>
        public static bool IsEpicRegularTextArea(this IAppWindow appWindow)
        {
            if (appWindow == null || !appWindow.IsValid() || appWindow.GetBundleIdentifier() != "com.epic.hyperspace" || appWindow.GetRealClassName() != "AXTextArea")
            {
                return false;
            }

            var children = appWindow.GetChildren();
            if (children == null || children.Count == 0)
            {
                _log.Debug("Returns true");
                return true;
            }

            return false;
        }

        public static bool IsPossibleMSTextAncestor(this IAppWindow appWindow)
        {
            if (appWindow == null || !appWindow.IsValid() || !appWindow.IsMsOfficeSuiteApp())
            {
                return false;
            }

            string role = appWindow.GetRealClassName();
            return MS_OFFICE_ROLES.Any(officeRoll => officeRoll.Equals(role, StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// Resolves the bundle through NSRunningApplication by the element's process id. Returns
        /// null when no running application has that id or the element is invalid.
        /// </summary>
        public static string GetBundleIdentifier(this IAppWindow appWindow)
        {
            if (appWindow == null || !appWindow.IsValid())
            {
                return null;
            }
            _log.Debug("Getting bundle id for " + appWindow.GetProcessName());
            var process = NSRunningApplication.GetRunningApplication((int)appWindow.GetProcessId());
            if (process != null)
            {
                _log.Debug("Found bundle " + process.BundleIdentifier);
                return process.BundleIdentifier;
            }
            return null;
        }
        public static bool IsMsOfficeSuiteApp(this IAppWindow appWindow)
        {
            if (appWindow == null || !appWindow.IsValid())
            {
                return false;
            }

            var bundleId = GetBundleIdentifier(appWindow);
            if (string.IsNullOrEmpty(bundleId))
            {
                _log.Debug("Could not get bundle id, so its definitely not Office");
                return false;
            }
            return MS_OFFICE_SUITE.Any(appBundle => appBundle == bundleId);
        }

        public static bool IsVsCodeApp(this IAppWindow appWindow)
        {
            if (appWindow == null || !appWindow.IsValid())
            {
                return false;
            }

            var bundleId = GetBundleIdentifier(appWindow);
            return !string.IsNullOrEmpty(bundleId) && VS_CODE_BUNDLE_IDS.Contains(bundleId);
        }
    }
}
