/*
 * Macro action holding the menu items to select as one string.
 */
namespace ApplicationInterfaceLib.Core.Macros
{
    public class ActionMenu : ActionBase
    {
        public string SelectMenuItems { get; set; }

        public override IMacroAction CloneDeep()
        {
            return new ActionMenu {SelectMenuItems = SelectMenuItems, ParameterName = ParameterName, ParameterValue = ParameterValue};
        }

        /// <summary>
        /// Equality compares SelectMenuItems only; the parameter name and value play no part,
        /// though CloneDeep copies them.
        /// </summary>
        public override bool Equals(IMacroAction obj)
        {
            var action = obj as ActionMenu;
            if (action == null)
                return false;

            return action.SelectMenuItems == SelectMenuItems;
        }
    }
}
