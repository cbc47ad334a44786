using System;

namespace WelreVan.Common.WindowsApi
{
    /// <summary>
    /// Called by SetWindowsHookEx hooks; the result goes back to the hook chain.
    /// </summary>
    public delegate IntPtr HookProc(int code, IntPtr wParam, IntPtr lParam);

    /// <summary>
    /// Called by SetWinEventHook for each window event.
    /// </summary>
    public delegate void WinEventDelegate(IntPtr hWinEventHook, uint eventType, IntPtr hwnd, int idObject, int idChild, uint dwEventThread, uint dwmsEventTime);

    /// <summary>
    /// Called by EnumWindows and EnumChildWindows for each window; false stops the enumeration.
    /// </summary>
    public delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);
}
