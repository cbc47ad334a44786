using System.Xml;

namespace DesktopDictation.Config
{ 
    /// <summary>
    /// A config that is downloaded from the config server
    /// </summary>
    public sealed class ServerConfig : AConfig
    {
        public string Group { get; private set; }

        public ServerConfig(string key, string value, string group)
        {
            Key = key;
            Value = value;
            Group = group;
        }

        public ServerConfig(XmlNode node)
        {
            LoadFromXml(node);
            // The group attribute is required. Without it this line throws NullReferenceException.
            Group = node.Attributes["group"].Value;
        }
    }
}
