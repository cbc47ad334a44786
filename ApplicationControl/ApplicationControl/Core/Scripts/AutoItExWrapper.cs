/*
 * Implements IAutoItEx by forwarding every property and method to the IAutoItEx instance given to
 * the constructor. Arguments and defaults pass through unchanged, and the inner results come back
 * as they are. Every member reaches the inner object through GetAutoItEx, so there is one point of
 * indirection. GetControlAtPoint is the only member that adds behavior: it writes any exception to
 * the log and rethrows it. The class is COM-visible, so COM clients can see and call its public
 * members.
 */
using System;
using System.Reflection;
using FDScriptingContract.Interactions;
using log4net;

namespace ApplicationControl.Core.Scripts
{
    /// <summary>
    /// Wrapper class to include logging functions for the IAutoItEx portion of the contract
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class AutoItExWrapper : IAutoItEx
    {
        /// <summary>
        /// This is the wrapped implementation. The constructor stores it without a null check, so a
        /// null argument only surfaces as a NullReferenceException when a member is first used.
        /// </summary>
        private readonly IAutoItEx _autoIt;

        /// <summary>
        /// The constructor only stores the reference and makes no call on the inner object, so
        /// building the wrapper does not depend on the inner object's state.
        /// </summary>
        public AutoItExWrapper(IAutoItEx autoIt)
        {
            _autoIt = autoIt;
        }

        /// <summary>
        /// Every member below goes through this accessor. Changing how the inner object is resolved
        /// here changes it for the whole wrapper at once.
        /// </summary>
        private IAutoItEx GetAutoItEx()
        {
            return _autoIt;
        }

        /// <summary>
        /// The SW_ window-show constants are read from the inner object on each access rather than
        /// cached. The wrapper therefore reports whatever values the wrapped implementation returns
        /// at that moment.
        /// </summary>
        public int SW_HIDE => GetAutoItEx().SW_HIDE;
        public int SW_MAXIMIZE => GetAutoItEx().SW_MAXIMIZE;
        public int SW_MINIMIZE => GetAutoItEx().SW_MINIMIZE;
        public int SW_RESTORE => GetAutoItEx().SW_RESTORE;
        public int SW_SHOW => GetAutoItEx().SW_SHOW;
        public int SW_SHOWDEFAULT => GetAutoItEx().SW_SHOWDEFAULT;
        public int SW_SHOWMAXIMIZED => GetAutoItEx().SW_SHOWMAXIMIZED;
        public int SW_SHOWMINIMIZED => GetAutoItEx().SW_SHOWMINIMIZED;
        public int SW_SHOWMINNOACTIVE => GetAutoItEx().SW_SHOWMINNOACTIVE;
        public int SW_SHOWNA => GetAutoItEx().SW_SHOWNA;
        public int SW_SHOWNOACTIVATE => GetAutoItEx().SW_SHOWNOACTIVATE;
        public int SW_SHOWNORMAL => GetAutoItEx().SW_SHOWNORMAL;
        /// <summary>
        /// version is also read through on each get; the wrapper supplies no version of its own.
        /// </summary>
        public string version => GetAutoItEx().version;

        /// <summary>
        /// AutoItSetOption and Opt each forward to their own same-named member on the inner object.
        /// The wrapper never routes one to the other, so any link between them depends on the inner
        /// implementation.
        /// </summary>
        public int AutoItSetOption(string strOption, int nValue)
        {
            return GetAutoItEx().AutoItSetOption(strOption, nValue);
        }

        /// <summary>
        /// BlockInput returns nothing, so a failure in the inner object can only appear as an
        /// exception, and the wrapper does not catch it.
        /// </summary>
        public void BlockInput(int nFlag)
        {
            GetAutoItEx().BlockInput(nFlag);
        }

        public int CDTray(string strDrive, string strAction)
        {
            return GetAutoItEx().CDTray(strDrive, strAction);
        }

        /// <summary>
        /// ClipGet and ClipPut move the clipboard text unchanged in both directions, with no
        /// trimming or null substitution.
        /// </summary>
        public string ClipGet()
        {
            return GetAutoItEx().ClipGet();
        }

        public void ClipPut(string strClip)
        {
            GetAutoItEx().ClipPut(strClip);
        }

        /// <summary>
        /// The defaults here are the wrapper's own declarations. When a caller compiled against
        /// this class omits them, C# fills these values in at the call site. The wrapper then
        /// passes all of them on explicitly, so the inner method's own defaults are not used on
        /// that path.
        /// </summary>
        public int ControlClick(string strTitle, string strText, string strControl, 
            string strButton = "LEFT", int nNumClicks = 1, 
            int nX = -2147483647, int nY = -2147483647)
        {
            return GetAutoItEx().ControlClick(strTitle, strText, strControl, 
                strButton, nNumClicks, nX, nY);
        }

        /// <summary>
        /// ControlCommand, ControlListView and ControlTreeView take the command and its extra
        /// arguments as plain strings. They pass those strings through without validation and
        /// return the inner string result as is.
        /// </summary>
        public string ControlCommand(string strTitle, string strText, string strControl, string strCommand, string strExtra)
        {
            return GetAutoItEx().ControlCommand(strTitle, strText, strControl, strCommand, strExtra);
        }

        /// <summary>
        /// The enable, disable, focus, hide and show calls return the inner int result unchanged.
        /// The wrapper gives no meaning to that value and does not turn it into an exception.
        /// </summary>
        public int ControlDisable(string strTitle, string strText, string strControl)
        {
            return GetAutoItEx().ControlDisable(strTitle, strText, strControl);
        }

        public int ControlEnable(string strTitle, string strText, string strControl)
        {
            return GetAutoItEx().ControlEnable(strTitle, strText, strControl);
        }

        public int ControlFocus(string strTitle, string strText, string strControl)
        {
            return GetAutoItEx().ControlFocus(strTitle, strText, strControl);
        }

        /// <summary>
        /// strText defaults to an empty string, and that empty string is what the inner method
        /// receives when the caller omits it.
        /// </summary>
        public string ControlGetFocus(string strTitle, string strText = "")
        {
            return GetAutoItEx().ControlGetFocus(strTitle, strText);
        }

        public string ControlGetHandle(string strTitle, string strText, string strControl)
        {
            return GetAutoItEx().ControlGetHandle(strTitle, strText, strControl);
        }

        /// <summary>
        /// Height, width, X and Y are four separate inner calls. Nothing ties them to one snapshot,
        /// so values read in sequence can differ if the control changes between calls.
        /// </summary>
        public int ControlGetPosHeight(string strTitle, string strText, string strControl)
        {
            return GetAutoItEx().ControlGetPosHeight(strTitle, strText, strControl);
        }

        public int ControlGetPosWidth(string strTitle, string strText, string strControl)
        {
            return GetAutoItEx().ControlGetPosWidth(strTitle, strText, strControl);
        }

        public int ControlGetPosX(string strTitle, string strText, string strControl)
        {
            return GetAutoItEx().ControlGetPosX(strTitle, strText, strControl);
        }

        public int ControlGetPosY(string strTitle, string strText, string strControl)
        {
            return GetAutoItEx().ControlGetPosY(strTitle, strText, strControl);
        }

        public string ControlGetText(string strTitle, string strText, string strControl)
        {
            return GetAutoItEx().ControlGetText(strTitle, strText, strControl);
        }

        public int ControlHide(string strTitle, string strText, string strControl)
        {
            return GetAutoItEx().ControlHide(strTitle, strText, strControl);
        }

        public string ControlListView(string strTitle, string strText, string strControl, string strCommand, string strExtra1, string strExtra2)
        {
            return GetAutoItEx().ControlListView(strTitle, strText, strControl, strCommand, strExtra1, strExtra2);
        }

        /// <summary>
        /// Width and height default to -1, and the wrapper forwards that value as given.
        /// </summary>
        public int ControlMove(string strTitle, string strText, string strControl,
            int nX, int nY, int nWidth = -1, int nHeight = -1)
        {
            return GetAutoItEx().ControlMove(strTitle, strText, strControl, nX, nY, nWidth, nHeight);
        }

        /// <summary>
        /// nMode defaults to 0 and is forwarded together with the text, which is not escaped or
        /// altered.
        /// </summary>
        public int ControlSend(string strTitle, string strText, string strControl,
            string strSendText, int nMode = 0)
        {
            return GetAutoItEx().ControlSend(strTitle, strText, strControl, strSendText, nMode);
        }

        public int ControlSetText(string strTitle, string strText, string strControl, string strControlText)
        {
            return GetAutoItEx().ControlSetText(strTitle, strText, strControl, strControlText);
        }

        public int ControlShow(string strTitle, string strText, string strControl)
        {
            return GetAutoItEx().ControlShow(strTitle, strText, strControl);
        }

        public string ControlTreeView(string strTitle, string strText, 
            string strControl, string strCommand, string strExtra1, string strExtra2)
        {
            return GetAutoItEx().ControlTreeView(strTitle, strText, strControl, strCommand, strExtra1, strExtra2);
        }

        /// <summary>
        /// This logger is named after the declaring type, which is found through reflection when
        /// the type initializes. Only GetControlAtPoint writes to it.
        /// </summary>
        private static readonly ILog _log =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// This is the only member that catches exceptions. It writes any exception from the inner
        /// call to the log and rethrows it with a bare throw, which keeps the original stack trace,
        /// so callers still see the failure.
        /// </summary>
        public string GetControlAtPoint()
        {
            try
            {
                return GetAutoItEx().GetControlAtPoint();
            }
            catch (Exception e)
            {
                _log.Error(e);
                throw;
            }
            
        }

        /// <summary>
        /// The flags, user and password are forwarded exactly as given. Their defaults are 0 and
        /// empty strings.
        /// </summary>
        public string DriveMapAdd(string strDevice, string strShare, int nFlags = 0, string strUser = "", string strPwd = "")
        {
            return GetAutoItEx().DriveMapAdd(strDevice, strShare, nFlags, strUser, strPwd);
        }

        public int DriveMapDel(string strDevice)
        {
            return GetAutoItEx().DriveMapDel(strDevice);
        }

        public string DriveMapGet(string strDevice)
        {
            return GetAutoItEx().DriveMapGet(strDevice);
        }

        /// <summary>
        /// strKey defaults to an empty string, which is forwarded rather than replaced with null.
        /// </summary>
        public int IniDelete(string strFilename, string strSection, string strKey = "")
        {
            return GetAutoItEx().IniDelete(strFilename, strSection, strKey);
        }

        /// <summary>
        /// strDefault reaches the inner call unchanged, and whatever string the inner object
        /// returns comes straight back.
        /// </summary>
        public string IniRead(string strFilename, string strSection, string strKey, string strDefault)
        {
            return GetAutoItEx().IniRead(strFilename, strSection, strKey, strDefault);
        }

        /// <summary>
        /// The wrapper never calls Init by itself, neither in the constructor nor before other
        /// members, so any order of initialization is left to the caller.
        /// </summary>
        public void Init()
        {
            GetAutoItEx().Init();
        }

        public int IniWrite(string strFilename, string strSection, string strKey, string strValue)
        {
            return GetAutoItEx().IniWrite(strFilename, strSection, strKey, strValue);
        }

        /// <summary>
        /// IsAdmin returns the inner int without turning it into a bool.
        /// </summary>
        public int IsAdmin()
        {
            return GetAutoItEx().IsAdmin();
        }

        /// <summary>
        /// The button defaults to "LEFT" and the click count to 1. The coordinate defaults are the
        /// same values ControlClick uses, and the speed defaults to -1; all are forwarded
        /// explicitly.
        /// </summary>
        public int MouseClick(string strButton = "LEFT", int nX = -2147483647, 
            int nY = -2147483647, int nClicks = 1, int nSpeed = -1)
        {
            return GetAutoItEx().MouseClick(strButton, nX, nY, nClicks, nSpeed);
        }

        public int MouseClickDrag(string strButton, int nX1, int nY1, int nX2, int nY2, int nSpeed = -1)
        {
            return GetAutoItEx().MouseClickDrag(strButton, nX1, nY1, nX2, nY2, nSpeed);
        }

        /// <summary>
        /// MouseDown and MouseUp are separate calls, each defaulting to "LEFT". The wrapper does
        /// not pair them, so releasing a pressed button is up to the caller.
        /// </summary>
        public void MouseDown(string strButton = "LEFT")
        {
            GetAutoItEx().MouseDown(strButton);
        }

        public int MouseGetCursor()
        {
            return GetAutoItEx().MouseGetCursor();
        }

        /// <summary>
        /// MouseGetPosX and MouseGetPosY are independent inner calls, so the pointer may move
        /// between reading X and reading Y.
        /// </summary>
        public int MouseGetPosX()
        {
            return GetAutoItEx().MouseGetPosX();
        }

        public int MouseGetPosY()
        {
            return GetAutoItEx().MouseGetPosY();
        }

        public int MouseMove(int nX, int nY, int nSpeed = -1)
        {
            return GetAutoItEx().MouseMove(nX, nY, nSpeed);
        }

        public void MouseUp(string strButton = "LEFT")
        {
            GetAutoItEx().MouseUp(strButton);
        }

        /// <summary>
        /// nClicks defaults to 1. The direction string is passed through without validation.
        /// </summary>
        public void MouseWheel(string strDirection, int nClicks = 1)
        {
            GetAutoItEx().MouseWheel(strDirection, nClicks);
        }

        public int Opt(string strOption, int nValue)
        {
            return GetAutoItEx().Opt(strOption, nValue);
        }

        /// <summary>
        /// The pixel checksum comes back as the inner double unchanged. nStep defaults to 1.
        /// </summary>
        public double PixelChecksum(int nLeft, int nTop, int nRight, int nBottom, int nStep = 1)
        {
            return GetAutoItEx().PixelChecksum(nLeft, nTop, nRight, nBottom, nStep);
        }

        public int PixelGetColor(int nX, int nY)
        {
            return GetAutoItEx().PixelGetColor(nX, nY);
        }

        /// <summary>
        /// PixelSearch returns the inner object as an untyped object without unpacking it, so
        /// callers must interpret its shape themselves.
        /// </summary>
        public object PixelSearch(int nLeft, int nTop, int nRight, int nBottom, int nCol, 
            int nVar = 0, int nStep = 1)
        {
            return GetAutoItEx().PixelSearch(nLeft, nTop, nRight, nBottom, nCol, 
                nVar, nStep);
        }

        /// <summary>
        /// The process calls take the process as a string. ProcessWait and ProcessWaitClose forward
        /// their timeout, which defaults to 0.
        /// </summary>
        public int ProcessClose(string strProcess)
        {
            return GetAutoItEx().ProcessClose(strProcess);
        }

        public int ProcessExists(string strProcess)
        {
            return GetAutoItEx().ProcessExists(strProcess);
        }

        public int ProcessSetPriority(string strProcess, int nPriority)
        {
            return GetAutoItEx().ProcessSetPriority(strProcess, nPriority);
        }

        public int ProcessWait(string strProcess, int nTimeout = 0)
        {
            return GetAutoItEx().ProcessWait(strProcess, nTimeout);
        }

        public int ProcessWaitClose(string strProcess, int nTimeout = 0)
        {
            return GetAutoItEx().ProcessWaitClose(strProcess, nTimeout);
        }

        /// <summary>
        /// The registry calls forward key and value names untouched and return the inner result
        /// without interpreting it.
        /// </summary>
        public int RegDeleteKey(string strKeyname)
        {
            return GetAutoItEx().RegDeleteKey(strKeyname);
        }

        public int RegDeleteVal(string strKeyname, string strValuename)
        {
            return GetAutoItEx().RegDeleteVal(strKeyname, strValuename);
        }

        public string RegEnumKey(string strKeyname, int nInstance)
        {
            return GetAutoItEx().RegEnumKey(strKeyname, nInstance);
        }

        public string RegEnumVal(string strKeyname, int nInstance)
        {
            return GetAutoItEx().RegEnumVal(strKeyname, nInstance);
        }

        public string RegRead(string strKeyname, string strValuename)
        {
            return GetAutoItEx().RegRead(strKeyname, strValuename);
        }

        public int RegWrite(string strKeyname, string strValuename, string strType, string strValue)
        {
            return GetAutoItEx().RegWrite(strKeyname, strValuename, strType, strValue);
        }

        /// <summary>
        /// Run and RunWait default the working directory to an empty string and the show flags to
        /// 1, and forward both explicitly.
        /// </summary>
        public int Run(string strRun, string strDir = "", int nShowFlags = 1)
        {
            return GetAutoItEx().Run(strRun, strDir, nShowFlags);
        }

        /// <summary>
        /// The credentials and options are forwarded as given. The wrapper keeps no copy of them.
        /// </summary>
        public int RunAsSet(string strUser, string strDomain, string strPassword, int nOptions)
        {
            return GetAutoItEx().RunAsSet(strUser, strDomain, strPassword, nOptions);
        }

        public int RunWait(string strRun, string strDir = "", int nShowFlags = 1)
        {
            return GetAutoItEx().RunWait(strRun, strDir, nShowFlags);
        }

        /// <summary>
        /// The text goes to the inner Send unchanged, with nMode defaulting to 0.
        /// </summary>
        public void Send(string strSendText, int nMode = 0)
        {
            GetAutoItEx().Send(strSendText, nMode);
        }

        /// <summary>
        /// Shutdown forwards the flags straight to the inner object, with no confirmation step in
        /// between.
        /// </summary>
        public int Shutdown(int nFlags)
        {
            return GetAutoItEx().Shutdown(nFlags);
        }

        /// <summary>
        /// The wrapper adds no delay of its own; this call returns when the inner Sleep returns.
        /// </summary>
        public void Sleep(int nMilliseconds)
        {
            GetAutoItEx().Sleep(nMilliseconds);
        }

        /// <summary>
        /// strText defaults to an empty string and nPart to 1, and both are forwarded explicitly.
        /// </summary>
        public string StatusbarGetText(string strTitle, string strText = "", int nPart = 1)
        {
            return GetAutoItEx().StatusbarGetText(strTitle, strText, nPart);
        }

        /// <summary>
        /// The coordinate defaults are the same values used by ControlClick and MouseClick.
        /// </summary>
        public void ToolTip(string strTip, int nX = -2147483647, int nY = -2147483647)
        {
            GetAutoItEx().ToolTip(strTip, nX, nY);
        }

        /// <summary>
        /// The Win calls identify a window by a title and text pair. When the caller omits the
        /// text, an empty string is forwarded.
        /// </summary>
        public void WinActivate(string strTitle, string strText = "")
        {
            GetAutoItEx().WinActivate(strTitle, strText);
        }

        public int WinActive(string strTitle, string strText = "")
        {
            return GetAutoItEx().WinActive(strTitle, strText);
        }

        public int WinClose(string strTitle, string strText = "")
        {
            return GetAutoItEx().WinClose(strTitle, strText);
        }

        public int WinExists(string strTitle, string strText = "")
        {
            return GetAutoItEx().WinExists(strTitle, strText);
        }

        /// <summary>
        /// The caret position takes no window arguments, and X and Y are read by separate inner
        /// calls.
        /// </summary>
        public int WinGetCaretPosX()
        {
            return GetAutoItEx().WinGetCaretPosX();
        }

        public int WinGetCaretPosY()
        {
            return GetAutoItEx().WinGetCaretPosY();
        }

        public string WinGetClassList(string strTitle, string strText = "")
        {
            return GetAutoItEx().WinGetClassList(strTitle, strText);
        }

        public int WinGetClientSizeHeight(string strTitle, string strText = "")
        {
            return GetAutoItEx().WinGetClientSizeHeight(strTitle, strText);
        }

        public int WinGetClientSizeWidth(string strTitle, string strText = "")
        {
            return GetAutoItEx().WinGetClientSizeWidth(strTitle, strText);
        }

        public string WinGetHandle(string strTitle, string strText = "")
        {
            return GetAutoItEx().WinGetHandle(strTitle, strText);
        }

        public int WinGetPosHeight(string strTitle, string strText = "")
        {
            return GetAutoItEx().WinGetPosHeight(strTitle, strText);
        }

        public int WinGetPosWidth(string strTitle, string strText = "")
        {
            return GetAutoItEx().WinGetPosWidth(strTitle, strText);
        }

        public int WinGetPosX(string strTitle, string strText = "")
        {
            return GetAutoItEx().WinGetPosX(strTitle, strText);
        }

        public int WinGetPosY(string strTitle, string strText = "")
        {
            return GetAutoItEx().WinGetPosY(strTitle, strText);
        }

        public string WinGetProcess(string strTitle, string strText = "")
        {
            return GetAutoItEx().WinGetProcess(strTitle, strText);
        }

        public int WinGetState(string strTitle, string strText = "")
        {
            return GetAutoItEx().WinGetState(strTitle, strText);
        }

        public string WinGetText(string strTitle, string strText = "")
        {
            return GetAutoItEx().WinGetText(strTitle, strText);
        }

        public string WinGetTitle(string strTitle, string strText = "")
        {
            return GetAutoItEx().WinGetTitle(strTitle, strText);
        }

        public int WinKill(string strTitle, string strText = "")
        {
            return GetAutoItEx().WinKill(strTitle, strText);
        }

        /// <summary>
        /// Both filters default to empty strings. The inner result is returned as an untyped object
        /// without unpacking.
        /// </summary>
        public object WinList(string strTitle = "", string strText = "")
        {
            return GetAutoItEx().WinList(strTitle, strText);
        }

        /// <summary>
        /// All eight menu item slots are always forwarded; unused ones carry their empty-string
        /// defaults.
        /// </summary>
        public int WinMenuSelectItem(string strTitle, string strText, 
            string strItem1, string strItem2 = "", string strItem3 = "", 
            string strItem4 = "", string strItem5 = "", string strItem6 = "", 
            string strItem7 = "", string strItem8 = "")
        {
            return GetAutoItEx().WinMenuSelectItem(strTitle, strText, strItem1, strItem2, 
                strItem3, strItem4, strItem5, strItem6, strItem7, strItem8);
        }

        /// <summary>
        /// WinMinimizeAll and WinMinimizeAllUndo are independent forwards, and the wrapper keeps no
        /// state between them.
        /// </summary>
        public void WinMinimizeAll()
        {
            GetAutoItEx().WinMinimizeAll();
        }

        public void WinMinimizeAllUndo()
        {
            GetAutoItEx().WinMinimizeAllUndo();
        }

        /// <summary>
        /// Width and height default to -1, and the wrapper forwards that value as given.
        /// </summary>
        public int WinMove(string strTitle, string strText, int nX, int nY, 
            int nWidth = -1, int nHeight = -1)
        {
            return GetAutoItEx().WinMove(strTitle, strText, nX, nY, nWidth, nHeight);
        }

        public int WinSetOnTop(string strTitle, string strText, int nFlag)
        {
            return GetAutoItEx().WinSetOnTop(strTitle, strText, nFlag);
        }

        public int WinSetState(string strTitle, string strText, int nFlags)
        {
            return GetAutoItEx().WinSetState(strTitle, strText, nFlags);
        }

        public int WinSetTitle(string strTitle, string strText, string strNewTitle)
        {
            return GetAutoItEx().WinSetTitle(strTitle, strText, strNewTitle);
        }

        public int WinSetTrans(string strTitle, string strText, int nTrans)
        {
            return GetAutoItEx().WinSetTrans(strTitle, strText, nTrans);
        }

        /// <summary>
        /// The wait calls default their timeout to 0 and forward it unchanged, so how long a call
        /// blocks is set by the inner object alone.
        /// </summary>
        public int WinWait(string strTitle, string strText = "", int nTimeout = 0)
        {
            return GetAutoItEx().WinWait(strTitle, strText, nTimeout);
        }

        public int WinWaitActive(string strTitle, string strText = "", int nTimeout = 0)
        {
            return GetAutoItEx().WinWaitActive(strTitle, strText, nTimeout);
        }

        public int WinWaitClose(string strTitle, string strText = "", int nTimeout = 0)
        {
            return GetAutoItEx().WinWaitClose(strTitle, strText, nTimeout);
        }

        public int WinWaitNotActive(string strTitle, string strText = "", int nTimeout = 0)
        {
            return GetAutoItEx().WinWaitNotActive(strTitle, strText, nTimeout);
        }
    }
}
