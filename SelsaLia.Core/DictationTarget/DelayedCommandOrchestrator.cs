namespace SelsaLia.Core.DictationTarget
{
    /// <summary>
    /// Orchestrates commands whose execution waits for a later point in the audio. The
    /// initial-setup pages import its static members; none are used by a caller yet.
    /// </summary>
    public class DelayedCommandOrchestrator
    {
    }
}
