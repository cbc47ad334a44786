/*
 * Macro action holding a list of keys to press in a macro.
 */
using System.Collections.Generic;
using ApplicationInterfaceLib.Core.Extensions;

namespace ApplicationInterfaceLib.Core.Macros
{
    public class ActionPressKeys : ActionBase
    {
        public List<FdKey> Keys { get; set; }

        public ActionPressKeys() {
            Keys = new List<FdKey>();
        }

        public override IMacroAction CloneDeep()
        {
            // The clone gets a new list with the same entries, so adding or removing keys on one
            // action does not change the other's list.
            return new ActionPressKeys {Keys = new List<FdKey>(Keys), ParameterName = ParameterName, ParameterValue = ParameterValue};
        }

        public override bool Equals(IMacroAction obj)
        {
            var action = obj as ActionPressKeys;
            return action != null && action.Keys.IsEqualTo(Keys);
        }
    }
}
