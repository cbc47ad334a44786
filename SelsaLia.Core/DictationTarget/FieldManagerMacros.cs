namespace SelsaLia.Core.DictationTarget
{
    /// <summary>
    /// The fields of the user's voice commands (macros): the macro manager adds one FieldCommand
    /// per command, whose action runs the command.
    /// </summary>
    public class FieldManagerMacros : GrammarFieldManager
    {
        public FieldManagerMacros(DictationResultManager dictationResultManager)
            : base(dictationResultManager)
        {
        }
    }
}
