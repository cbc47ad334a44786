using System;
using System.Xml;
using Newtonsoft.Json.Linq;

namespace DesktopDictation.Config
{
    public partial class AppSettings
    {
        /// <summary>
        /// Turns the config server's answer, a JSON array of settings each with a key, a value and
        /// optionally its group, into the serversettings.config document that LoadServerConfigs
        /// reads. Settings without a group get the requested groups.
        /// </summary>
        private static XmlDocument ConvertJsonToXml (string json, string serverUrl, string configServerGroups)
        {
            var doc = new XmlDocument ();
            var root = doc.AppendChild (doc.CreateElement ("AppSettings"));
            ((XmlElement) root).SetAttribute ("server", serverUrl);

            foreach (JObject setting in JArray.Parse (json))
            {
                var key = setting.GetValue ("key", StringComparison.OrdinalIgnoreCase)?.ToString ();
                if (string.IsNullOrWhiteSpace (key))
                    continue;

                var config = doc.CreateElement ("config");
                config.SetAttribute ("key", key);
                config.SetAttribute ("value", setting.GetValue ("value", StringComparison.OrdinalIgnoreCase)?.ToString () ?? string.Empty);
                config.SetAttribute ("group", setting.GetValue ("group", StringComparison.OrdinalIgnoreCase)?.ToString () ?? configServerGroups);
                root.AppendChild (config);
            }

            return doc;
        }
    }
}
