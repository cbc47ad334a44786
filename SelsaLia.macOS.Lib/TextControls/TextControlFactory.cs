/*
 * Chooses the ITextControl for an accessibility element, or returns null when the element should
 * not be driven as text. GetTextControl first runs ResolveSpeechBoxEditor, so that focus on this
 * app's Speech Box window is redirected to its first text descendant. It then tests for the Speech
 * Box, then other processes by name and bundle, and finally plain text roles. Every control it
 * creates receives the same shared dependencies held in the fields.
 */
using System;
using System.Linq;
using ApplicationControl.Core;
using ApplicationControl.Core.NotificationDisplay;
using ApplicationInterfaceLib.Core;
using DesktopDictation.DictationTarget;
using SelsaLia.Core.UI.NativeWindow;
using SelsaLia.Core.UI.Pages;
using log4net;

namespace SelsaLia.macOS.Lib.TextControls
{
    public class TextControlFactory
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(TextControlFactory));

        private readonly IWindowManager windowManager;
        private readonly IPageFactory _pageFactory;
        private readonly INotificationDisplay _notificationDisplay;
        private readonly AccessibilityService _axService;
        private readonly IClipboard _clipboard;
        private readonly IKeyboard _keyboard;

        public TextControlFactory(
        	IWindowManager windowManager,
            IPageFactory pageFactory, 
            INotificationDisplay notificationDisplay,
            AccessibilityService axService,
            IClipboard clipboard,
            IKeyboard sendKeys
        )
        {
            this.windowManager = windowManager;
            _pageFactory = pageFactory;
            _notificationDisplay = notificationDisplay;
            _axService = axService;
            _clipboard = clipboard;
            _keyboard = sendKeys;
        }

        public ITextControl GetTextControl(IAppWindow appWindow)
        {
            // Must run before the checks below; otherwise a Speech Box window element that is not
            // itself text would fail IsText and yield null.
            appWindow = ResolveSpeechBoxEditor(appWindow);
            // Speech Box elements get a plain MacOSTextControl even when IsText is false, for
            // example when no text descendant was found.
            if (appWindow != null && appWindow.IsSelf() && appWindow.IsSpeechBoxWindow())
            {
                return new MacOSTextControl(
                    appWindow, 
                    windowManager, 
                    _pageFactory, 
                    _notificationDisplay, 
                    _axService, 
                    _clipboard,
                    _keyboard
                );
            }

            if (appWindow != null && appWindow.IsText())
            {
                if (!appWindow.IsSelf())
                {
                    // Check if this is Safari
                    if (appWindow.GetProcessName() != null && appWindow.GetProcessName().Contains("Safari"))
                    {
                        return new SafariTextControl(
                            appWindow, 
                            windowManager, 
                            _pageFactory, 
                            _notificationDisplay, 
                            _axService, 
                            _clipboard,
                            _keyboard
                        );
                    }
                    // Elements matching IsEpicSmartTextBox or IsVsCodeApp get no control, even
                    // though IsText is true for them.
                    if(appWindow.IsEpicSmartTextBox())
                    {
                        return null;
                    }
                    if (appWindow.IsVsCodeApp())
                    {
                        return null;
                    }
                }
                return new MacOSTextControl(
                    appWindow, 
                    windowManager, 
                    _pageFactory,
                    _notificationDisplay, 
                    _axService, 
                    _clipboard,
                    _keyboard
                );
            }

            return null;
        }

        /// <summary>
        /// Returns the input unchanged unless it is a non-text element of this process's Speech Box
        /// window. It searches from the top window when that window is valid, and falls back to the
        /// original element when no text descendant at index 0 exists.
        /// </summary>
        public IAppWindow ResolveSpeechBoxEditor(IAppWindow appWindow)
        {
            if (appWindow == null || appWindow.IsText() || !appWindow.IsSelf() || !appWindow.IsSpeechBoxWindow())
            {
                return appWindow;
            }

            var searchRoot = appWindow;
            var topWindow = appWindow.GetTopAppWindow();
            if (topWindow != null && topWindow.IsValid())
            {
                searchRoot = topWindow;
            }

            var editorHandle = _axService.GetTextDescendant(searchRoot.WindowHandle, 0);
            if (editorHandle == System.IntPtr.Zero)
            {
                _log.Info($"Speech Box editor not found for {appWindow}");
                return appWindow;
            }

            // Wraps the descendant handle in a new AppWindow that shares the factory's
            // AccessibilityService.
            var editor = new AppWindow(editorHandle, _axService);
            _log.Info($"Resolved Speech Box editor {editor} from {appWindow}");
            return editor;
        }
    }
}
