/*
 * Lets scripts run web functions described by funcInfo strings, either globally or on a named
 * variable, read a variable as JSON text, get body or html element wrappers, and set a process id.
 */
using System.Runtime.InteropServices;

namespace FDScriptingContract.Interactions
{
    [ComVisible(true)]
    public interface IWebScriptingUtils
    {
        string ExecuteFunction(string funcInfo);
        string ExecuteFunctionOnObject(string variableName, string funcInfo);
        Models.IWebElementWrapper GetBodyElementForWindow();
        Models.IWebElementWrapper GetHtmlElementForWindow();
        string GetJsonObject(string variableName);
        void SetProcId(int procId);
    }
}
