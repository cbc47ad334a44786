namespace Echo.Contract.Messages
{
    /// <summary>
    /// The focused document or its text changed; carries the window with its text, the kind of
    /// change and the application state as JSON.
    /// </summary>
    public class DocumentChangedMessage
    {
        public DocumentChangedMessage(AppWindowData appWindowData, DocumentChangeType changeType, string applicationStateJson)
        {
            AppWindowData = appWindowData;
            ChangeType = changeType;
            ApplicationStateJson = applicationStateJson;
        }

        public AppWindowData AppWindowData { get; }

        public DocumentChangeType ChangeType { get; }

        public string ApplicationStateJson { get; }
    }
}
