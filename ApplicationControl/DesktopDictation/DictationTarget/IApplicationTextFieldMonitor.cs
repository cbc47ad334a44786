/*
 * Tracks the window with focus, the window that receives dictation, and the active text field, and
 * exposes events for changes to these. Callers can pin a target window with a description and
 * clear it again, refresh or check the active app, look up the text field for any window, and save
 * or clear a remote correction app. Every update and load event passes the monitor itself together
 * with the focus and dictation windows, and the active-app events also pass the text field.
 */
using ApplicationInterfaceLib.Core;

namespace DesktopDictation.DictationTarget
{
    public interface IApplicationTextFieldMonitor
    {
        IAppWindow DictationAppWin { get; }
        IAppWindow FocusAppWin { get; }
        bool IsDictationEnabled { get; }

        event FocusAppUpdatedEventHandler FocusAppUpdated;
        event ActiveAppUpdatedEventHandler ActiveAppUpdated;

        event ActiveAppLoadedEventHandler ActiveAppLoaded;
        event TargetSetEventHandler TargetSet;

        void ClearTargetWindow();

        void Dispose();

        ApplicationInterfaceLib.Core.IApplicationTextField GetActiveApp();

        ApplicationInterfaceLib.Core.IApplicationTextField GetAppForWindow(IAppWindow appWin, string controlId = "");

        void SetTargetWindow(IAppWindow targetWindow, string controlId, string targetDescription);

        void UpdateActiveApp();
        void UpdateActiveApp(IAppWindow appWin, bool forceUpdate);

        void VerifyActiveAppIsValid();

        /// <summary>
        /// appWin defaults to null, so callers may omit the window in both calls.
        /// </summary>
        void SaveRemoteCorrectionApp(IAppWindow appWin=null);
        void ClearRemoteCorrectionApp(IAppWindow appWin=null);
    }

    /// <summary>
    /// Gets the monitor that raised it plus the focus and dictation windows, but no text field.
    /// </summary>
    public delegate void FocusAppUpdatedEventHandler(DictationTarget.IApplicationTextFieldMonitor appTextFieldMonitor, IAppWindow focusAppWin, IAppWindow dictationAppWin);

    public delegate void ActiveAppUpdatedEventHandler(DictationTarget.IApplicationTextFieldMonitor appTextFieldMonitor, IAppWindow focusAppWin, IAppWindow dictationAppWin, ApplicationInterfaceLib.Core.IApplicationTextField activeApp);

    public delegate void ActiveAppLoadedEventHandler(DictationTarget.IApplicationTextFieldMonitor appTextFieldMonitor, IAppWindow focusAppWin, IAppWindow dictationAppWin, ApplicationInterfaceLib.Core.IApplicationTextField activeApp);

    /// <summary>
    /// Carries only the target window and its description, with no text field.
    /// </summary>
    public delegate void TargetSetEventHandler(DictationTarget.IApplicationTextFieldMonitor appTextFieldMonitor, IAppWindow targetAppWindow, string targetDescription);
}
