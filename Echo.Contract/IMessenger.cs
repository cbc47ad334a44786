namespace Echo.Contract
{
    /// <summary>
    /// Sends one of the Echo.Contract.Messages messages to the assistant component.
    /// </summary>
    public interface IMessenger
    {
        void SendMessage(object message);
    }
}
