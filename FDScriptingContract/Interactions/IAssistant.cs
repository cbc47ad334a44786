/*
 * Lets a script speak text, acknowledge a finished action by id, or report an error by id either
 * as a string or as a ScriptException.
 */
using System.Runtime.InteropServices;

namespace FDScriptingContract.Interactions
{
    [ComVisible(true)]
    public interface IAssistant
    {
        void SpeakText(string text);
        void AcknowledgeActionDone(string id);
        void ReportError(string id, string message);
        void ReportError2(string id, Models.ScriptException message);
    }
}
