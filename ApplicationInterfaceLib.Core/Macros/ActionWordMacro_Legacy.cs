/*
 * Holds a serialized payload for a legacy macro action, tagged with the format it was serialized
 * in. Cloning and equality treat the data and its format as one pair.
 */
namespace ApplicationInterfaceLib.Core.Macros
{
    public class ActionWordMacro_Legacy : ActionBase
    {
        /// <summary>
        /// Values are stored as numbers, so each existing member must keep its value. Unknown sits
        /// at 3 between older and newer members, and DataSerializationMethodNotSet is 7.
        /// </summary>
        public enum SerializationMethod
        {
            RichText = 0,
            RichTextCompressed = 1,
            LegacyPlainText = 2,
            //Add new types at the end to maintain backwards compatibility for the backwards pattern matching
            Unknown = 3,
            Rtf = 4,
            CompressedRtf = 5,
            TextOnly = 6,
            DataSerializationMethodNotSet = 7
        }
        public string SerializedData { get; set; }
        public SerializationMethod DataSerializationMethod { get; set; }

        /// <summary>
        /// Sets both halves of the payload together, so the data and its method tag cannot be
        /// updated separately through this path.
        /// </summary>
        public void SetSerializedData(string data, SerializationMethod method)
        {
            this.DataSerializationMethod = method;
            this.SerializedData = data;
        }

        public override IMacroAction CloneDeep()
        {
            ActionWordMacro_Legacy action = new ActionWordMacro_Legacy();
            // Goes through SetSerializedData, so the copy receives exactly the source's data
            // string and method.
            action.SetSerializedData(this.SerializedData, this.DataSerializationMethod);
            return action;
        }

        public override bool Equals(IMacroAction obj)
        {
            ActionWordMacro_Legacy other = obj as ActionWordMacro_Legacy;

            if (other == null)
            {
                return false;
            }

            // Two actions are equal only when both the method and the serialized string match
            // exactly. The same text tagged with a different method counts as different.
            return other.DataSerializationMethod == this.DataSerializationMethod &&
                   other.SerializedData == this.SerializedData;
        }
    }

}
