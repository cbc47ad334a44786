/*
 * Basic assistant suggestion holding an ID, display text, voice grammar and the message used when
 * it is executed. All values are fixed at construction, and AssistantTools tags it as basic.
 */
namespace ApplicationControl.Core.Assistant.Messages.SubItems
{
    public class SuggestionBasic : IAssistantSuggestion
    {
        public string DisplayText { get; }

        public string VoiceGrammar { get; }

        public string Id { get; }

        public string MessageWhenExecuted { get; }

        public SuggestionBasic(string id, string displayText, string voiceGrammar, string messageWhenExecuted)
        {
            Id = id;
            DisplayText = displayText;
            VoiceGrammar = voiceGrammar;
            MessageWhenExecuted = messageWhenExecuted;
        }
    }
}
