/*
 * Finds the focused accessibility element through AccessibilityService and wraps it as an
 * IAppWindow. It first asks the system-wide element for its focused element, and when that is
 * IntPtr.Zero it falls back to the focused application.
 */
using DesktopDictation;
using DesktopDictation.DictationTarget;
using System;

namespace SelsaLia.macOS.Lib
{
    public class DesktopWindow : IDesktopWindow
    {
        private readonly AccessibilityService _axService;

        public DesktopWindow(AccessibilityService axService)
        {
            _axService = axService;
        }

        public IAppWindow GetFocusedAppWindow()
        {
            // Wraps whatever handle GetFocusedWindow returns, including IntPtr.Zero when both
            // lookups come back empty.
            return new AppWindow(GetFocusedWindow(), _axService);
        }

        public IntPtr GetFocusedWindow()
        {
            IntPtr system_wide_element_ = _axService.GetSystemUIElement();
            IntPtr systemFocusedElement = _axService.GetFocusedUIElement(system_wide_element_);
            if (systemFocusedElement == IntPtr.Zero)
            {
                systemFocusedElement = _axService.GetFocusedApplication();
            }
            return systemFocusedElement;
        }
    }
}
