/*
 * Describes a macro step that applies a WindowActionType to the window matching a given title.
 */
using System;

namespace ApplicationInterfaceLib.Core.Macros
{
    public class ActionWindow : ActionBase
    {
        public WindowActionType Type { get; set; }

        public string WindowTitle { get; set; }

        /// <summary>
        /// New instances default to the Activate action until Type is set.
        /// </summary>
        public ActionWindow()
        {
            Type = WindowActionType.Activate;
        }

        public override IMacroAction CloneDeep()
        {
            return new ActionWindow()
            {
                Type = this.Type,
                WindowTitle = this.WindowTitle,
                ParameterName = ParameterName,
                ParameterValue = ParameterValue
            };
        }

        /// <summary>
        /// Equality covers only the action type and an ordinal, case-sensitive title match; a null
        /// title equals only another null title.
        /// </summary>
        public override bool Equals(IMacroAction obj)
        {
            ActionWindow other = obj as ActionWindow;

            if (other == null)
            {
                return false;
            }

            return other.Type == this.Type && other.WindowTitle == this.WindowTitle;
        }
    }
}
