/*
 * Same members as IDesktopWindow: the focused window as a handle or an app window.
 */
using System;
using ApplicationInterfaceLib.Core;

namespace DesktopDictation.DictationTarget
{
    public interface IFocusWindow
    {
        IntPtr GetFocusedWindow();

        IAppWindow GetFocusedAppWindow();
    }
}
