using System;

namespace DesktopDictation
{
    /// <summary>
    /// Focus tracker that can start, stop, or decide from a window whether to run. It exposes the
    /// focused window, and its FocusChanged event passes the new focused window. It is disposable.
    /// </summary>
    public interface IFocusTracker : IDisposable
    {
        event FocusChangedHandler FocusChanged;
        void Start();
        void Stop();

        void StartOrStopBasedOnWindow(DictationTarget.IAppWindow appWin);

        DictationTarget.IAppWindow FocusedWindow
        {
            get;
        }
    }

    public delegate void FocusChangedHandler(DictationTarget.IAppWindow focusedAppWindow);
}
