namespace DesktopDictation.Config
{
    /// <summary>
    /// A config that is supplied by the FD client
    /// </summary>
    public sealed class FdClientConfig : AConfig
    {
        /// <summary>
        /// Values from the FD client are always plain strings.
        /// </summary>
        public override bool IsXmlObject => false;

        public FdClientConfig(string key, string value)
        {
            Key = key;
            Value = value;
        }
    }
}
