namespace Echo.Contract.Messages
{
    /// <summary>
    /// The target application's state (serialized as JSON) changed; carries the window it belongs
    /// to.
    /// </summary>
    public class ApplicationStateChangedMessage
    {
        public ApplicationStateChangedMessage(string applicationStateJson, AppWindowData appWindowData)
        {
            ApplicationStateJson = applicationStateJson;
            AppWindowData = appWindowData;
        }

        public string ApplicationStateJson { get; }

        public AppWindowData AppWindowData { get; }
    }
}
