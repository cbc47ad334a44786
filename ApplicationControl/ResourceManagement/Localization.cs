using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Configuration.Core;
using log4net;
using Newtonsoft.Json;

namespace ResourceManagement
{
    /// <summary>
    /// The program's texts by key, read once from the JSON object (key to text) in
    /// Localization/en.json under FileSystem.LocalizationDirectory. Keys match ignoring case. An
    /// unknown key gives null, so callers can fall back to the key or id they asked for.
    /// </summary>
    public class Localization
    {
        public const string FileName = "en.json";

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly Lazy<Localization> _instance = new Lazy<Localization>(() => new Localization(Path.Combine(FileSystem.LocalizationDirectory, FileName)));

        private readonly Dictionary<string, string> _texts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        private Localization(string path)
        {
            try
            {
                foreach (var kvp in JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)))
                {
                    _texts[kvp.Key] = kvp.Value;
                }
                _log.Info($"loaded {_texts.Count} texts from {path}");
            }
            catch (Exception ex)
            {
                // Without the file every lookup gives null and callers show their fallbacks.
                _log.Error("Could not load the texts from " + path, ex);
            }
        }

        public static Localization GetInstance()
        {
            return _instance.Value;
        }

        public static string Get(string key)
        {
            return GetInstance()._texts.TryGetValue(key, out var text) ? text : null;
        }

        /// <summary>
        /// The text of the key with {0}, {1}, ... replaced by args. Null args give the text as it
        /// is; an unknown key gives null.
        /// </summary>
        public static string GetFormat(string key, params object[] args)
        {
            var text = Get(key);
            return text == null || args == null ? text : string.Format(text, args);
        }

        public static bool Contains(string key)
        {
            return GetInstance()._texts.ContainsKey(key);
        }

        /// <summary>
        /// The keys that start with prefix, ignoring case, given in lower case (for example
        /// "builtincommands.select_all" for the prefix "BuiltInCommands.").
        /// </summary>
        public IEnumerable<string> GetMatchingKeys(string prefix)
        {
            return _texts.Keys.Where(k => k.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)).Select(k => k.ToLowerInvariant()).ToList();
        }
    }
}
