using System.Runtime.InteropServices;
using FDScriptingContract.ApplicationState;
using FDScriptingContract.Models;

namespace FDScriptingContract.Interactions
{
    /// <summary>
    /// IScriptUtils interface representing JavaScript script utilities.
    /// This is the same as whats defined in TypingAssistant/Source/ScriptExtension/ScriptUtils.cs
    /// ANY CHANGE AFTER THIS COMMENT NEEDS TO MATCH WITH CHANGES IN ScriptUtils.cs
    /// </summary>
    [ComVisible(true)]
    public interface IScriptUtils
    {
        /// <summary>
        /// CompatibilityExtensions and Extensions both expose the same interface type. Which
        /// objects they return is up to the implementation.
        /// </summary>
        IScriptCompatibilityExtensions CompatibilityExtensions
        {
            get;
        }
        /// <summary>
        /// This is read-only for scripts. ExitCommand is the member that relates to stopping a
        /// command.
        /// </summary>
        bool ExitCommandBeforeNextStep
        {
            get;
        }
        IScriptCompatibilityExtensions Extensions
        {
            get;
        }
        /// <summary>
        /// Result and Variables expose concrete model types instead of interfaces, so changing
        /// those types changes this contract.
        /// </summary>
        ParameterizedCommandResult Result
        {
            get;
        }
        VariableEditor Variables
        {
            get;
        }
        IImageSearching ImageSearching
        {
            get;
        }

        void BuiltInCommand(string commandName);
        IScriptTimer CreateTimer();
        void DebugOutput(string outputVariable);
        /// <summary>
        /// The parameters are passed as one string, so the target method receives them in a form
        /// the implementation must parse.
        /// </summary>
        object ExecuteMethodOnLibrary(object loader, string methodName, string parameterStr);
        void ExitCommand(string reasonToExit = null);
        string GetActiveWindowTitle();
        TargetApplicationState GetApplicationState();
        IAppWindowData GetAppWindowData();
        /// <summary>
        /// GetAutoIt and GetAutoItEx both return IAutoItEx. Keep both, because scripts may call
        /// either name.
        /// </summary>
        IAutoItEx GetAutoIt();
        IAutoItEx GetAutoItEx();
        IUIAutomationUtils GetAutomationUtils();

        /// <summary>
        /// Return object having all the funciton to do some web interactions
        /// </summary>
        /// <returns></returns>
        IBrowserUtils GetBrowserUtils();
        object GetDataSet(string name);
        INative GetNative();
        /// <summary>
        /// The window handle is an int here. GetTextFieldUtils2 adds a control id to narrow the
        /// target.
        /// </summary>
        ITextFieldUtils GetTextFieldUtils(int windowHandle);
        ITextFieldUtils GetTextFieldUtils2(int windowHandle, string controlId);
        IWebScriptingUtils GetWebScriptingUtils();

        /// <summary>
        /// Get Plugin Scripting object for integration with plugins.
        /// </summary>
        /// <returns>Plugin Scripting object used for plugin integration.</returns>
        IPluginScripting GetPluginScripting();

        void InsertText(string text);
        bool IsRecording();

        /// <summary>
        /// Commas are used to denote consecutive key presses.  Plus characters
        /// are used to denote key combinations.  Shift, Alt and Control must be
        /// added to the key combination before the key code.
        /// </summary>
        /// <param name="commaSeparatedKeyCombination">Commas separate key 
        /// combinations to be pressed in sequence.  Plus characters separate key
        /// combinations that are to be pressed simultaneously.  Shift, Alt and 
        /// Control must be added to the key combination before the key.  The 
        /// name of the key should be taken from the virtual key code list in 
        /// Section 2.2.3 of the following MSDN article: 
        /// https://docs.microsoft.com/en-us/windows/desktop/inputdev/virtual-key-codes
        /// </param>
        void KeyPress(string commaSeparatedKeyCombination);

        /// <summary>
        /// Loads the specified library
        /// </summary>
        /// <param name="libraryPath">Path to the library to be loaded</param>
        /// <returns>
        /// The instance of the class, if its a type, return a type instance.
        /// </returns>
        object LoadLibrary(string libraryPath);

        void MouseAction(string mouseAction, string coordinatesOrigin, int x, int y);
        /// <summary>
        /// The typed and JSON-string variants are separate names so that COM scripts can reach
        /// both.
        /// </summary>
        void NotifyEmrApplicationStateChange2(TargetApplicationState appState);
        /// <summary>
        /// The JSON text is expected to follow the TargetApplicationState property names, such as
        /// "patient" and "document".
        /// </summary>
        void NotifyEmrApplicationStateChange(string appStateStringJson);
        void ResetApplicationState();
        /// <summary>
        /// The numbered variants add a control id and then a description. The base name keeps the
        /// shortest form.
        /// </summary>
        void SetTargetWindow(int targetWindow);
        void SetTargetWindow2(int targetWindow, string controlId);
        void SetTargetWindow3(int targetWindow, string controlId, string targetDescription);
        /// <summary>
        /// Sleep takes int milliseconds. Wait takes double seconds.
        /// </summary>
        void Sleep(int millisecondsTimeout);
        void Wait(double timeInSec);
        /// <summary>
        /// The timeout is in seconds, 10 by default, and by default a missing window is not treated
        /// as a failure.
        /// </summary>
        void WaitForWindow(string windowTitles, int timeInSec = 10, bool failWhenWindowNotFound = false);
        void WindowAction(string actionType, string windowTitle);
        /// <summary>
        /// Writes the specified message to the logger.
        /// </summary>
        /// <param name="message">The message.</param>
        void WriteLineToLog(string message);
    }

    /// <summary>
    /// This is returned by GetTextFieldUtils and exposes read access only.
    /// </summary>
    [ComVisible(true)]
    public interface ITextFieldUtils
    {
        string GetAllText();
    }
}
