/*
 * Keeps application settings in layers of dictionaries: local file entries, command-line JSON,
 * server file entries, FD client values, a debug file and session entries. Each loader or setter
 * replaces or edits its own layer and then calls ApplyConfigs. ApplyConfigs rebuilds the merged
 * _applicableConfigs map, which all the Get overloads read, and then raises ConfigsApplied. Set
 * writes only the local layer, saves it to the local settings file unless SuspendSaves is on, and
 * reapplies. DownloadFromServer returns an XmlDocument that SaveServerSettings can write to the
 * file LoadServerConfigs reads. File names come from the shared directory, the prefix and the
 * portable-mode check, so those setters should run before any load or save.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using Configuration;
using Configuration.Core;
using log4net;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace DesktopDictation.Config
{
    public partial class AppSettings
    {
        private static readonly ILog _log = LogManager.GetLogger (MethodBase.GetCurrentMethod ().DeclaringType);

        /// <summary>
        /// Default folder for both settings files. SetConfigDirectory replaces it, but in portable
        /// mode both file-name methods use ProgramDataDirectory instead.
        /// </summary>
        private static string _configDirectory = FileSystem.ProgramDataDirectory;
        private static string _localSettingsFileNameWithoutPrefix = "localSettings.config";
        /// <summary>
        /// Null means no prefix, because string concatenation treats null as empty and leaves the
        /// name as "localSettings.config".
        /// </summary>
        private static string _filenamePrefix = null;
        /// <summary>
        /// Raised at the end of every ApplyConfigs, with a null sender and null args, after the
        /// merged map has been rebuilt.
        /// </summary>
        public static event EventHandler ConfigsApplied;

        /// <summary>
        /// Every layer except _sessionConfigs is keyed by the lowercased setting key, which matches
        /// the lowercased lookups in Get and ContainsSetting.
        /// </summary>
        private static readonly Dictionary<string, CommandLineConfig> _commandLineConfigs = new Dictionary<string, CommandLineConfig> ();
        private static readonly Dictionary<string, LocalConfig> _localConfigs = new Dictionary<string, LocalConfig> ();
        private static readonly Dictionary<string, DebugConfig> _debugConfigs = new Dictionary<string, DebugConfig> ();
        private static readonly Dictionary<string, ServerConfig> _serverConfigs = new Dictionary<string, ServerConfig> ();
        /// <summary>
        /// Merged view rebuilt by ApplyConfigs. It holds references to the layer objects
        /// themselves, not copies, and it is the only map the getters read.
        /// </summary>
        private static readonly Dictionary<string, AConfig> _applicableConfigs = new Dictionary<string, AConfig> ();
        private static readonly Dictionary<string, AConfig> _fdClientConfigs = new Dictionary<string, AConfig> ();
        /// <summary>
        /// Keyed exactly as passed to SetSessionConfig, without lowercasing, and Reset leaves it
        /// untouched.
        /// </summary>
        private static readonly Dictionary<string, AConfig> _sessionConfigs = new Dictionary<string, AConfig> ();

        /// <summary>
        /// XPath condition (used inside [ ]) for the element names accepted as entries. local-name() is
        /// case-sensitive, so each spelling of lockedConfig is listed separately.
        /// </summary>
        private const string configNames = "local-name()='config' or local-name()='add' or local-name()='lockedConfig' or local-name()='lockedconfig' or local-name()='LockedConfig'";

        public static void SetFilenamePrefix (string prefix)
        {
            _filenamePrefix = prefix;
        }

        public static void SetConfigDirectory (string directory)
        {
            _configDirectory = directory;
        }

        /// <summary>
        /// For example, the prefix "dev_" gives &lt;directory&gt;/dev_localSettings.config.
        /// </summary>
        public static string GetLocalConfigFileName ()
        {
            string configDirectory = _configDirectory;
            if (FileSystem.RunningInPortableMode)
            {
                configDirectory = FileSystem.ProgramDataDirectory;
            }

            return Path.Combine (configDirectory, _filenamePrefix + _localSettingsFileNameWithoutPrefix);
        }

        public static void SetLocalConfigFileName(string filenameWithoutPrefix)
        {
            _localSettingsFileNameWithoutPrefix = filenameWithoutPrefix;
        }

        /// <summary>
        /// Uses the same directory rules as the local file. Apart from the prefix, the server file
        /// name is fixed.
        /// </summary>
        public static string GetServerConfigFileName ()
        {
            string configDirectory = _configDirectory;
            if (FileSystem.RunningInPortableMode)
            {
                configDirectory = FileSystem.ProgramDataDirectory;
            }
            return Path.Combine (configDirectory, _filenamePrefix + "serversettings.config");
        }

        /// <summary>
        /// When true, Set changes memory only, and a later call to SaveLocalConfigChanges is needed
        /// to write the file.
        /// </summary>
        public static bool SuspendSaves { get; set; } 

        /// <summary>
        /// Clears every layer except _sessionConfigs. It neither calls ApplyConfigs nor raises
        /// ConfigsApplied.
        /// </summary>
        public static void Reset ()
        {
            _localConfigs.Clear ();
            _debugConfigs.Clear ();
            _serverConfigs.Clear ();
            _fdClientConfigs.Clear ();
            _commandLineConfigs.Clear ();
            _applicableConfigs.Clear ();
        }

        /// <summary>
        /// The key is lowercased first, so "Foo" and "foo" name the same setting; a null key throws
        /// at ToLower.
        /// </summary>
        public static bool ContainsSetting (string setting)
        {
            string settingLower = setting.ToLower ();
            _applicableConfigs.TryGetValue (settingLower, out AConfig applicableConfig);
            return applicableConfig != null;
        }

        /// <summary>
        /// Returns the raw string of the winning layer, or null when no layer has the key. XML
        /// object entries return their inner XML text.
        /// </summary>
        public static string Get (string setting)
        {
            string settingLower = setting.ToLower ();
            _applicableConfigs.TryGetValue (settingLower, out AConfig applicableConfig);
            if (applicableConfig == null)
                return null;
            return applicableConfig.Value;
        }

        /// <summary>
        /// A blank or whitespace value returns the default before any parsing.
        /// </summary>
        public static bool Get (string setting, bool defaultValue)
        {
            string rawValue = Get (setting);
            if (string.IsNullOrWhiteSpace (rawValue))
                return defaultValue;

            try
            {
                return ConvertStringToBool (rawValue, defaultValue);
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Comparison is case-insensitive through ToLower. For example, "Yes" gives true, "0" gives
        /// false and "maybe" returns defaultValue.
        /// </summary>
        public static bool ConvertStringToBool (string boolString, bool defaultValue)
        {
            if (boolString == null)
                return defaultValue;

            string valueLower = boolString.ToLower ();
            if (valueLower == "true"
                || valueLower == "yes"
                || valueLower == "y"
                || valueLower == "1"
                || valueLower == "enable")
                return true;
            else if (valueLower == "false"
                     || valueLower == "no"
                     || valueLower == "n"
                     || valueLower == "0"
                     || valueLower == "disable")
                return false;
            else
                return defaultValue;
        }

        /// <summary>
        /// Any FormatException or OverflowException from Convert.ToInt32 is swallowed. For example,
        /// "12" gives 12, while "12.5" or "abc" gives defaultValue.
        /// </summary>
        public static int Get (string setting, int defaultValue)
        {
            string rawValue = Get (setting);
            if (string.IsNullOrWhiteSpace (rawValue))
                return defaultValue;

            try
            {
                return Convert.ToInt32 (rawValue);
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Negative text such as "-1" overflows UInt32, so it returns defaultValue.
        /// </summary>
        public static uint Get (string setting, uint defaultValue)
        {
            string rawValue = Get (setting);
            if (string.IsNullOrWhiteSpace (rawValue))
                return defaultValue;

            try
            {
                return Convert.ToUInt32 (rawValue);
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Convert.ToSingle uses the current culture, so the decimal separator it accepts follows
        /// the machine's culture settings.
        /// </summary>
        public static float Get (string setting, float defaultValue)
        {
            string rawValue = Get (setting);
            if (string.IsNullOrWhiteSpace (rawValue))
                return defaultValue;

            try
            {
                return Convert.ToSingle (rawValue);
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Unlike the typed overloads, an empty or whitespace value is returned as it is; only a
        /// missing key gives defaultValue.
        /// </summary>
        public static string Get (string setting, string defaultValue)
        {
            return Get (setting) ?? defaultValue;
        }

        /// <summary>
        /// Uses an "xml" ConfigObjectParser unless one is passed. A missing key or a failed
        /// TryParse both give defaultValue.
        /// </summary>
        public static T Get<T> (string setting, T defaultValue = default (T), ConfigObjectParser parser = null)
        {
            if (parser == null)
                parser = new ConfigObjectParser ("xml");

            string objString = Get (setting);
            if (objString == null)
                return defaultValue;

            if (parser.TryParse (objString, out T returnObj))
                return returnObj;

            return defaultValue;
        }

        /// <summary>
        /// The serialized text is stored as an XML object entry, so it is saved as the config
        /// element's inner XML rather than as a value attribute.
        /// </summary>
        public static bool Set<T> (string setting, T value, ConfigObjectParser parser = null)
        {
            if (parser == null)
                parser = new ConfigObjectParser ("xml");

            string asXml = parser.ToXml (setting, value); // lay this out in the same format as an object config entry
            return Set (setting, asXml, true);
        }

        /// <summary>
        /// Plain strings are stored as attribute-style entries.
        /// </summary>
        public static bool Set (string setting, string value)
        {
            return Set (setting, value, false);
        }

        /// <summary>
        /// Compares against the effective value, not the local one, so writing a value that already
        /// wins through another layer stores nothing and returns false. The isXmlObject flag goes
        /// into LocalConfig's third constructor parameter, which sets Overridable to its negation:
        /// a newly created object entry is not overridable, while a plain one is. An existing entry
        /// keeps its flags and only receives the new Value.
        /// </summary>
        private static bool Set (string setting, string value, bool isXmlObject)
        {
            string settingLower = setting.ToLower ();
            if (Get (settingLower) == value)
            {
                // No change, nothing to do
                return false;
            }

            if (_localConfigs.ContainsKey (settingLower))
            {
                _localConfigs[settingLower].Value = value;
            }
            else
            {
                _localConfigs[settingLower] = new LocalConfig (setting, value, isXmlObject);
            }

            if (!SuspendSaves)
            {
                SaveLocalConfigChanges ();
            }

            // Reapplies after the local layer changes, so the merged map and ConfigsApplied
            // subscribers see the new value.
            ApplyConfigs ();

            // This log line carries only the value's hash, not its text; a null value logs
            // "<hash=>".
            string valStr = $"<hash={value?.GetHashCode ()}>";
            string logMessage = " CONFIG UPDATED:   '" + setting + "' = '" + valStr + "'";
            // If the effective value differs after ApplyConfigs, another layer still wins over the
            // local entry, and the log adds the hash of the winning value.
            if (Get (setting) != value)
            {
                string overrideStr = $"<hash={Get (setting)?.GetHashCode ()}>";
                logMessage += $"   [But value is overriden to: '{overrideStr}']";
            }

            _log.Info (logMessage);

            return true;
        }

        /// <summary>
        /// Starts from the existing file, so entries not held in memory are kept; an unreadable
        /// file falls back to an empty AppSettings root. Each local entry updates the config
        /// element whose key matches case-insensitively, or is appended as a new config element.
        /// Only elements named config are matched, so a key stored in an add or lockedConfig
        /// element gets a separate config element appended.
        /// </summary>
        public static XmlDocument GetLocalSettingsXml ()
        {
            string fileStr = "<AppSettings></AppSettings>";
            try
            {
                fileStr = File.ReadAllText (GetLocalConfigFileName ());
            }
            catch (Exception)
            {
                _log.Warn ("failed to read config file - using a blank slate");
            }

            XmlDocument doc = new XmlDocument ();

            doc.LoadXml (fileStr);
            XmlNode appSettings = doc.SelectSingleNode ("/AppSettings");
            foreach (LocalConfig localConfig in _localConfigs.Values)
            {
                // The key is placed inside a single-quoted XPath literal, and both sides are
                // lowercased before they are compared.
                XmlNode existingRoot = doc.SelectSingleNode ("/AppSettings/config[translate(@key, 'ABCDEFGHIJKLMNOPQRSTUVWXYZ', 'abcdefghijklmnopqrstuvwxyz')='" + localConfig.Key.ToLower () + "']");

                if (existingRoot != null)
                {
                    // Object entries replace the element's content, while plain entries overwrite
                    // its existing value attribute.
                    if (localConfig.IsXmlObject)
                    {
                        existingRoot.InnerXml = localConfig.Value;
                    }
                    else
                    {
                        existingRoot.Attributes.GetNamedItem ("value").Value = localConfig.Value;
                    }
                }
                else
                {
                    XmlElement elem = doc.CreateElement ("config");
                    elem.SetAttribute ("key", localConfig.Key);
                    if (localConfig.IsXmlObject)
                    {
                        elem.InnerXml = localConfig.Value;
                    }
                    else
                    {
                        elem.SetAttribute ("value", localConfig.Value);
                    }

                    appSettings.AppendChild (elem);
                }
            }

            return doc;
        }

        /// <summary>
        /// Write failures are logged, not thrown, so a failed save leaves the in-memory values
        /// newer than the file.
        /// </summary>
        public static void SaveLocalConfigChanges ()
        {
            XmlDocument doc = GetLocalSettingsXml ();

            try
            {
                using (XmlTextWriter xtw = new XmlTextWriter (GetLocalConfigFileName (), Encoding.UTF8))
                {
                    xtw.Formatting = System.Xml.Formatting.Indented;
                    doc.Save (xtw);
                }
            }
            catch (Exception e)
            {
                _log.Error ("Failed to write to localSettings config", e);
            }

            try
            {
                // If the virtual program data directory exists, that is treated as a sign that
                // file writes were redirected. It is only logged, and any exception from the check
                // is ignored.
                if (Directory.Exists (FileSystem.VirtualProgDataDirectory))
                {
                    _log.Error ("Tried to save to localSettings file, but it appears we got redirected to VirtualStore.  Their settings wont be stored properly");
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Builds a '$'-separated group list. With account "acc", machine "PC1" and host type H,
        /// this gives "welrevan$acc$acc.PC1$acc.H", followed by "$" and the manual groups as they
        /// stand.
        /// </summary>
        public static string GenerateConfigGroups (IEnvironmentExt environmentExt)
        {
            string manualGroups = Get (SettingKeys.DeploymentManagerGroups, string.Empty);
            string account = Get (SettingKeys.ServerConnAccount);
            HostType hostType = environmentExt.GetHostType ();
            string machineName = System.Environment.MachineName;

            // Without an account, only the base group and the manual groups remain; for example,
            // manual groups "g1" give "welrevan$g1".
            var configGroupSb = new StringBuilder ("welrevan");
            if (!string.IsNullOrWhiteSpace (account))
            {
                // The host type is written through its enum ToString.
                configGroupSb.AppendFormat ("${0}${1}.{2}${3}.{4}", account, account, machineName, account, hostType);
            }

            if (!string.IsNullOrEmpty (manualGroups))
            {
                configGroupSb.Append ("$" + manualGroups);
            }

            return configGroupSb.ToString ();
        }
        
        /// <summary>
        /// Same scheme with a fixed "connector" suffix, for example
        /// "welrevan$acc$acc.PC1$acc.connector". The machine entry is skipped when the machine name
        /// is empty.
        /// </summary>
        public static string GenerateConfigGroupsForConnector(string machineName, string manualGroups)
        {
            string account = Get (SettingKeys.ServerConnAccount);

            var configGroupSb = new StringBuilder ("welrevan");
            if (!string.IsNullOrWhiteSpace (account))
            {
                configGroupSb.Append ("$").Append (account);
                if(!string.IsNullOrEmpty(machineName))
                {
                    configGroupSb.Append ("$").Append (account).Append (".").Append(machineName);
                }
                configGroupSb.Append ("$").Append (account).Append (".").Append("connector");
            }

            if (!string.IsNullOrEmpty (manualGroups))
            {
                configGroupSb.Append ("$" + manualGroups);
            }

            return configGroupSb.ToString ();
        }

        /// <summary>
        /// Replaces the whole command-line layer. JSON values that are not strings, such as numbers
        /// or booleans, become null through the as cast; for example, {"Foo":"1","Bar":2} stores
        /// foo="1" and bar=null. Two keys that differ only in case throw on Add.
        /// </summary>
        public static void LoadCommandLineArgs (string jsonString)
        {
            _commandLineConfigs.Clear (); // if multiple instances, we need to clear out command line args file new values each time
            if (!string.IsNullOrWhiteSpace (jsonString))
            {
                var jsonObj = JsonConvert.DeserializeObject<Dictionary<string, object>> (jsonString);
                foreach (var keyValueObj in jsonObj)
                {
                    var configAdd = new CommandLineConfig (keyValueObj.Key, keyValueObj.Value as string);
                    _commandLineConfigs.Add (keyValueObj.Key.ToLower (), configAdd);
                }
            }

            ApplyConfigs ();
        }

        /// <summary>
        /// Without xmlStr, it reads the local file and throws FileNotFoundException if the file is
        /// absent. The layer is cleared first, so a failure leaves the layer empty while the merged
        /// map stays unchanged until the next ApplyConfigs.
        /// </summary>
        public static void LoadLocalConfigs (string xmlStr = "")
        {
            _localConfigs.Clear ();

            var fullFilename = GetLocalConfigFileName ();
            if (string.IsNullOrWhiteSpace (xmlStr))
            {
                if (!File.Exists (fullFilename))
                    throw new FileNotFoundException (fullFilename);
                xmlStr = File.ReadAllText (fullFilename);
            }

            _log.Info ("localsettings.config file contents: " + xmlStr);
            var xmlDoc = new XmlDocument ();
            xmlDoc.LoadXml (xmlStr);

            // Only direct children of the root with one of the accepted names count; other
            // elements are ignored.
            var xmlEntryNodes = xmlDoc.SelectNodes ($"/AppSettings/*[{configNames}]");

            foreach (XmlNode xmlNode in xmlEntryNodes)
            {
                // The element name decides Overridable: config and add entries are overridable,
                // and every lockedConfig spelling is not. A missing key attribute leaves Key null,
                // so ToLower throws; a repeated key throws on Add.
                var configAdd = new LocalConfig (xmlNode);
                _localConfigs.Add (configAdd.Key.ToLower (), configAdd);
            }

            _log.Info ("loaded localsettings.config file");
            ApplyConfigs ();
        }

        /// <summary>
        /// Unlike the local loader, a missing debug file only returns. It skips ApplyConfigs, so
        /// debug values applied earlier stay in the merged map until another layer changes.
        /// </summary>
        public static void LoadDebugConfigs (string xmlStr = "")
        {
            _debugConfigs.Clear ();

            // The debug file name is the local file name with ".debug" appended, for example
            // localSettings.config.debug.
            var fullFilename = GetLocalConfigFileName () + ".debug";
            if (string.IsNullOrWhiteSpace (xmlStr))
            {
                if (!File.Exists (fullFilename))
                {
                    _log.Info ("No localsettings.config.DEBUG file available to load");
                    return;
                }
                xmlStr = File.ReadAllText (fullFilename);
            }

            _log.Info ("localsettings.config.DEBUG file contents: " + xmlStr);
            var xmlDoc = new XmlDocument ();
            xmlDoc.LoadXml (xmlStr);

            var xmlEntryNodes = xmlDoc.SelectNodes ($"/AppSettings/*[{configNames}]");

            foreach (XmlNode xmlNode in xmlEntryNodes)
            {
                var configAdd = new DebugConfig (xmlNode);
                var lowerKey = configAdd.Key.ToLower ();
                _debugConfigs.Add (lowerKey, configAdd);
            }

            ApplyConfigs ();
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException if the key was already set this way. The key is
        /// not lowercased, so Get finds the entry only when the key was given in lowercase.
        /// </summary>
        public static void SetSessionConfig (string key, AConfig value)
        {
            _sessionConfigs.Add (key, value);
            ApplyConfigs ();
        }

        /// <summary>
        /// A missing server file returns after clearing the layer and reapplying the others.
        /// </summary>
        public static void LoadServerConfigs (string xmlStr = "")
        {
            _serverConfigs.Clear ();

            if (string.IsNullOrWhiteSpace (xmlStr))
            {
                if (!File.Exists (GetServerConfigFileName ()))
                {
                    _log.Info ("No serversettings.config file available to load");
                    ApplyConfigs ();
                    return;
                }
                xmlStr = File.ReadAllText (GetServerConfigFileName ());
            }

            _log.Info ("serversettings.config file contents: " + xmlStr);

            var xmlDoc = new XmlDocument ();
            xmlDoc.LoadXml (xmlStr);

            var xmlEntryNodes = xmlDoc.SelectNodes ($"/AppSettings/*[{configNames}]");
            if (xmlEntryNodes == null)
                return;

            foreach (XmlNode xmlNode in xmlEntryNodes)
            {
                // Each server entry needs a group attribute, which ServerConfig reads when it is
                // built.
                var configAdd = new ServerConfig (xmlNode);
                _serverConfigs.Add (configAdd.Key.ToLower (), configAdd);
            }

            ApplyConfigs ();
        }

        /// <summary>
        /// Removes only the file; the loaded server layer stays applied until LoadServerConfigs
        /// runs again.
        /// </summary>
        public static void DeleteServerConfig ()
        {
            if (File.Exists (GetServerConfigFileName ()))
            {
                File.Delete (GetServerConfigFileName ());
            }
        }

        /// <summary>
        /// A null document deletes the server file. File.Delete does not throw for a missing file,
        /// so only access errors reach the catch. Save errors are logged, not thrown.
        /// </summary>
        public static void SaveServerSettings (XmlDocument serverSettingsXml)
        {
            if (serverSettingsXml == null)
            {
                _log.Info ("Null settings xml passed - attempting to delete serversettings.config file");
                try
                {
                    File.Delete (GetServerConfigFileName ());
                    _log.Info ("serversettings.config file deleted");
                }
                catch (Exception e)
                {
                    _log.Error ("serversettings.config file deletion failed", e);
                }

                return;
            }

            _log.Info ("saving serversettings.config file");

            try
            {
                using (XmlTextWriter xtw = new XmlTextWriter (GetServerConfigFileName (), Encoding.UTF8))
                {
                    xtw.Formatting = System.Xml.Formatting.Indented;
                    serverSettingsXml.Save (xtw);
                }
            }
            catch (Exception e)
            {
                _log.Error ("serversettings.config file saving failed", e);
            }
        }

        /// <summary>
        /// Strips one trailing slash so the request path has a single separator: "host/" becomes
        /// "host", and the request goes to "host/api/groups/&lt;groups&gt;". Network exceptions
        /// propagate to the caller, because the finally block only logs the elapsed time. A blank
        /// response gives null instead of a document.
        /// </summary>
        public static XmlDocument DownloadFromServer (string serverUrl, string configServerGroups, string clientName)
        {
            if (serverUrl.EndsWith ("/"))
            {
                serverUrl = serverUrl.Substring (0, serverUrl.Length - 1);
            }
            
            var sw = Stopwatch.StartNew ();
            string responseHTML = "";
            // Timeout comes from the Updater_Timeout setting and is 10000 when that setting is
            // missing or not an integer.
            int timeout = Get (SettingKeys.Updater_Timeout, 10000); // 10 seconds
            try
            {
                using (var webClient = new HttpWebClient ())
                {
                    webClient.Timeout = timeout;
                    webClient.Headers.Add ("machineName", System.Environment.MachineName);
                    webClient.Headers.Add ("username", System.Environment.UserName);
                    webClient.Headers.Add ("clientVersion", Assembly.GetExecutingAssembly ().GetName ().Version.ToString ());
                    webClient.Headers.Add ("clientName", clientName);
                    responseHTML = webClient.DownloadString ($"{serverUrl}/api/groups/{configServerGroups}");
                }
            }
            finally
            {
                _log.Info ($"Deployment manager download config settings took {sw.ElapsedMilliseconds}. Timeout was {timeout}");
            }

            if (string.IsNullOrWhiteSpace (responseHTML))
                return null;

            return ConvertJsonToXml (responseHTML, serverUrl, configServerGroups);
        }

        /// <summary>
        /// Merges into the FD client layer without clearing it, so keys from earlier calls stay.
        /// Keys are lowercased, and a repeated key overwrites the earlier value.
        /// </summary>
        public static void SetFDClientConfigs (Dictionary<string, string> configsFromClient)
        {
            foreach (var config in configsFromClient)
            {
                _fdClientConfigs[config.Key.ToLower ()] = new FdClientConfig (config.Key, config.Value);
            }
            ApplyConfigs ();
        }

        /// <summary>
        /// Returns the live merged dictionary, not a copy. Every ApplyConfigs clears and refills
        /// it, so callers holding it see later changes.
        /// </summary>
        public static Dictionary<string, AConfig> GetApplicableConfigs ()
        {
            return _applicableConfigs;
        }

        /// <summary>
        /// Local entries get no tag. Other sources are tagged by their runtime type, and server
        /// entries also show their group.
        /// </summary>
        public static void LogCurrentConfigs ()
        {
            var sb = new StringBuilder ();
            sb.AppendLine ("CURRENT CONFIG SETTINGS");
            foreach (var keyValuePair in _applicableConfigs)
            {
                string fdClientStr = keyValuePair.Value is FdClientConfig ? "   [FROM FD CLIENT]" : "";
                string debugStr = keyValuePair.Value is DebugConfig ? "   [DEBUG]" : "";
                string commandLineStr = keyValuePair.Value is CommandLineConfig ? "   [COMMAND LINE]" : "";
                string serverStr = keyValuePair.Value is ServerConfig ? "   [FROM CONFIG GROUP: '" + (keyValuePair.Value as ServerConfig).Group + "']" : "";

                sb.AppendLine ("   '" + keyValuePair.Key + "' = '" + keyValuePair.Value.Value + "' " + fdClientStr + debugStr + commandLineStr + serverStr);
            }
            _log.Info (sb.ToString ());
        }

        /// <summary>
        /// Builds the JSON by hand: each key maps to "value:::[source]", with backslashes and
        /// quotes escaped in the values. When a non-local layer wins but a local entry exists, the
        /// local value is added to the source; for example, local "1" overridden by server "2"
        /// gives "2:::[serverConfig,localSettingsValue=1]".
        /// </summary>
        public static string GetCurrentConfigsJson ()
        {
            var sb = new StringBuilder ();
            sb.Append ("{");

            var lastKvp = _applicableConfigs.LastOrDefault ();
            foreach (var keyValuePair in _applicableConfigs)
            {
                // The config classes are sealed and distinct, so at most one type test matches;
                // any other type, including session entries of other types, stays "localSettings".
                string source = "localSettings";
                source = keyValuePair.Value is CommandLineConfig ? "commandLine" : source;
                source = keyValuePair.Value is ServerConfig ? "serverConfig" : source;
                source = keyValuePair.Value is FdClientConfig ? "fdClientConfig" : source;
                source = keyValuePair.Value is DebugConfig ? "debugConfig" : source;

                if (!source.Contains("localSettings") && _localConfigs.ContainsKey(keyValuePair.Key))
                {
                    var localConfigVal = _localConfigs[keyValuePair.Key].Value?.Replace ("\\", "\\\\").Replace ("\"", "\\\"");
                    source = source + ",localSettingsValue=" + localConfigVal;
                }

                var key = keyValuePair.Key;
                var value = keyValuePair.Value.Value?.Replace ("\\", "\\\\").Replace ("\"", "\\\"");
                sb.Append ("\"" + key + "\":\"" + value + ":::[" + source + "]\"");

                // Commas go between entries by comparing each key with the last one, so no
                // trailing comma is written.
                if (!keyValuePair.Key.Equals (lastKvp.Key))
                {
                    sb.Append (",");
                }
            }

            sb.Append ("}");
            return sb.ToString ();
        }

        /// <summary>
        /// Rebuilds the merged map from scratch in precedence order: local, command line, server,
        /// FD client, debug, session, with later layers overwriting earlier ones. Command-line and
        /// server values skip keys whose current entry is a non-overridable LocalConfig. Because
        /// that check casts to LocalConfig, a server value also replaces a command-line value.
        /// Example: local "a" in a config element, command line "b" and server "c" give "c"; in a
        /// lockedConfig element the result stays "a" unless the FD client, debug or session layer
        /// sets the key.
        /// </summary>
        private static void ApplyConfigs ()
        {
            _applicableConfigs.Clear ();

            foreach (var keyValuePair in _localConfigs)
            {
                _applicableConfigs.Add (keyValuePair.Key, keyValuePair.Value);
            }

            foreach (var keyValuePair in _commandLineConfigs)
            {
                var existingConfig = ContainsSetting (keyValuePair.Key) ? _applicableConfigs[keyValuePair.Key] as LocalConfig : null;

                if (existingConfig == null || existingConfig.Overridable)
                {
                    _applicableConfigs[keyValuePair.Key] = keyValuePair.Value;
                }
            }

            foreach (var keyValuePair in _serverConfigs)
            {
                var existingConfig = ContainsSetting (keyValuePair.Key) ? _applicableConfigs[keyValuePair.Key] as LocalConfig : null;

                if (existingConfig == null || existingConfig.Overridable)
                {
                    _applicableConfigs[keyValuePair.Key] = keyValuePair.Value;
                }
            }

            // FD client, debug and session values ignore locks and always replace earlier entries.
            foreach (var keyValuePair in _fdClientConfigs)
            {
                _applicableConfigs[keyValuePair.Key] = keyValuePair.Value;
            }

            foreach (var keyValuePair in _debugConfigs)
            {
                _applicableConfigs[keyValuePair.Key] = keyValuePair.Value;
            }

            foreach (var keyValuePair in _sessionConfigs)
            {
                _applicableConfigs[keyValuePair.Key] = keyValuePair.Value;
            }

            ConfigsApplied?.Invoke (null, null);
        }
    }
}
