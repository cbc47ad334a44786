/*
 * Exposes to COM a set of desktop automation calls named for windows, controls, mouse, keyboard,
 * clipboard, processes, registry, drive mapping and INI files, plus read-only show-window values.
 * Every member is a separate call that returns a plain int, string, double or object, and the
 * window calls pick their target by title and text strings. Composite results such as positions
 * and sizes are split into one call per value. Declaration order sets the COM layout, so inserting
 * or reordering members shifts every later member for early-bound clients.
 */
using System.Runtime.InteropServices;

namespace FDScriptingContract.Interactions
{
    [ComVisible(true)]
    public interface IAutoItEx
    {
        /// <summary>
        /// The SW_ values are getters, not constants, so scripts read them from the object and
        /// their numbers come from the implementation.
        /// </summary>
        int SW_HIDE { get; }
        int SW_MAXIMIZE { get; }
        int SW_MINIMIZE { get; }
        int SW_RESTORE { get; }
        int SW_SHOW { get; }
        int SW_SHOWDEFAULT { get; }
        int SW_SHOWMAXIMIZED { get; }
        int SW_SHOWMINIMIZED { get; }
        int SW_SHOWMINNOACTIVE { get; }
        int SW_SHOWNA { get; }
        int SW_SHOWNOACTIVATE { get; }
        int SW_SHOWNORMAL { get; }
        string version { get; }
        /// <summary>
        /// Opt has the same (string, int) to int shape as AutoItSetOption.
        /// </summary>
        int AutoItSetOption(string strOption, int nValue);

        void BlockInput(
            int nFlag);

        int CDTray(
            string strDrive,
            string strAction);

        string ClipGet();
        void ClipPut(
            string strClip);

        /// <summary>
        /// Omitted nX and nY default to -2147483647 (int.MinValue + 1). MouseClick and ToolTip use
        /// the same value, so an omitted coordinate stays distinct from ordinary ones. C# compiles
        /// default values into each call site, so changing them here does not reach callers that
        /// are already built.
        /// </summary>
        int ControlClick(
            string strTitle,
            string strText,
            string strControl,
            string strButton = "LEFT",
            int nNumClicks = 1,
            int nX = -2147483647,
            int nY = -2147483647);

        /// <summary>
        /// strExtra has no default, so every call must supply it.
        /// </summary>
        string ControlCommand(
            string strTitle,
            string strText,
            string strControl,
            string strCommand,
            string strExtra);

        int ControlDisable(
            string strTitle,
            string strText,
            string strControl);

        int ControlEnable(
            string strTitle,
            string strText,
            string strControl);

        int ControlFocus(
            string strTitle,
            string strText,
            string strControl);

        string ControlGetFocus(
            string strTitle,
            string strText = "");

        /// <summary>
        /// The handle comes back as a string, not an IntPtr.
        /// </summary>
        string ControlGetHandle(
            string strTitle,
            string strText,
            string strControl);

        /// <summary>
        /// Each ControlGetPos call returns one value, so reading a full rectangle takes four calls,
        /// and the control can move or resize between them.
        /// </summary>
        int ControlGetPosHeight(
            string strTitle,
            string strText,
            string strControl);

        int ControlGetPosWidth(
            string strTitle,
            string strText,
            string strControl);

        int ControlGetPosX(
            string strTitle,
            string strText,
            string strControl);

        int ControlGetPosY(
            string strTitle,
            string strText,
            string strControl);

        string ControlGetText(
            string strTitle,
            string strText,
            string strControl);

        int ControlHide(
            string strTitle,
            string strText,
            string strControl);

        /// <summary>
        /// The command and both extra strings are required, here and in ControlTreeView.
        /// </summary>
        string ControlListView(    
            string strTitle,
            string strText,
            string strControl,
            string strCommand,
            string strExtra1,
            string strExtra2);

        /// <summary>
        /// nX and nY are required, and width and height default to -1.
        /// </summary>
        int ControlMove(
            string strTitle,
            string strText,
            string strControl,
            int nX,
            int nY,
            int nWidth = -1,
            int nHeight = -1);

