/*
 * Runs built-in commands and returns a FieldExecutionResult. A command comes from execution
 * details, an id with a parameter, or a button-mapping action, optionally against a given text
 * field.
 */
using ApplicationControl.Core.ButtonMapping.Actions;
using ApplicationControl.Core.DictationTarget;
using ApplicationInterfaceLib.Core;

namespace ApplicationControl.Core.Macros
{
    public interface IBuiltInCommandExecutor
    {
        FieldExecutionResult Execute(MacroExecutionDetails executionDetails);
        FieldExecutionResult Execute(string builtInCommandId, string commandParameter, MacroExecutionDetails executionDetails, IApplicationTextField target = null);
        FieldExecutionResult Execute(MapActionBuiltInCommand builtInCommand, MacroExecutionDetails executionDetails, IApplicationTextField target = null);
    }
}
