namespace SelsaLia.Core.DictationTarget
{
    /// <summary>
    /// The history of application handlers that the field managers share, one per program
    /// (registered as a single instance and handed to FieldManagers). No caller reads from it yet.
    /// </summary>
    public class ApplicationHandlerHistory
    {
    }
}
