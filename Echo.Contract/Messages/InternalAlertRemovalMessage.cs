namespace Echo.Contract.Messages
{
    /// <summary>
    /// Removes the alerts that MessageRemovalText matches, in the way MessageRemovalType says.
    /// </summary>
    public class InternalAlertRemovalMessage
    {
        public InternalAlertRemovalMessage(string messageRemovalText, MessageRemovalType messageRemovalType)
        {
            MessageRemovalText = messageRemovalText;
            MessageRemovalType = messageRemovalType;
        }

        public string MessageRemovalText { get; }

        public MessageRemovalType MessageRemovalType { get; }
    }
}
