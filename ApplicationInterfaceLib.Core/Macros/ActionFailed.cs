using System;
using System.Collections;

namespace ApplicationInterfaceLib.Core.Macros
{
    /// <summary>
    /// Indicates that a compatibility issue caused an action to fail to serialize/deserialize.
    /// We don't have to use custom serialization, because the Action class doesn't have to be moved across frameworks, just the actions
    /// that support serialization/deserialization (Json.NET handles those).
    /// instead just keep the Json around.
    /// </summary>
    public class ActionFailed : ActionBase {
        /// <summary>
        /// True whenever raw JSON was kept for the action that failed.
        /// </summary>
        public bool DeserializationFailed => FailingJson != null;

        public ArrayList FailingJson { get; set; }

        public ActionFailed(ArrayList failingJson) {
            FailingJson = failingJson;
        }

        public override IMacroAction CloneDeep()
        {
            // The clone shares the same ArrayList instance; the parameter fields are not copied.
            return new ActionFailed(FailingJson);
        }

        public override bool Equals(IMacroAction obj)
        {
            var action = obj as ActionFailed;
            if (action == null)
                return false;
            // This is reference equality, so a clone equals its source, but two lists holding
            // identical JSON do not.
            return action.FailingJson == this.FailingJson; //if both are null also true
        }
    }
}
