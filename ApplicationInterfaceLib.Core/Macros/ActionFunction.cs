/*
 * Macro action naming a function.
 */
namespace ApplicationInterfaceLib.Core.Macros
{
    public class ActionFunction : ActionBase
    {
        public string FunctionName { get; set; }

        public override IMacroAction CloneDeep()
        {
            return new ActionFunction {FunctionName = FunctionName, ParameterName = ParameterName, ParameterValue = ParameterValue};
        }

        /// <summary>
        /// Two actions are equal when FunctionName matches, whatever their parameter name and
        /// value, which CloneDeep still copies.
        /// </summary>
        public override bool Equals(IMacroAction obj)
        {
            var action = obj as ActionFunction;
            if (action == null)
                return false;

            return action.FunctionName == FunctionName;
        }
    }
}