        /// <summary>
        /// nMode defaults to 0, just as it does for Send.
        /// </summary>
        int ControlSend(
            string strTitle,
            string strText,
            string strControl,
            string strSendText,
            int nMode = 0);

        int ControlSetText(
            string strTitle,
            string strText,
            string strControl,
            string strControlText);

        int ControlShow(
            string strTitle,
            string strText,
            string strControl);

        string ControlTreeView(
            string strTitle,
            string strText,
            string strControl,
            string strCommand,
            string strExtra1,
            string strExtra2);

        /// <summary>
        /// Only device and share are required. nFlags defaults to 0, and strUser and strPwd default
        /// to empty strings.
        /// </summary>
        string DriveMapAdd(
            string strDevice,
            string strShare,
            int nFlags = 0,
            string strUser = "",
            string strPwd = "");

        int DriveMapDel(
            string strDevice);

        string DriveMapGet(
            string strDevice);

        string GetControlAtPoint();

        /// <summary>
        /// strKey defaults to an empty string.
        /// </summary>
        int IniDelete(
            string strFilename,
            string strSection,
            string strKey = "");

        /// <summary>
        /// strDefault is required, so every read names its own fallback.
        /// </summary>
        string IniRead(
            string strFilename,
            string strSection,
            string strKey,
            string strDefault);

        void Init();

        int IniWrite(
            string strFilename,
            string strSection,
            string strKey,
            string strValue);

        int IsAdmin();

        /// <summary>
        /// Buttons are given as strings defaulting to "LEFT", unlike the MouseButton enum used by
        /// IScriptCompatibilityExtensions.ButtonClick.
        /// </summary>
        int MouseClick(
            string strButton = "LEFT",
            int nX = -2147483647,
            int nY = -2147483647,
            int nClicks = 1,
            int nSpeed = -1);

        int MouseClickDrag(
            string strButton,
            int nX1,
            int nY1,
            int nX2,
            int nY2,
            int nSpeed = -1);

        void MouseDown(
            string strButton = "LEFT");

        /// <summary>
        /// The X and Y positions are separate calls, so the pointer can move between reading them.
        /// </summary>
        int MouseGetCursor();
        int MouseGetPosX();
        int MouseGetPosY();

        int MouseMove(
            int nX,
            int nY,
            int nSpeed = -1);

        void MouseUp(
            string strButton = "LEFT");

        void MouseWheel(
            string strDirection,
            int nClicks = 1);

        int Opt(
            string strOption,
            int nValue);

        /// <summary>
        /// The checksum is returned as a double, and nStep defaults to 1.
        /// </summary>
        double PixelChecksum(
            int nLeft,
            int nTop,
            int nRight,
            int nBottom,
            int nStep = 1);

        int PixelGetColor(
            int nX,
            int nY);

        /// <summary>
        /// Returns object, so the shape of a hit or a miss is set by the implementation and callers
        /// must inspect it.
        /// </summary>
        object PixelSearch(
            int nLeft,
            int nTop,
            int nRight,
            int nBottom,
            int nCol,
            int nVar = 0,
            int nStep = 1);

        int ProcessClose(
            string strProcess);

        int ProcessExists(
            string strProcess);

        int ProcessSetPriority(
            string strProcess,
            int nPriority);

        /// <summary>
        /// nTimeout defaults to 0 here and in ProcessWaitClose.
        /// </summary>
        int ProcessWait(
            string strProcess,
            int nTimeout = 0);

        int ProcessWaitClose(
            string strProcess,
            int nTimeout = 0);

        int RegDeleteKey(
            string strKeyname);

        int RegDeleteVal(
            string strKeyname,
            string strValuename);

        string RegEnumKey(
            string strKeyname,
            int nInstance);

        string RegEnumVal(
            string strKeyname,
            int nInstance);

        string RegRead(
            string strKeyname,
            string strValuename);

        int RegWrite(
            string strKeyname,
            string strValuename,
            string strType,
            string strValue);

