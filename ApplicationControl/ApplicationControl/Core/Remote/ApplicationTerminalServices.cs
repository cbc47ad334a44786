/*
 * Represents a Terminal Services remote session; isRemoteApp recognizes its window by process name
 * or real class name, and the constructor forwards process id, window handle and environment to
 * the base with null as the fourth argument.
 */
using System;
using Configuration.Core;
using DesktopDictation.DictationTarget;
using WelreVan.VCC.Service;

namespace ApplicationControl.Core.Remote;

public class ApplicationTerminalServices : ApplicationRemoteService
{
    public ApplicationTerminalServices(uint procId, IntPtr winHandle, IEnvironmentExt environment)
        : base(procId, winHandle, environment, null)
    {
    }

    protected override string GetRemoteType() =>
        "Terminal Services";


    #region Check for supported applications
    public const string ProcessName = "mstsc";
    private const string ClassName = "IHWindowClass";

    /// <summary>
    /// A null window gives false, because null never equals either non-null constant.
    /// </summary>
    public static bool isRemoteApp(IAppWindow appWin) =>
        appWin?.GetProcessName() == ProcessName ||
        appWin?.GetRealClassName() == ClassName;

    #endregion

}
