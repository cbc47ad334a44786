/*
 * Read-only assistant suggestion data: voice grammar, identifier and execution message.
 */
namespace ApplicationControl.Core.Assistant.Messages.SubItems
{
    public interface IAssistantSuggestion
    {
        string VoiceGrammar { get; }
        string Id { get; }
        string MessageWhenExecuted { get; }
    }
}
