/*
 * Exposes legacy script commands to COM-visible script code by forwarding each
 * IScriptCompatibilityExtensions call to an IScriptExtensionActionExecutor. Most methods pass
 * their arguments straight through. HeardWord, Wait and WaitForWindow reshape their arguments
 * first: HeardWord joins words, Wait turns seconds into milliseconds and WaitForWindow turns
 * milliseconds into whole seconds. ScriptedApplicationHandlerBase holds a name, window title and
 * script, and IsSameAs compares handlers by those values.
 */
using System.Linq;
using FDScriptingContract.Interactions;
using static System.Reflection.MethodBase;

namespace ApplicationControl.Core.Scripts
{
    /// <summary>
    /// Application extensions provided by legacy scripts
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class ScriptCompatibilityExtensions : IScriptCompatibilityExtensions
    {
        /// <summary>
        /// Every method dereferences this executor. A non-null executor must therefore be supplied
        /// for any call to work, even though the constructor allows null.
        /// </summary>
        private readonly IScriptExtensionActionExecutor _scriptExtensionCommandActionExecutor;

        /// <summary>
        /// The executor parameter defaults to null and is stored without a check.
        /// </summary>
        public ScriptCompatibilityExtensions(IScriptExtensionActionExecutor scriptExtensionCommandActionExecutor = null)
        {
            _scriptExtensionCommandActionExecutor = scriptExtensionCommandActionExecutor;
        }

        public void ActiveControlPick(string menuItem)
        {
            _scriptExtensionCommandActionExecutor.ActiveControlPick(menuItem);
        }

        public void ActiveMenuPick(string menuItem)
        {
            _scriptExtensionCommandActionExecutor.ActiveMenuPick(menuItem);
        }

        public void AppActivate(string applicationTitle)
        {
            _scriptExtensionCommandActionExecutor.AppActivate(applicationTitle);
        }

        public void AppBringUp(string processName, string cmdLine = null, int windowsState = 1, string dir = null)
        {
            _scriptExtensionCommandActionExecutor.AppBringUp(processName, cmdLine, windowsState, dir);
        }

        public void AppSwapWith(string processName)
        {
            _scriptExtensionCommandActionExecutor.AppSwapWith(processName);
        }

        public void Beep()
        {
            _scriptExtensionCommandActionExecutor.Beep();
        }

        /// <summary>
        /// The button defaults to Left and the count to 1, and both are forwarded to the executor
        /// unchanged.
        /// </summary>
        public void ButtonClick(MouseButton button = MouseButton.Left, int count = 1)
        {
            _scriptExtensionCommandActionExecutor.ButtonClick(button, count);
        }

        public void ClearDesktop()
        {
            _scriptExtensionCommandActionExecutor.ClearDesktop();
        }

        public void ControlPick(string menuItem)
        {
            _scriptExtensionCommandActionExecutor.ControlPick(menuItem);
        }

        public void DdeExecute(string appName, string topic, string command, int async = 0)
        {
            _scriptExtensionCommandActionExecutor.DdeExecute(appName, topic, command, async);
        }

        public void DdePoke(string appName, string topic, string item, string value)
        {
            _scriptExtensionCommandActionExecutor.DdePoke(appName, topic, item, value);
        }

        public void DllCall(string libName, string function, string argString)
        {
            _scriptExtensionCommandActionExecutor.DllCall(libName, function, argString);
        }

        public void DragToPoint(int buttons)
        {
            _scriptExtensionCommandActionExecutor.DragToPoint(buttons);
        }

        public string GetState()
        {
            return _scriptExtensionCommandActionExecutor.GetState();
        }

        public void GoToSleep()
        {
            _scriptExtensionCommandActionExecutor.GoToSleep();
        }

        /// <summary>
        /// Up to eight words are accepted so legacy callers can pass a phrase as separate
        /// arguments.
        /// </summary>
        public void HeardWord(string word1, string word2 = null, string word3 = null, string word4 = null, string word5 = null, string word6 = null, string word7 = null, string word8 = null)
        {
            var words = new[] { word1, word2, word3, word4, word5, word6, word7, word8 };
            // Null and empty words are dropped before joining with single spaces. For example,
            // ("open", null, "", "file") becomes "open file", and a call whose words are all empty
            // sends an empty string.
            var word = string.Join(" ", words.Where(w => !string.IsNullOrEmpty(w)));
            _scriptExtensionCommandActionExecutor.HeardWord(word);
        }

        public void HTMLHelp(string helpFile, string topic, string window)
        {
            _scriptExtensionCommandActionExecutor.HTMLHelp(helpFile, topic, window);
        }

        public void MenuCancel()
        {
            _scriptExtensionCommandActionExecutor.MenuCancel();
        }

        public void MenuPick(string menuItem)
        {
            _scriptExtensionCommandActionExecutor.MenuPick(menuItem);
        }

        /// <summary>
        /// The grid state defaults to MultiTwoClick and the grid number to 0.
        /// </summary>
        public void MouseGrid(MouseGridState state = MouseGridState.MultiTwoClick, int gridNumber = 0)
        {
            _scriptExtensionCommandActionExecutor.MouseGrid(state, gridNumber);
        }

        public string MsgBoxConfirm(string msg, int type, string title)
        {
            return _scriptExtensionCommandActionExecutor.MsgBoxConfirm(msg, type, title);
        }

        public void MyCommandsActiveState(string stateName)
        {
            _scriptExtensionCommandActionExecutor.MyCommandsActiveState(stateName);
        }

        public void PlaySound(string fileName)
        {
            _scriptExtensionCommandActionExecutor.PlaySound(fileName);
        }

        public void PromptValue(string[] values, string description)
        {
            _scriptExtensionCommandActionExecutor.PromptValue(values, description);
        }
        public void RememberPoint()
        {
            _scriptExtensionCommandActionExecutor.RememberPoint();
        }
        public void RunScriptFile(string fileName)
        {
            _scriptExtensionCommandActionExecutor.RunScriptFile(fileName);
        }
        /// <summary>
        /// The key combination string reaches the executor unparsed, together with the flag.
        /// </summary>
        public void SendKeys(string plusSeperatedkeyCombination, bool flag = false)
        {
            _scriptExtensionCommandActionExecutor.SendKeys(plusSeperatedkeyCombination, flag);
        }
        public void SetMicrophone(int onOff = -1)
        {
            _scriptExtensionCommandActionExecutor.SetMicrophone(onOff);
        }
        public void SetMousePosition(int relativeTo, int x, int y)
        {
            _scriptExtensionCommandActionExecutor.SetMousePosition(relativeTo, x, y);
        }
        public void SetNaturalText(int onOff)
        {
            _scriptExtensionCommandActionExecutor.SetNaturalText(onOff);
        }
        public void SetState(string newState)
        {
            _scriptExtensionCommandActionExecutor.SetState(newState);
        }
        public void ShellExecute(string commandLine, int windowStyle = 1, string directory = null, string applicationName = null)
        {
            _scriptExtensionCommandActionExecutor.ShellExecute(commandLine, windowStyle, directory, applicationName);
        }
        /// <summary>
        /// The switches default is a fixed string and is forwarded verbatim.
        /// </summary>
        public void TTSPlayString(string textToSpeak, string switches = @"/s127 /l255")
        {
            _scriptExtensionCommandActionExecutor.TTSPlayString(textToSpeak, switches);
        }
        public void Wait(double timeInSec)
        {
            // Seconds become whole milliseconds by truncation. For example, 1.5 becomes 1500, and
            // 0.0004 becomes 0.
            _scriptExtensionCommandActionExecutor.Wait((int)(timeInSec * 1000));
        }
        public void WaitForWindow(string caption, string windowClass = null, int timeout = 10000)
        {
            // Integer division turns the milliseconds into whole seconds, dropping any remainder.
            // For example, the default 10000 becomes 10, 2500 becomes 2, and anything below 1000
            // becomes 0.
            _scriptExtensionCommandActionExecutor.WaitForWindow(caption, windowClass, timeout / 1000);
        }
        public void WakeUp()
        {
            _scriptExtensionCommandActionExecutor.WakeUp();
        }
        public void WinHelp(string helpFile, int cmd, string data = null)
        {
            _scriptExtensionCommandActionExecutor.WinHelp(helpFile, cmd, data);
        }
    }

