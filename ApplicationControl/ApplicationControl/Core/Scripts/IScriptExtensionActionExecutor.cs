/*
 * Commands that script extensions invoke: activating, starting and swapping applications, picking
 * menus and controls, sending mouse and key input, making DDE and DLL calls, opening help files,
 * playing sound and speech, showing prompts, and setting the recognizer's sleep, wake, microphone
 * and named states. MouseButton and MouseGridState come from the FDScriptingContract.Interactions
 * namespace imported above. Several on and off switches are plain ints rather than bools.
 */
using FDScriptingContract.Interactions;


namespace ApplicationControl.Core.Scripts
{
    public interface IScriptExtensionActionExecutor
    {
        void ActiveControlPick(string menuItem);

        void ActiveMenuPick(string menuItem);

        void AppActivate(string applicationTitle);

        void AppBringUp(string processName, string cmdLine, int windowsState, string dir);

        void AppSwapWith(string processName);

        void Beep(); 
    
        void ButtonClick(MouseButton button, int count);

        void ClearDesktop(); 
    
        void ControlPick(string menuItem);
    
        void DdeExecute(string appName, string topic, string command, int async);

        void DdePoke(string appName, string topic, string item, string value);

        void DllCall(string libName, string function, string argString);
    
        void DragToPoint(int buttons);

        /// <summary>
        /// GetState returns the state as a plain string, and SetState takes a string too, so the
        /// two can be paired to save and restore a state.
        /// </summary>
        string GetState(); 
    
        void GoToSleep(); 
    
        void HeardWord(string commandInput);

        void HTMLHelp(string helpFile, string topic, string window); 
    
        void MenuCancel();
    
        void MenuPick(string menuItem);

        void MouseGrid(MouseGridState state, int gridNumber);
    
        /// <summary>
        /// MsgBoxConfirm returns a string rather than a button code, and it takes the box type as
        /// an int.
        /// </summary>
        string MsgBoxConfirm(string msg, int type, string title);

        void MyCommandsActiveState(string stateName);
    
        void PlaySound(string fileName);
    
        string PromptValue(string[] values, string description);

        void RememberPoint();

        void RunScriptFile(string fileName);

        void SendKeys(string plusSeperatedkeyCombination, bool flag = false);
   
       void SetMicrophone(int onOff);
    
        void SetMousePosition(int relativeTo, int x, int y);
    
        void SetNaturalText(int onOff);

        void SetState(string newState);
    
        void ShellExecute(string commandLine, int windowStyle, string directory, string applicationName);
    
        void TTSPlayString(string textToSpeak, string switches);
    
        void Wait(int timeInMs);

        void WaitForWindow(string caption, string windowClass, int timeout);

        void WakeUp();

        void WinHelp(string helpFile, int cmd, string data);
    }
}
