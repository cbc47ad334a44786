/*
 * A MacOSTextControl subtype that TextControlFactory returns for text elements in processes whose
 * name contains Safari. It adds no behavior and passes every dependency to the base constructor,
 * so it differs only in its runtime type.
 */
using ApplicationControl.Core;
using ApplicationControl.Core.NotificationDisplay;
using ApplicationInterfaceLib.Core;
using AppKit;
using CoreGraphics;
using DesktopDictation.DictationTarget;
using SelsaLia.Core.UI.Pages;
using Foundation;
using SelsaLia.Core.UI.NativeWindow;
using SelsaLia.Core.UI;

namespace SelsaLia.macOS.Lib.TextControls
{
    public class SafariTextControl : MacOSTextControl
    {
        public SafariTextControl(
            IAppWindow appElement, 
            IWindowManager windowManager, 
            IPageFactory pageFactory, 
            INotificationDisplay notificationDisplay, 
            AccessibilityService axService,
            IClipboard clipboard,
            IKeyboard keyboard
        ) : base(
            appElement, 
            windowManager, 
            pageFactory, 
            notificationDisplay, 
            axService, 
            clipboard,
            keyboard
        )
        {
        }
    }
}
