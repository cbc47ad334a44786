/*
 * Returns the focused window as a raw handle or an app window.
 */
using System;
using ApplicationInterfaceLib.Core;

namespace DesktopDictation.DictationTarget
{
    public interface IDesktopWindow
    {
        IntPtr GetFocusedWindow();

        IAppWindow GetFocusedAppWindow();
    }
}
