/*
 * Field id strings kept as constants so callers share one spelling; the first five use a
 * TextField. prefix, and the null grammar id uses a longer dotted name.
 */
namespace ApplicationControl.Core.DictationTarget
{
    public static class SharedRecognizerFieldIds
    {
        public const string TextFieldDictationFieldId = "TextField.Dictation";
        public const string TextFieldSpellingOnlyFieldId = "TextField.SpellingOnly";
        public const string TextFieldSelectionFieldId = "TextField.TextSelection";
        public const string TextFieldExplicitCapitalizeNextWordEmbeddedGrammarFieldId = "TextField.ExplicitCapitalizeNextWordEmbedded";
        public const string TextFieldBuiltInCommandsWithoutPausesId = "TextField.BuiltInEmbeddedMacros";
        public const string NullGrammarFieldId = "com.welrevan.cds.interactive.NullGrammar";            
    }
}
