namespace SelsaLia.Core
{
    /// <summary>
    /// The machine's power scheme and processor-state limits.
    /// </summary>
    public interface IPowerManagement
    {
        int MaxProcessorState { get; }
        int MinProcessorState { get; }
        string SchemeName { get; }
        bool ResultsAvailable { get; }
        string ToJson();
    }
}
