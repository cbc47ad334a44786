/*
 * ProcessResult receives a field id, the result detail as JSON text, and the same field manager
 * and utilities.
 */
using FDScriptingContract.Interactions;

namespace FDScriptingContract.ScriptInterfaces
{
    public interface IGrammarEnabledScript
    {
        void ProcessResult(string fieldId, string resultDetailJson, IFieldManagerScript fieldManager, IScriptUtils scriptUtils);
    }
}
