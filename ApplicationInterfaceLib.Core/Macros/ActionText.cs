/*
 * Holds a text-insertion action whose content is kept as plain text, as RTF, or both, together
 * with a format selector and any unrecognized properties carried along from deserialization.
 */
using System.Collections.Generic;
using System.Linq;

namespace ApplicationInterfaceLib.Core.Macros
{
    public class ActionText : ActionBase
    {
        /// <summary>
        /// Several names share a value: NoFormatting equals Unknown (0), and PlainText and Text
        /// equal Plain (1), so stored numbers cannot tell these aliases apart. Rtf is 2.
        /// </summary>
        public enum FormatType
        {
            Unknown = 0,
            NoFormatting = Unknown,
            Plain = 1,
            PlainText = Plain,
            Text = Plain,
            Rtf = 2 
        }

        public FormatType Format { get; set; }
        public int UnknownFormatType { get; set; }

        public string PlainText { get; set; }
        public string RtfText { get; set; }

        public override IMacroAction CloneDeep()
        {
            // UnknownProperties gets a new list, so the clone can add or remove entries on its
            // own; any object values inside the pairs stay shared with the source.
            return new ActionText()
            {
                Format = this.Format,
                PlainText = this.PlainText,
                RtfText = this.RtfText,
                UnknownProperties = UnknownProperties.ToList(),
                ParameterName = ParameterName,
                ParameterValue = ParameterValue
            };
        }

        public override bool Equals(IMacroAction obj)
        {
            ActionText other = obj as ActionText;

            if (other == null)
            {
                return false;
            }

            // Only the format and the two texts decide equality, so actions that differ only in
            // UnknownProperties or in parameter name and value compare equal.
            return other.Format == this.Format &&
                   other.RtfText == this.RtfText &&
                   other.PlainText == this.PlainText;
        }
        /// <summary>
        /// Starts as an empty list, which gives CloneDeep's ToList call something to copy unless a
        /// caller assigns null.
        /// </summary>
        public List<KeyValuePair<string, object>> UnknownProperties { get; set; } = new List<KeyValuePair<string, object>>();


    }
}
