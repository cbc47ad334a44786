/*
 * Creates app windows either from a window handle or from a process id and title.
 */
using System;
using RemoteContract;

namespace DesktopDictation.DictationTarget
{
    public interface IAppWindowFactory
    {
        IAppWindow CreateAppWindow(IntPtr windowHandle);

        IAppWindow CreateAppWindow(uint processId, string windowTitle);
    }
}
