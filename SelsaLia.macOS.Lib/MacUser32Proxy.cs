/*
 * Implements the IUser32Proxy contract on macOS. Only two members return a value: ClassId gives an
 * empty string, and IsWindow reports true for any handle, including IntPtr.Zero. Calls to any
 * other member raise NotImplementedException, so callers must not reach those members.
 */
using System.Drawing;
using ApplicationInterfaceLib.Core;
using WelreVan.Common.WindowsApi;
using DesktopDictation.DictationTarget;
using System;
using System.Text;

namespace SelsaLia.macOS.Lib
{
	public class MacUser32Proxy : IUser32Proxy
	{
		/// <summary>
		/// Always an empty string, so a caller comparing class ids never gets a match against a
		/// non-empty id.
		/// </summary>
		public string ClassId
		{
			get
			{
				return string.Empty;
			}
		}

		public bool AttachThreadInput(uint idAttach, uint idAttachTo, bool fAttach)
		{
			throw new NotImplementedException();
		}

		public IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam)
		{
			throw new NotImplementedException();
		}

		public IntPtr ChildWindowFromPoint(IntPtr hWndParent, Point Point)
		{
			throw new NotImplementedException();
		}

		public bool ClientToScreen(IntPtr hWnd, ref Point lpPoint)
		{
			throw new NotImplementedException();
		}

		public bool EnumChildWindows(IntPtr hwndParent, EnumWindowsProc lpEnumFunc, IntPtr lParam)
		{
			throw new NotImplementedException();
		}

		public bool EnumWindows(EnumWindowsProc lpEnumFunc, IntPtr lParam)
		{
			throw new NotImplementedException();
		}

		public IntPtr FindWindow(string strclassName, string strWindowName)
		{
			throw new NotImplementedException();
		}

		public IntPtr FindWindowEx(IntPtr parentHandle, IntPtr childAfter, string className, string windowTitle)
		{
			throw new NotImplementedException();
		}

		public IntPtr GetAncestor(IntPtr hwnd, GetAncestor_Flags gaFlags)
		{
			throw new NotImplementedException();
		}

		public short GetAsyncKeyState(int vKey)
		{
			throw new NotImplementedException();
		}

		public bool GetCaretPos(out Point lpPoint)
		{
			throw new NotImplementedException();
		}

		public string GetCaretPosition()
		{
			throw new NotImplementedException();
		}

