/*
 * Macro action holding a built-in command id together with its parameter.
 */
namespace ApplicationInterfaceLib.Core.Macros
{
    public class ActionBuiltInCommand : ActionBase
    {
        public string CommandId { get; set; }
        public string CommandParameter { get; set; }

        public override IMacroAction CloneDeep()
        {
            return new ActionBuiltInCommand
            {
                CommandId = CommandId,
                CommandParameter = CommandParameter,
                ParameterName = ParameterName,
                ParameterValue = ParameterValue,
            };
        }

        /// <summary>
        /// Equality uses only CommandId and CommandParameter; ParameterName and ParameterValue are
        /// ignored here, although CloneDeep copies them.
        /// </summary>
        public override bool Equals(IMacroAction obj)
        {
            var action = obj as ActionBuiltInCommand;
            if (action == null) return false;

            return action.CommandId == CommandId && action.CommandParameter == CommandParameter;
        }
    }
}
