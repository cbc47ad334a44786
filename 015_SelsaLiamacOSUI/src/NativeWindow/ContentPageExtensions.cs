using AppKit;
using Xamarin.Forms;
using Xamarin.Forms.Platform.MacOS;
using log4net;
using System;
using System.Reflection;

namespace SelsaLia.macOS.UI.NativeWindow
{

    
    //Created this extension because of an issue with the CreateViewController on a Page, which loaded a NSWindow
    //before AppKit was prepared to handle it.
	public static class ContentPageExtensions
	{
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static NSViewController CreateSafeViewController(this ContentPage page)
		{
            try
            {
                // Creating the controller before any application window exists failed, so null is
                // returned until one does.
                if (page != null &&
                    NSApplication.SharedApplication != null &&
                    NSApplication.SharedApplication.Windows != null &&
                    NSApplication.SharedApplication.Windows.Length > 0 &&
                    NSApplication.SharedApplication.Windows[0] != null)
                {
                    //If it gets to this point, it is Safe to Create the ViewController with Page
                    //There is a Window Loaded and NSApplication is Ready to handle the WindowController view.
                    return page.CreateViewController();
                }
            }
            catch (Exception e)
            {
                // Failures are logged and swallowed, so callers must handle a null controller.
                _log.Warn(e.Message);
            }
            
            return null;
        }
    }
}
