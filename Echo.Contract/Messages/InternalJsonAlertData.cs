namespace Echo.Contract.Messages
{
    /// <summary>
    /// An alert as the JSON text it arrived in.
    /// </summary>
    public class InternalJsonAlertData
    {
        public InternalJsonAlertData(string json)
        {
            Json = json;
        }

        public string Json { get; }
    }
}
