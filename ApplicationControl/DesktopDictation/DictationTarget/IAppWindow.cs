/*
 * Handle-based view of a desktop window. It reads the title, class, process, size, and parent or
 * child windows. It tests the window's kind (WPF, Silverlight, remote or VMware proxy app) and
 * whether the window is valid, and it can focus the window or serialize it to JSON.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using ApplicationInterfaceLib.Core;

namespace DesktopDictation.DictationTarget
{
    public interface IAppWindow
    {
        AppWindowData AppWindowData { get; }
        IntPtr WindowHandle { get; }
        
        void ClearWindowTitleCache();
        bool Focus();

        /// <summary>
        /// Returns a child window that satisfies the given predicate.
        /// </summary>
        IAppWindow GetChildAppWindow(Predicate<IAppWindow> getChildWindow);

        List<IAppWindow> GetChildren();

        Rectangle GetDimensions();

        string GetClassName();

        uint GetProcessId();

        string GetProcessName();

        string GetRealClassName();

        IAppWindow GetTopAppWindow();

        IntPtr GetTopWindowHandle();

        string GetTopWindowTitle();

        string GetWindowTitle();

        bool IsFocused();

        bool IsRemoteApp();

        bool IsVMWareProxyApp();

        bool IsSilverlight();

        bool IsValid();

        bool IsWPF();

        string ToJsonString();

        string ToString();
    }
}
