using System.Xml;

namespace DesktopDictation.Config
{ 
    /// <summary>
    /// A config that is loaded from the local SettingsFileName
    /// </summary>
    public sealed class LocalConfig : AConfig
    {
        public bool Overridable { get; private set; }

        /// <summary>
        /// The third parameter is inverted: passing true makes the entry locked.
        /// </summary>
        public LocalConfig(string key, string value, bool cannotOverride)
        {
            Key = key;
            Value = value;
            Overridable = !cannotOverride;
        }

        public LocalConfig(XmlNode node)
        {
            LoadFromXml(node);
            // Element names are compared ignoring case. Any other accepted name, such as
            // lockedConfig, gives a locked entry.
            Overridable = node.Name.ToLower () == "config" || node.Name.ToLower () == "add"; // lockedConfig is the only thing that should be locked
        }
    }
}