		public int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount)
		{
			throw new NotImplementedException();
		}

		public bool GetCursorPos(out Point lpPoint)
		{
			throw new NotImplementedException();
		}

		public IntPtr GetDC(IntPtr hWnd)
		{
			throw new NotImplementedException();
		}

		public IntPtr GetFocus()
		{
			throw new NotImplementedException();
		}

		public IntPtr GetForegroundWindow()
		{
			throw new NotImplementedException();
		}

		public bool GetGUIThreadInfo(uint idThread, out GUITHREADINFO lpgui)
		{
			throw new NotImplementedException();
		}

		public bool GetKeyboardState(byte[] lpKeyState)
		{
			throw new NotImplementedException();
		}

		public bool GetLastInputInfo(ref LASTINPUTINFO plii)
		{
			throw new NotImplementedException();
		}

		public bool GetScrollInfo(IntPtr hwnd, int fnBar, ref SCROLLINFO lpsi)
		{
			throw new NotImplementedException();
		}

		public IntPtr GetWindowDC(IntPtr hWnd)
		{
			throw new NotImplementedException();
		}

		public int GetWindowLong(IntPtr hwnd, int index)
		{
			throw new NotImplementedException();
		}

		public bool GetWindowRect(IntPtr hWnd, ref RECT lpRect)
		{
			throw new NotImplementedException();
		}

		public int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount)
		{
			throw new NotImplementedException();
		}

		public int GetWindowTextLength(IntPtr hWnd)
		{
			throw new NotImplementedException();
		}

		public uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId)
		{
			throw new NotImplementedException();
		}

		public uint GetWindowThreadProcessId1(IntPtr hWnd, IntPtr ProcessId)
		{
			throw new NotImplementedException();
		}

		public bool IsLevelTopWindow(IntPtr hWnd)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Reports true without inspecting the handle, so any validity check that goes through this
		/// proxy always passes.
		/// </summary>
		public bool IsWindow(IntPtr hWnd)
		{
			return true;
		}

		public bool IsWindowVisible(IntPtr hWnd)
		{
			throw new NotImplementedException();
		}

		public bool LockWindowUpdate(IntPtr hWndLock)
		{
			throw new NotImplementedException();
		}

		public int MapWindowPoints(IntPtr hwndFrom, IntPtr hwndTo, ref Point lpPoints, int cPoints)
		{
			throw new NotImplementedException();
		}

		public bool MoveWindow(IntPtr hWnd, int X, int Y, int nWidth, int nHeight, bool bRepaint)
		{
			throw new NotImplementedException();
		}

		public IntPtr PostMessage(IntPtr hWnd, int Msg, int wParam, int lParam)
		{
			throw new NotImplementedException();
		}

		public IntPtr PostMessage1(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam)
		{
			throw new NotImplementedException();
		}

		public IntPtr PostMessage2(IntPtr hWnd, uint Msg, ulong wParam, ulong lParam)
		{
			throw new NotImplementedException();
		}

		public uint RealGetWindowClass(IntPtr hwnd, System.Text.StringBuilder pszType, uint cchType)
		{
			throw new NotImplementedException();
		}

		public bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk)
		{
			throw new NotImplementedException();
		}

		public uint RegisterWindowMessage(string lpString)
		{
			throw new NotImplementedException();
		}

		public bool ReleaseCapture()
		{
			throw new NotImplementedException();
		}

		public bool ReleaseDC(IntPtr hWnd, IntPtr hDC)
		{
			throw new NotImplementedException();
		}

		public bool ScreenToClient(IntPtr hWnd, ref Point lpPoint)
		{
			throw new NotImplementedException();
		}

		public IntPtr SendMessage(IntPtr hWnd, uint Msg, int wParam, int lParam)
		{
			throw new NotImplementedException();
		}

		public IntPtr SendMessage1(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam)
		{
			throw new NotImplementedException();
		}

		public IntPtr SendMessage2(IntPtr hWnd, uint Msg, IntPtr wParam, StringBuilder lParam)
		{
			throw new NotImplementedException();
		}

		public IntPtr SendMessage3(IntPtr hWnd, uint Msg, ref IntPtr wParam, ref IntPtr lParam)
		{
			throw new NotImplementedException();
		}

		public IntPtr SendMessage4(IntPtr hWnd, uint Msg, ulong wParam, ulong lParam)
		{
			throw new NotImplementedException();
		}

		public IntPtr SetFocus(IntPtr hWnd)
		{
			throw new NotImplementedException();
		}

		public bool SetForegroundWindow(IntPtr hWnd)
		{
			throw new NotImplementedException();
		}

		public bool SetKeyboardState(byte[] lpKeyState)
		{
			throw new NotImplementedException();
		}

		public IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent)
		{
			throw new NotImplementedException();
		}

		public int SetScrollInfo(IntPtr hwnd, int fnBar, ref SCROLLINFO lpsi, bool fRedraw)
		{
			throw new NotImplementedException();
		}

		public int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong)
		{
			throw new NotImplementedException();
		}

		public bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, SetWindowPosFlags uFlags)
		{
			throw new NotImplementedException();
		}

		public IntPtr SetWindowsHookEx(HookType hookType, HookProc lpfn, IntPtr hMod, uint dwThreadId)
		{
			throw new NotImplementedException();
		}

		public IntPtr SetWinEventHook(uint eventMin, uint eventMax, IntPtr hmodWinEventProc, WinEventDelegate lpfnWinEventProc, uint idProcess, uint idThread, uint dwFlags)
		{
			throw new NotImplementedException();
		}

		public bool ShowWindow(IntPtr hWnd, ShowWindowCommands nCmdShow)
		{
			throw new NotImplementedException();
		}

		public int ToAscii(uint uVirtKey, uint uScanCode, byte[] lpKeyState, byte[] lpwTransKey, uint fuState)
		{
			throw new NotImplementedException();
		}

		public bool UnhookWindowsHookEx(IntPtr hhk)
		{
			throw new NotImplementedException();
		}

		public bool UnhookWinEvent(IntPtr hWinEventHook)
		{
			throw new NotImplementedException();
		}

		public bool UnregisterHotKey(IntPtr hWnd, int id)
		{
			throw new NotImplementedException();
		}

		public bool UpdateLayeredWindow(IntPtr hwnd, IntPtr hdcDst, ref Point pptDst, ref SIZE psize, IntPtr hdcSrc, ref Point pptSrc, uint crKey, ref BLENDFUNCTION pblend, uint dwFlags)
		{
			throw new NotImplementedException();
		}

		public IntPtr WindowFromPoint(Point Point)
		{
			throw new NotImplementedException();
		}
	}
}
