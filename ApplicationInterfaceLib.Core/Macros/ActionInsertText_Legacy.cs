/*
 * Macro action holding text that is either RTF or plain; GetModernAction turns it into an
 * ActionText that carries both forms.
 */
namespace ApplicationInterfaceLib.Core.Macros
{
    public class ActionInsertText_Legacy : ActionBase
    {
        public string Text { get; set; }

        public bool IsRtfText {
            get {
                // Null text counts as plain, and RTF is recognised only by the leading "{\rtf1"
                // header.
                return Text?.StartsWith(@"{\rtf1") ?? false;
            }
        }

        /// <summary>
        /// The stored form is kept as it is and the other form comes from textConversion; for
        /// example, plain input gets its RTF from ConvertPlainTextToRtf and Format Plain.
        /// </summary>
        public ActionText GetModernAction(ITextConversion textConversion)
        {
            return new ActionText
            {
                RtfText = IsRtfText ? Text : textConversion.ConvertPlainTextToRtf(Text),
                PlainText = IsRtfText ? textConversion.ConvertRtfToPlainText(Text) : Text,
                Format = IsRtfText ? ActionText.FormatType.Rtf : ActionText.FormatType.Plain,
                ParameterName = ParameterName,
                ParameterValue = ParameterValue
            };
        }

        public override IMacroAction CloneDeep()
        {
            return new ActionInsertText_Legacy {Text = Text, ParameterName = ParameterName, ParameterValue = ParameterValue};
        }

        public override bool Equals(IMacroAction obj)
        {
            var action = obj as ActionInsertText_Legacy;
            if (action == null)
                return false;

            return action.Text == Text;
        }
    }
}
