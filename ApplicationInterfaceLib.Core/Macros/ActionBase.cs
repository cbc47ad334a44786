/*
 * Common base for macro actions: each holds an optional parameter name and value, and every
 * subclass supplies its own deep clone and equality.
 */
using System;

namespace ApplicationInterfaceLib.Core.Macros
{
    public abstract class ActionBase : IMacroAction, IEquatable<IMacroAction>
    {
        public string ParameterName { get; set; }
        public string ParameterValue { get; set; }

        protected ActionBase() {
        }

        public abstract IMacroAction CloneDeep();

        public abstract bool Equals(IMacroAction other);
    }
}
