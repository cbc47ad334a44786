/*
 * Recognizes VMware Horizon remote sessions and maps a window to the process hosting its embedded
 * session. GetProcessId accepts the remote host process directly; for the client process it
 * searches for an embedded child window and caches the result per top window in a static
 * dictionary, which Close prunes. When no embedded child exists yet, a shared one-shot timer
 * raises RecheckSessionWindow two seconds later so listeners can call again.
 */
using DesktopDictation.DictationTarget;
using WelreVan.VCC.Service;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Timers;
using Configuration.Core;
using log4net;

namespace ApplicationControl.Core.Remote;
public class ApplicationVMWareBridged : ApplicationRemoteService
{
    private static readonly ILog _log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    /// <summary>
    /// Static cache keyed by top window handle, holding the process id of the embedded session
    /// found under it.
    /// </summary>
    private static readonly Dictionary<IntPtr, uint> _remoteWindowProcs = new();
    private static Timer _recheckTimer;

    public ApplicationVMWareBridged(uint procId, IntPtr winHandle, IEnvironmentExt environment)
        : base(procId, winHandle, environment, null)
    {
    }

    protected override string GetRemoteType() =>
        "VMWare Horizon";


    #region Check for supported applications

    private const string ClientClassName = "vmware horizon client app window";
    private const string ClientWinTitle = "vmware horizon client"; // For bricked session where client class changes
    private const string DllHostClassName = "mksembedded";
    public const string ClientProcName = "vmware-view";
    public const string DllHostProcName = "vmware-remotemks";

    public static bool isRemoteApp(IAppWindow appWin) =>
        GetProcessId(appWin) != 0;

    public static uint GetProcessId(IAppWindow appWin)
    {
        // A new lookup cancels any pending recheck, so the event only fires if two seconds pass
        // with no further calls.
        if (_recheckTimer?.Enabled == true)
        {
            _recheckTimer.Stop();
        }

        // The remote host process owns the session itself, so its own id is the answer.
        if (appWin.GetProcessName() == DllHostProcName)
        {
            return appWin.GetProcessId();
        }

        if (appWin.GetProcessName() != ClientProcName) return 0;

        if (_remoteWindowProcs.ContainsKey(appWin.GetTopWindowHandle()))
        {
            return _remoteWindowProcs[appWin.GetTopWindowHandle()];
        }

        // The plain Horizon client window, recognized by class name or title, hosts no session and
        // counts as not remote.
        if (appWin.GetTopAppWindow().GetRealClassName().ToLower() == ClientClassName) return 0;
        if (appWin.GetTopWindowTitle().ToLower() == ClientWinTitle) return 0;

        var childAppWin = appWin.GetChildAppWindow(childAppWin => childAppWin.GetRealClassName().ToLower() == DllHostClassName);

        if (childAppWin == null)
        {
            _log.Info($"No embedded session for Window={appWin.WindowHandle} TopWindow={appWin.GetTopWindowHandle()} ProcessId={appWin.GetProcessId()}");

            // Created once and reused; AutoReset false makes each Start fire the event a single
            // time, with null sender and arguments.
            if (_recheckTimer == null)
            {
                _recheckTimer = new Timer(2000);
                _recheckTimer.AutoReset = false;
                _recheckTimer.Elapsed += (_, _) => RecheckSessionWindow?.Invoke(null, null);
            }

            _recheckTimer.Start();

            // Continue with polling method
            return 0;
        }

        _log.Info(
            $"Found embedded session (ProcessId={childAppWin.GetProcessId()}) for Window={appWin.WindowHandle} TopWindow={appWin.GetTopWindowHandle()} ProcessId={appWin.GetProcessId()}");
        // Stores the embedded process id under the top window handle, so later calls for any
        // window in that top window return it from the cache.
        _remoteWindowProcs.Add(appWin.GetTopWindowHandle(), childAppWin.GetProcessId());
        return childAppWin.GetProcessId();
    }

    public static event EventHandler RecheckSessionWindow;

    public override void Close()
    {
        // Removes this instance's window handle from the static cache before base cleanup.
        _remoteWindowProcs.Remove(WinHandle);
        base.Close();
    }

    #endregion


}
