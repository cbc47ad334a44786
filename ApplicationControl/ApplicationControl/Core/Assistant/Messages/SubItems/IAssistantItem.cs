namespace ApplicationControl.Core.Assistant.Messages.SubItems
{
    /// <summary>
    /// One entry of a list the assistant shows.
    /// </summary>
    public interface IAssistantItem
    {
    }
}
