namespace DesktopDictation.Config
{
    /// <summary>
    /// A config that is loaded from a command line arg
    /// </summary>
    public sealed class CommandLineConfig : AConfig
    {
        /// <summary>
        /// Command-line values are always plain strings.
        /// </summary>
        public override bool IsXmlObject => false;

        public CommandLineConfig(string key, string value)
        {
            Key = key;
            Value = value;
        }
    }
}
