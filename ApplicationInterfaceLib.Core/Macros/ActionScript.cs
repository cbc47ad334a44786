/*
 * Macro action wrapping a script; a null script becomes an empty Script with no language and no
 * code.
 */
using FDScriptingContract;

namespace ApplicationInterfaceLib.Core.Macros
{
    public class ActionScript : ActionBase
    {
        public IScript Script { get; set; }

        public ActionScript(IScript script = null) {
            Script = script ?? new Script();
        }

        public override IMacroAction CloneDeep()
        {
            // Clones the script through IScript.CloneDeep instead of sharing the instance, while
            // equality goes through IsSameAs.
            return new ActionScript(Script.CloneDeep())
                {ParameterName = ParameterName, ParameterValue = ParameterValue};
        }

        public override bool Equals(IMacroAction obj)
        {
            var action = obj as ActionScript;
            if (action == null)
                return false;

            return action.Script.IsSameAs(Script);
        }
    }
}
