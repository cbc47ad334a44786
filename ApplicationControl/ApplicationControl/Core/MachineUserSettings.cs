/*
 * Keeps per-machine user settings as string key/value pairs in two static dictionaries: one
 * mirrored to WindowsUserSettings.xml in the user data directory, and one mirrored to the roaming
 * "DD.RoamingWindowsUserSettings" user-settings property. The typed Get/Set overloads convert
 * points, ints and bools to and from strings. Setters write to both dictionaries. Getters read the
 * roaming copy only for roamable keys when roaming is enabled, and otherwise read the file copy.
 * LoadFromFile fills the file dictionary and then merges and deletes legacy files, while
 * LoadFromUserSettings sets the roaming flag and fills the roaming dictionary. Save writes the
 * file and, when roaming is on and user settings are supplied, stores the roaming XML as a
 * property.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using Configuration.Core;
using Interop.AnyModalCaptureCLR;
using log4net;

namespace ApplicationControl.Core
{
    public class MachineUserSettings
    {
        private static readonly ILog _log = log4net.LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Settings persisted in the local XML file. They are replaced wholesale by LoadFromFile,
        /// updated by SetProp and by legacy import, and filtered per user by ResetUser.
        /// </summary>
        private static Dictionary<string, string> _configFromFile = new Dictionary<string, string>();
        /// <summary>
        /// Roaming copy of the settings. It is replaced only when the user-settings property exists
        /// and parses, and ResetUser clears it entirely.
        /// </summary>
        private static Dictionary<string, string> _configFromServer = new Dictionary<string, string>();


        /// <summary>
        /// Stays false until LoadFromUserSettings runs, and gates both the roaming branch of Save
        /// and roaming reads in GetProp and Contains.
        /// </summary>
        private static bool _roamingEnabled = false;

        public static String GetFileName()
        {
            return Path.Combine(FileSystem.UserDataDirectory, "WindowsUserSettings.xml");
        }

        /// <summary>
        /// The local file is written first, and any exception is only logged as a warning, so a
        /// failed file save also skips the roaming save that follows it.
        /// </summary>
        public static void Save(IUserManager userManager = null, IUserSettings userSettings = null)
        {
            try
            {
                GenerateXml(_configFromFile).Save(GetFileName());

                if (_roamingEnabled && userSettings != null)
                {
                    var config = GenerateXml(_configFromServer);
                    userSettings.setProperty("DD.RoamingWindowsUserSettings", config.OuterXml);

                    if (userManager != null)
                    {
                        // Without a user manager the roaming XML is set on userSettings but not
                        // pushed anywhere from here.
                        userManager.saveUserSettingsWithClientInfo(userSettings, new Profile.ClientInfo(null).ToJsonString());
                    }

                    _log.Info("saved RoamingWindowsUserSettings to UserSettings");
                }

                _log.Info("saved WindowsUserSettings.xml file");
            }
            catch (Exception ex)
            {
                _log.Warn(String.Format("Could not save WindowsUserSettings.xml file, {0}", ex));
            }
        }

        public static void LoadFromFile(bool isRemoteSession)
        {
            // Replaces the whole dictionary, so a missing or unreadable file discards earlier
            // values. Legacy import runs afterwards, so legacy values override values read from
            // the file.
            _configFromFile = LoadFromFile(GetFileName());

            ImportLegacyFiles(isRemoteSession);
        }

        /// <summary>
        /// When a non-blank XML string is passed, it is parsed instead of the file and also
        /// installed as _configFromFile; a plain file read only returns the result. The try covers
        /// only file reading: a read error returns an empty dictionary, but parse errors from
        /// ReadXmlDoc propagate to the caller.
        /// </summary>
        public static Dictionary<string, string> LoadFromFile(string fileName, string xmlStringForUnitTests = "")
        {
            var xmlStr = xmlStringForUnitTests;

            try
            {
                if (string.IsNullOrWhiteSpace(xmlStringForUnitTests))
                {
                    if (!File.Exists(fileName))
                    {
                        throw new FileNotFoundException(fileName);
                    }

                    xmlStr = File.ReadAllText(fileName);
                }
            }
            catch (Exception ex)
            {
                _log.Error("Exception occured when reading file: " + fileName, ex);
                return new Dictionary<string, string>();
            }

            var settings = ReadXmlDoc(xmlStr);

            if (!string.IsNullOrWhiteSpace(xmlStringForUnitTests))
            {
                _configFromFile = settings;
            }

            _log.Info("loaded WindowsUserSettings.xml file");
            return settings;
        }

        /// <summary>
        /// The flag is set even when the property is absent or fails to parse; in those cases
        /// _configFromServer keeps its previous contents.
        /// </summary>
        public static void LoadFromUserSettings(IUserSettings userSettings, bool roamingEnabled)
        {
            _roamingEnabled = roamingEnabled;

            try
            {
                if (!userSettings.hasProperty("DD.RoamingWindowsUserSettings"))
                {
                    return;
                }

                _configFromServer = ReadXmlDoc(userSettings.getProperty("DD.RoamingWindowsUserSettings"));
            }
            catch (Exception ex)
            {
                _log.Warn("Failed to load RoamingWindowUserSettings from amcc UserSettings", ex);
            }
        }

        public static void ResetUser(string username, IUserManager userManager,
            IUserSettings userSettings, UserSessionDetails sessionDetails)
        {
            // The roaming copy is cleared completely, not filtered by user name.
            _configFromServer.Clear();

            // Per-user keys are written as "{loginName}_...", so the prefix ends with the underscore
            // and other users whose names start with the same text keep their keys.
            _configFromFile.Keys
                .Where(k => k.StartsWith(username + "_"))
                .ToList()
                .ForEach(key => _configFromFile.Remove(key));

            // Writes the file directly instead of calling Save, so the roaming property is never
            // regenerated here; it is set to null below instead.
            GenerateXml(_configFromFile).Save(GetFileName());
            
            if (userSettings != null)
            {
                userSettings.setProperty("DD.RoamingWindowsUserSettings", null);

                // userManager must be non-null whenever userSettings is supplied.
                userManager.AsyncSaveSettings(userSettings, sessionDetails);
            }
        }

        /// <summary>
        /// Builds the shape ReadXmlDoc expects. For example, {"A":"1"} becomes
        /// &lt;configuration&gt;&lt;add key="A" value="1"/&gt;&lt;/configuration&gt;.
        /// </summary>
        private static XmlDocument GenerateXml(Dictionary<string, string> config)
        {
            var doc = new XmlDocument();
            XmlNode root = doc.CreateElement("configuration");
            doc.AppendChild(root);

            foreach (string key in config.Keys)
            {
                XmlElement e = doc.CreateElement("add");

                e.SetAttribute("key", key);
                e.SetAttribute("value", config[key]);

                root.AppendChild(e);
            }

            return doc;
        }

        private static Dictionary<string, string> ReadXmlDoc(string xml)
        {
            var doc = new XmlDocument();
            // With no resolver, external entities and DTDs referenced by the XML are not fetched
            // during parsing.
            doc.XmlResolver = null;
            doc.LoadXml(xml);

            // LoadXml already throws on malformed or empty input, and this check also rejects any
            // root other than configuration.
            if (doc.DocumentElement == null || doc.DocumentElement.Name != "configuration")
            {
                _log.Info("corrupt file content : " + doc.InnerXml);
                throw new Exception("corrupt config file");
            }

            var config = new Dictionary<string, string>();

            for (XmlNode node = doc.DocumentElement.FirstChild; node != null; node = node.NextSibling)
            {
                if (node.NodeType == XmlNodeType.Comment)
                {
                    continue;
                }

                // Elements other than add are only logged; the following step still reads their
                // key and value attributes.
                if (node.Name != "add")
                {
                    _log.Info("element name is not add..hence ignoring");
                }

                // Non-element nodes such as text have null Attributes and are skipped. A missing
                // key or value attribute makes .Value throw, and a repeated key makes Add throw.
                if (node.Attributes != null)
                {
                    config.Add(node.Attributes["key"].Value, node.Attributes["value"].Value);
                }
            }

            return config;
        }

        /// <summary>
        /// Any lookup or parse failure returns defaultValue, unlike the int and bool overloads,
        /// which let parse exceptions escape.
        /// </summary>
        public static Point Get(String key, Point defaultValue, bool isRoamable = false)
        {
            try
            {
                String res = GetProp(key, isRoamable);
                if (res == null)
                {
                    return defaultValue;
                }

                return PointFromString(res);
            }
            catch
            {
                return defaultValue;
            }
        }

        public static void Set(String key, Point newValue)
        {
            // Stored as "X, Y"; for example, Point(10, 20) is saved as "10, 20".
            SetProp(key, PointToString(newValue));
        }

        public static int Get(String key, int defaultValue, bool isRoamable = false)
        {
            string strVal = GetProp(key, isRoamable);
            if (strVal == null)
                return defaultValue;

            return Int32.Parse(strVal);
        }

        public static void Set(String key, int newValue)
        {
            SetProp(key, newValue.ToString());
        }

        public static bool Get(String key, bool defaultValue, bool isRoamable = false)
        {
            string strVal = GetProp(key, isRoamable);
            if (strVal == null)
            {
                return defaultValue;
            }

            // Convert.ToBoolean accepts "True" or "False" in any case, and any other text throws
            // FormatException.
            return Convert.ToBoolean(strVal);
        }

        public static void Set(String key, bool newValue)
        {
            SetProp(key, newValue.ToString());
        }

        public static string Get(String key, string defaultValue, bool isRoamable = false)
        {
            return GetProp(key, isRoamable) ?? defaultValue;
        }

        public static void Set(String key, string newValue)
        {
            SetProp(key, newValue);
        }

        private static void SetProp(string key, string newValue)
        {
            // Both copies are written regardless of the roaming flag, so a later Save can push an
            // up-to-date roaming copy.
            _configFromFile[key] = newValue;
            _configFromServer[key] = newValue;
        }

        /// <summary>
        /// Example: with key "X" holding "1" in the file copy and "2" in the roaming copy, Get("X",
        /// 0, true) returns 2 when roaming is enabled and 1 otherwise. A key absent from both
        /// returns null, which the typed getters turn into the default.
        /// </summary>
        private static string GetProp(String key, bool isRoamable)
        {
            // if the value should be taken from the cloud
            if (isRoamable && _roamingEnabled && _configFromServer.ContainsKey(key))
            {
                return _configFromServer[key];
            }

            // if the value should be taken from local file or cached cloud load
            if (!_configFromFile.ContainsKey(key))
            {
                return null;
            }
            
            return _configFromFile[key];
        }

        /// <summary>
        /// Uses the same precedence as GetProp. The catch turns an exception, such as the one
        /// Dictionary throws for a null key, into a logged false.
        /// </summary>
        public static bool Contains(String key, bool isRoamable = false)
        {
            try
            {
                if (isRoamable && _roamingEnabled && _configFromServer.ContainsKey(key))
                {
                    return true;
                }

                if (_configFromFile.ContainsKey(key))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                _log.Error("Contains(" + key + ") failed", ex);
            }
            return false;
        }

        private static string PointToString(Point p)
        {
            return p.X.ToString() + ", " + p.Y.ToString();
        }

        private static Point PointFromString(string s)
        {
            // Splits at the first comma and trims both halves, so "10, 20" gives 10 and 20. Input
            // with no comma throws, which Get(Point) turns into the default value.
            int i = s.IndexOf(',');
            if (i == -1)
            {
                throw new Exception("expected ','");
            }
            return new Point(Int32.Parse(s.Substring(0, i).Trim()), Int32.Parse(s.Substring(i + 1).Trim()));
        }

        #region Back Compatibility

        /// <summary>
        /// Import, Merge and Delete legacy settings file: AutoLogin.xml, LocalSettings.xml, recogModes.data for back compatibility
        /// Do NOT rename or move current settings file: WindowsUserSettings.xml location,
        /// in order to keep back compatibility
        /// </summary>
        public static void ImportLegacyFiles(bool isRemoteSession)
        {
            // Perform all file system operations in here
            string sBase = FileSystem.UserDataDirectory;
            var autoLoginFile = Path.Combine(sBase, "AutoLogin.xml");
            var localSettingsFile = Path.Combine(sBase, "LocalSettings.xml");

            // Files are merged in this order, so for the same key LocalSettings overrides
            // AutoLogin and recogModes overrides both.
            CopySettingsFromLegacyFile(autoLoginFile);
            CopySettingsFromLegacyFile(localSettingsFile);

            string recogModesFile;
            sBase = FileSystem.ProgramDataDirectory;
            recogModesFile = Path.Combine(sBase + "recogModes.data");
            // In a remote session recogModes.data is taken from the user data directory instead of
            // the program data directory.
            if (isRemoteSession)
            {
                sBase = FileSystem.UserDataDirectory;
                recogModesFile = Path.Combine(sBase + "recogModes.data");
            }

            CopySettingsFromLegacyFile(recogModesFile);
        }

        /// <summary>
        /// LoadFromFile(fileName) is called without a test string, so it returns the legacy
        /// settings without touching _configFromFile. Each imported file triggers its own
        /// local-only Save.
        /// </summary>
        private static void CopySettingsFromLegacyFile(string fileName)
        {
            try
            {
                if (!File.Exists(fileName))
                {
                    return;
                }

                var legacy = LoadFromFile(fileName);

                foreach (var k in legacy.Keys)
                {
                    // Legacy values overwrite existing keys, and new keys are added.
                    if (_configFromFile.ContainsKey(k)) _configFromFile[k] = legacy[k];
                    else _configFromFile.Add(k, legacy[k]);
                }

                // Reached only after a successful parse and merge; if any earlier step throws, the
                // legacy file stays in place and is tried again on the next load.
                File.Delete(fileName);
                _log.Info($"settings from file : {fileName} have been merged and deleted");

                Save(null, null);
            }
            catch (Exception exception)
            {
                _log.Error($"Exception when reading {fileName} : {exception}");
            }
        }

        #endregion Back Compatibility
    }
}
