/*
 * Groups several macro actions into one ordered list, so that a macro can hold a sequence of steps
 * where a single action would otherwise go.
 */
using ApplicationInterfaceLib.Core.Extensions;
using System.Collections.Generic;

namespace ApplicationInterfaceLib.Core.Macros
{
    public class ActionSequence : ActionBase
    {
        public List<IMacroAction> Actions { get; set; }

        public ActionSequence()
        {
            Actions = new List<IMacroAction>();
        }

        /// <summary>
        /// Clones each contained action in turn, so the copy shares no action objects with the
        /// source and keeps the same order.
        /// </summary>
        public override IMacroAction CloneDeep() 
        {
            ActionSequence result = new ActionSequence();
            foreach (var action in Actions)
            {
                result.Actions.Add(action.CloneDeep());
            }
            return result;
        }

        public override bool Equals(IMacroAction obj)
        {
            ActionSequence other = obj as ActionSequence;

            if (other == null)
            {
                return false;
            }

            // Two sequences are equal only when their actions match pairwise in the same order;
            // any other action type makes this return false.
            return other.Actions.IsEqualTo(this.Actions);
        }
    }
}
