namespace Echo.Contract.Messages
{
    /// <summary>
    /// Adds an alert to the assistant.
    /// </summary>
    public class InternalAlertMessage
    {
        public InternalAlertMessage(InternalJsonAlertData alert)
        {
            Alert = alert;
        }

        public InternalJsonAlertData Alert { get; }
    }
}
