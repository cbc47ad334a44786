/*
 * Declares the COM-visible compatibility command set that scripts call, with enums for mouse
 * buttons and mouse-grid modes. Most members return void and take plain strings and ints, and many
 * have optional trailing parameters whose defaults C# compiles into each caller.
 */
using System.Runtime.InteropServices;

namespace FDScriptingContract.Interactions
{
    /// <summary>
    /// The values are powers of two, but the enum lacks [Flags], so a combined value such as Left |
    /// Right = 3 has no name and ToString prints "3".
    /// </summary>
    public enum MouseButton
    {
        Left = 1,
        Right = 2,
        Middle = 4
    }

    public enum MouseGridState
    {
        /// <summary>
        /// Each upper-case alias copies the value before it, so the numbering runs Close 0,
        /// RelativeToScreen 1, RelativeToActiveWindow 2 and MultiTwoClick 3. ToString on an aliased
        /// value may return either name.
        /// </summary>
        Close,
        CLOSE = Close,
        RelativeToScreen,
        SHOW_RELATIVE_TO_SCREEN = RelativeToScreen,
        RelativeToActiveWindow,
        SHOW_RELATIVE_TO_ACTIVE_WINDOW = RelativeToActiveWindow,
        MultiTwoClick,
    }

    // These members must match to the original ScriptUtils.cs in the TypingAssistant project
    // So, any change to ScriptUtils.cs, should also update this file
    [ComVisible(true)]
    public interface IScriptCompatibilityExtensions
    {
        void ActiveControlPick(string menuItem);
        void ActiveMenuPick(string menuItem);
        void AppActivate(string applicationTitle);
        void AppBringUp(string processName, string cmdLine = null, int windowsState = 1, string dir = null);
        void AppSwapWith(string processName);
        void Beep();
        /// <summary>
        /// With no arguments this passes MouseButton.Left and a count of 1.
        /// </summary>
        void ButtonClick(MouseButton button = MouseButton.Left, int count = 1);
        void ClearDesktop();
        void ControlPick(string menuItem);
        void DdeExecute(string appName, string topic, string command, int async = 0);
        void DdePoke(string appName, string topic, string item, string value);
        void DllCall(string libName, string function, string argString);
        void DragToPoint(int buttons);
        string GetState();
        void GoToSleep();
        /// <summary>
        /// Only word1 is required, and the seven later words default to null.
        /// </summary>
        void HeardWord(string word1, string word2 = null, string word3 = null, string word4 = null, string word5 = null, string word6 = null, string word7 = null, string word8 = null);
        void HTMLHelp(string helpFile, string topic, string window);
        void MenuCancel();
        void MenuPick(string menuItem);
        /// <summary>
        /// With no arguments the grid uses RelativeToScreen with gridNumber 0.
        /// </summary>
        void MouseGrid(MouseGridState state = MouseGridState.RelativeToScreen, int gridNumber = 0);
        string MsgBoxConfirm(string msg, int type, string title);
        void MyCommandsActiveState(string stateName);
        void PlaySound(string fileName);
        void PromptValue(string[] values, string description);
        void RememberPoint();
        void RunScriptFile(string fileName);
        void SendKeys(string plusSeparatedKeyCombination, bool flag = false);
        /// <summary>
        /// onOff defaults to -1 rather than to 0 or 1.
        /// </summary>
        void SetMicrophone(int onOff = -1);
        void SetMousePosition(int relativeTo, int x, int y);
        void SetNaturalText(int onOff);
        void SetState(string newState);
        void ShellExecute(string commandLine, int windowStyle = 1, string directory = null, string applicationName = null);
        void TTSPlayString(string textToSpeak, string switches = "/s127 /l255");
        /// <summary>
        /// The time is a double, so fractional values such as 0.5 pass through unchanged.
        /// </summary>
        void Wait(double timeInSec);
        /// <summary>
        /// timeout defaults to 10000 and windowClass to null, unlike IScriptUtils.WaitForWindow,
        /// whose timeInSec defaults to 10.
        /// </summary>
        void WaitForWindow(string caption, string windowClass = null, int timeout = 10000);
        void WakeUp();
        void WinHelp(string helpFile, int cmd, string data = null);
    }
}
