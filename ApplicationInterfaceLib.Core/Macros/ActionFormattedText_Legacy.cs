/*
 * Macro action holding formatted text as a single serialized string; cloning copies only that
 * string, and equality is an ordinal comparison of it.
 */
namespace ApplicationInterfaceLib.Core.Macros
{
    public class ActionFormattedText_Legacy : ActionBase
    {
        public string SerializedData { get; set; }

        public override IMacroAction CloneDeep()
        {
            return new ActionFormattedText_Legacy {SerializedData = SerializedData};
        }

        public override bool Equals(IMacroAction obj)
        {
            var action = obj as ActionFormattedText_Legacy;
            if (action == null)
                return false;

            return action.SerializedData == SerializedData;
        }
    }
}
