/*
 * Load and Unload both receive the field manager and the script utilities, so a handler can add
 * and remove its fields.
 */
using FDScriptingContract.Interactions;

namespace FDScriptingContract.ScriptInterfaces
{
    public interface IApplicationHandlerScript
    {
        void Load(IFieldManagerScript fieldManager, IScriptUtils scriptUtils);
        void Unload(IFieldManagerScript fieldManager, IScriptUtils scriptUtils);
    }
}
