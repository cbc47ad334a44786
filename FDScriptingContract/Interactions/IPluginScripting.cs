/*
 * Lets a script work with plugins. Each call names a plugin and an action, ExecuteAction passes
 * string metadata and returns a bool, and results come back as an acknowledgement or as an error
 * string or ScriptException.
 */
using System.Runtime.InteropServices;
using FDScriptingContract.Models;

namespace FDScriptingContract.Interactions
{
    [ComVisible(true)]
    public interface IPluginScripting
    {
        bool ExecuteAction(string pluginName, string action, string metaData);
        void ReportError(string pluginName, string action, string errorMessage);
        void ReportException(string pluginName, string action, ScriptException exception);
        void AcknowledgeActionDone(string pluginName, string action);
    }
}
