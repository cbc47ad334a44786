using System.Xml;

namespace DesktopDictation.Config
{
    /// <summary>
    /// A config that is loaded from the local debug settings file
    /// </summary>
    public sealed class DebugConfig : AConfig
    {
        public DebugConfig (string key, string value)
        {
            Key = key;
            Value = value;
        }

        /// <summary>
        /// The key and value are read from the element by AConfig.LoadFromXml.
        /// </summary>
        public DebugConfig(XmlNode node)
        {
            LoadFromXml(node);
        }
    }
}