        /// <summary>
        /// Run and RunWait take identical parameters, with an empty directory and nShowFlags 1 by
        /// default.
        /// </summary>
        int Run(
            string strRun,
            string strDir = "",
            int nShowFlags = 1);

        int RunAsSet(
            string strUser,
            string strDomain,
            string strPassword,
            int nOptions);

        int RunWait(
            string strRun,
            string strDir = "",
            int nShowFlags = 1);

        void Send(
            string strSendText,
            int nMode = 0);

        int Shutdown(
            int nFlags);

        void Sleep(
            int nMilliseconds);

        /// <summary>
        /// nPart defaults to 1, and strText to an empty string.
        /// </summary>
        string StatusbarGetText(
            string strTitle,
            string strText = "",
            int nPart = 1);

        void ToolTip(
            string strTip,
            int nX = -2147483647,
            int nY = -2147483647);

        /// <summary>
        /// WinActivate returns nothing, while WinActive returns an int.
        /// </summary>
        void WinActivate(
            string strTitle,
            string strText = "");

        int WinActive(
            string strTitle,
            string strText = "");

        int WinClose(
            string strTitle,
            string strText = "");

        int WinExists(
            string strTitle,
            string strText = "");

        /// <summary>
        /// Caret X and Y are read by separate calls.
        /// </summary>
        int WinGetCaretPosX();
        int WinGetCaretPosY();

        string WinGetClassList(
            string strTitle,
            string strText = "");

        int WinGetClientSizeHeight(
            string strTitle,
            string strText = "");

        int WinGetClientSizeWidth(
            string strTitle,
            string strText = "");

        string WinGetHandle(
            string strTitle,
            string strText = "");

        /// <summary>
        /// The window rectangle, like the client size above it, is read one value per call.
        /// </summary>
        int WinGetPosHeight(
            string strTitle,
            string strText = "");

        int WinGetPosWidth(
            string strTitle,
            string strText = "");

        int WinGetPosX(
            string strTitle,
            string strText = "");

        int WinGetPosY(
            string strTitle,
            string strText = "");

        string WinGetProcess(
            string strTitle,
            string strText = "");

        int WinGetState(
            string strTitle,
            string strText = "");

        string WinGetText(
            string strTitle,
            string strText = "");

        string WinGetTitle(
            string strTitle,
            string strText = "");

        int WinKill(
            string strTitle,
            string strText = "");

        /// <summary>
        /// Both filters default to empty strings, and the result is an untyped object.
        /// </summary>
        object WinList(
            string strTitle = "",
            string strText = "");

        /// <summary>
        /// Only strItem1 is required. For example, a two-level menu path passes strItem1 and
        /// strItem2 and leaves the other six as "".
        /// </summary>
        int WinMenuSelectItem(
            string strTitle,
            string strText,
            string strItem1,
            string strItem2 = "",
            string strItem3 = "",
            string strItem4 = "",
            string strItem5 = "",
            string strItem6 = "",
            string strItem7 = "",
            string strItem8 = "");

        void WinMinimizeAll();
        void WinMinimizeAllUndo();

        /// <summary>
        /// Mirrors ControlMove: the position is required, and width and height default to -1.
        /// </summary>
        int WinMove(
            string strTitle,
            string strText,
            int nX,
            int nY,
            int nWidth = -1,
            int nHeight = -1);

        int WinSetOnTop(
            string strTitle,
            string strText,
            int nFlag);

        int WinSetState(
            string strTitle,
            string strText,
            int nFlags);

        int WinSetTitle(
            string strTitle,
            string strText,
            string strNewTitle);

        int WinSetTrans(
            string strTitle,
            string strText,
            int nTrans);

        /// <summary>
        /// All four WinWait calls default strText to "" and nTimeout to 0.
        /// </summary>
        int WinWait(
            string strTitle,
            string strText = "",
            int nTimeout = 0);

        int WinWaitActive(
            string strTitle,
            string strText = "",
            int nTimeout = 0);

        int WinWaitClose(
            string strTitle,
            string strText = "",
            int nTimeout = 0);

        int WinWaitNotActive(
            string strTitle,
            string strText = "",
            int nTimeout = 0);
    }
}
