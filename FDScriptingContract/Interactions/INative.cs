/*
 * Declares a COM-visible set of calls named after Win32 user-interface functions, for scripts.
 * Handles go in as int while several results come back as IntPtr, so a returned handle must be
 * narrowed to int before it is passed to another call. Results that Win32 returns as structures,
 * such as cursor and caret positions or window rectangles, come back here as strings whose format
 * the implementation sets. Variants that differ only in parameter types get numbered names because
 * COM exports overloads under decorated names.
 */
using System.Runtime.InteropServices;

namespace FDScriptingContract.Interactions
{
    [ComVisible(true)]
    public interface INative
    {
        bool AttachThreadInput(uint idAttach, uint idAttachTo, bool fAttach);
        /// <summary>
        /// The hook handle is passed as int, like the window handles.
        /// </summary>
        System.IntPtr CallNextHookEx(int hhk, int nCode, int wParam, int lParam);
        System.IntPtr ChildWindowFromPoint(int hWndParent, int pointX, int pointY);
        /// <summary>
        /// The converted point comes back as a string rather than as separate coordinates.
        /// </summary>
        string ClientToScreen(int hWnd, int pointX, int pointY);
        bool EnumChildWindows(int hwnd);
        bool EnumWindows();
        System.IntPtr FindWindow(string strclassName, string strWindowName);
        System.IntPtr FindWindowEx(int parentHandle, int childAfter, string className, string windowTitle);
        System.IntPtr GetAncestor(int hwnd, int gaFlags);
        int GetAsyncKeyState(int vKey);
        string GetCaretPos();
        string GetCaretPosition();
        string GetClassName(int hWnd, string className, int nMaxCount);
        string GetCursorPos();
        System.IntPtr GetDC(int hWnd);
        System.IntPtr GetFocus();
        System.IntPtr GetForegroundWindow();
        string GetGUIThreadInfo(uint idThread);
        string GetKeyboardState();
        string GetLastInputInfo(int sizeOf, uint dwTime);

        string GetScrollInfo(int hwnd, int fnBar, uint fMask = 0, int nMin = 0, int nMax = 0, uint nPage = 0, int nPos = 0, int nTrackPos = 0);
        System.IntPtr GetWindowDC(int hWnd);
        int GetWindowLong(int hwnd, int index);
        /// <summary>
        /// The rectangle and point parameters all default to 0, and the result is a string.
        /// </summary>
        string GetWindowRect(int hWnd, int left = 0, int right = 0, int top = 0, int bottom = 0, int x = 0, int y = 0);
        string GetWindowText(int hWnd, string text, int nMaxCount);
        int GetWindowTextLength(int hWnd);
        string GetWindowThreadProcessId(int hWnd);
        /// <summary>
        /// GetWindowThreadProcessId returns a string, while GetWindowThreadProcessId1 takes a
        /// processId and returns an int.
        /// </summary>
        int GetWindowThreadProcessId1(int hWnd, int processId);
        bool IsLevelTopWindow(int hWnd);
        bool IsWindow(int hWnd);
        bool IsWindowVisible(int hWnd);
        bool LockWindowUpdate(int hWndLock);
        string MapWindowPoints(int hwndFrom, int hwndTo, int pointX, int pointY, int cPoints);
        bool MoveWindow(int hWnd, int X, int Y, int nWidth, int nHeight, bool bRepaint);
        /// <summary>
        /// PostMessage takes msg as an int, PostMessage1 takes it as a uint, and PostMessage2 also
        /// widens wParam and lParam to ulong.
        /// </summary>
        System.IntPtr PostMessage(int hWnd, int msg, int wParam, int lParam);
        System.IntPtr PostMessage1(int hWnd, uint msg, int wParam, int lParam);
        System.IntPtr PostMessage2(int hWnd, uint msg, ulong wParam, ulong lParam);
        int RealGetWindowClass(int hwnd, string pszType, uint cchType);
        bool RegisterHotKey(int hWnd, int id, uint fsModifiers, uint vk);
        int RegisterWindowMessage(string lpString);
        bool ReleaseCapture();
        bool ReleaseDC(int hWnd, int hDC);
        /// <summary>
        /// The only member that takes an IntPtr handle and a ref System.Drawing.Point, so its
        /// result can be written back into the caller's variable instead of returned.
        /// </summary>
        bool ScreenToClient(System.IntPtr hWnd, ref System.Drawing.Point lpPoint);
        /// <summary>
        /// SendMessage and SendMessage1 have identical parameter and return types, so only the name
        /// selects between them. SendMessage2 takes a string lParam, SendMessage3 returns a string,
        /// and SendMessage4 widens wParam and lParam to ulong.
        /// </summary>
        System.IntPtr SendMessage(int hWnd, uint msg, int wParam, int lParam);
        System.IntPtr SendMessage1(int hWnd, uint msg, int wParam, int lParam);
        System.IntPtr SendMessage2(int hWnd, uint msg, int wParam, string lParam);
        string SendMessage3(int hWnd, uint Msg, int wParam, int lParam);
        System.IntPtr SendMessage4(int hWnd, uint msg, ulong wParam, ulong lParam);
        System.IntPtr SetFocus(int hWnd);
        bool SetForegroundWindow(int hWnd);
        /// <summary>
        /// Keyboard state travels as a string: GetKeyboardState returns one, and SetKeyboardState
        /// and ToAscii take one.
        /// </summary>
        bool SetKeyboardState(string keyStates);
        System.IntPtr SetParent(int hWndChild, int hWndNewParent);
        /// <summary>
        /// Every parameter is required here, while GetScrollInfo defaults all but hwnd and fnBar.
        /// </summary>
        string SetScrollInfo(int hwnd, int fnBar, uint cbSize, uint fMask, int nMin, int nMax, uint nPage, int nPos, int nTrackPos, bool fRedraw);
        int SetWindowLong(int hWnd, int nIndex, int dwNewLong);
        bool SetWindowPos(int hWnd, int hWndInsertAfter, int x, int y, int cx, int cy, uint uFlags);
        bool ShowWindow(int hWnd, int nCmdShow);
        string ToAscii(uint uVirtKey, uint uScanCode, string keyStates, string transKeys, uint fuState);
        bool UnhookWindowsHookEx(int hhk);
        bool UnhookWinEvent(int hWinEventHook);
        bool UnregisterHotKey(int hWnd, int id);
        System.IntPtr WindowFromPoint(int pointX, int pointY);
    }
}
