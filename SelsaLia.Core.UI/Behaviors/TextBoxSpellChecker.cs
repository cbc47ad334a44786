namespace SelsaLia.Core.UI.Behaviors
{
    /// <summary>
    /// Spell checking of text boxes. MisspelledWordEffect carries a list of MisspelledData, and
    /// the platform effect draws a wavy red underline from StartIndex to EndIndex of each.
    /// </summary>
    public class TextBoxSpellChecker
    {
        /// <summary>
        /// Character indexes of a misspelled word in the text box's text.
        /// </summary>
        public class MisspelledData
        {
            public int StartIndex { get; set; }
            public int EndIndex { get; set; }
        }
    }
}
