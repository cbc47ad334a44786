/*
 * Converts a Xamarin.Forms content page into a native AppKit view controller, but only once the
 * shared application has a first window; otherwise, or if conversion throws, it logs a warning and
 * yields null.
 */
using System;
using System.Reflection;
using AppKit;
using log4net;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;

namespace SelsaLia.macOS.UI.NativeWindow
{
    public static class ContentPageExtensions
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static NSViewController CreateSafeViewController(this ContentPage page)
        {
            try
            {
                if (page != null &&
                    NSApplication.SharedApplication != null &&
                    NSApplication.SharedApplication.Windows != null &&
                    NSApplication.SharedApplication.Windows.Length > 0 &&
                    NSApplication.SharedApplication.Windows[0] != null)
                {
                    return page.CreateViewController();
                }
            }
            catch (Exception exc)
            {
                _log.Warn(exc.Message);
            }

            // Callers must handle null, which covers a null page, no window yet, or a failed
            // conversion.
            return null;
        }
    }
}