    /// <summary>
    /// Extends legacy applicationHandler behavior. Baseclass for Field Manager and App Manager Handlers.
    /// </summary>
    public class ScriptedApplicationHandlerBase
    {
        public string Name { get; set; }

        public string WindowTitle { get; set; }

        public FDScriptingContract.Script Script { get; set; }

        /// <summary>
        /// The parameterless constructor chains with all nulls, so a new handler starts with no
        /// name or title and an empty script.
        /// </summary>
        public ScriptedApplicationHandlerBase() : this(null, null, null) { }

        public ScriptedApplicationHandlerBase(string name, string windowTitle,
            FDScriptingContract.Script script)
        {
            Name = name;
            WindowTitle = windowTitle;
            // A null script is replaced with a new Script, so a freshly constructed handler never
            // holds a null Script, although the setter can still assign null later.
            Script = script ?? new FDScriptingContract.Script();
        }

        /// <summary>
        /// Equality per field manager standards.
        /// Name, WindowTitle and Script.IsSameAs
        /// </summary>
        public bool IsSameAs(object appHandler)
        {
            // Null arguments and objects of any other type fail this cast and return false.
            var scriptedAppHandlerBase = appHandler as ScriptedApplicationHandlerBase;
            if (scriptedAppHandlerBase == null)
            {
                return false;
            }

            // Name and WindowTitle are compared with string ==, which is ordinal and
            // case-sensitive. The scripts match when they are the same reference, which includes
            // both being null, or when Script.IsSameAs returns true. A null Script compared with a
            // non-null one yields false.
            return Name == scriptedAppHandlerBase.Name &&
                   WindowTitle == scriptedAppHandlerBase.WindowTitle &&
                   (Script == scriptedAppHandlerBase.Script || Script?.IsSameAs(scriptedAppHandlerBase.Script) == true);
        }
    }
}
