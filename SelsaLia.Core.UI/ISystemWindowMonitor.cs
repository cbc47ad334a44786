using System;
using DesktopDictation.DictationTarget;

namespace SelsaLia.Core.UI
{
    /// <summary>
    /// Watches the windows of all applications and reports the number of each one that closes.
    /// </summary>
    public interface ISystemWindowMonitor
    {
        event Action<int> WindowClosed;

        void Start();

        void Stop();

        int GetWindowNumber(IAppWindow appWindow);
    }
}
