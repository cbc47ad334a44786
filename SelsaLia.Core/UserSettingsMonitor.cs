using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ApplicationControl.Core;
using ApplicationControl.Core.DataSets;
using ApplicationInterfaceLib.Core;
using ApplicationInterfaceLib.Core.DataSets;
using ApplicationInterfaceLib.Core.Macros;
using Interop.AnyModalCaptureCLR;
using log4net;
using ResourceManagement;
using SelsaLia.Core.ButtonMapping;
using SelsaLia.Core.Dictionary;
using SelsaLia.Core.Macros;
using SelsaLia.Core.Settings;

namespace SelsaLia.Core
{
    /// <summary>
    /// Watches the signed-in user's settings: raises ChangeDetected whenever
    /// CommonResourceProvider publishes other settings (sign-in, sign-out, a re-fetch) or the
    /// current settings are saved, and reads the words and data sets out of the current settings.
    /// </summary>
    public class UserSettingsMonitor : ICommonResourceSubscriber
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly UserSessionDetails _sessionDetails;
        private readonly ITextConversion _textConversion;
        private IUserSettings _settings;

        public event EventHandler ChangeDetected;

        public CommonResources DesiredResources => CommonResources.UserSettings;

        /// <summary>
        /// With subscribe false the monitor does not follow the published settings until
        /// something subscribes it to CommonResourceProvider.
        /// </summary>
        public UserSettingsMonitor(UserSessionDetails sessionDetails, ITextConversion textConversion, bool subscribe)
        {
            _sessionDetails = sessionDetails;
            _textConversion = textConversion;

            if (subscribe)
            {
                CommonResourceProvider.Instance.Subscribe(this);
                UserSettingsSaverAsync.GetSingleton().SettingsSaved += OnSettingsSaved;
            }
        }

        /// <summary>
        /// A saved change of the current settings is seen at once, as published settings are.
        /// </summary>
        private void OnSettingsSaved(IUserSettings settings)
        {
            if (settings == null || settings != _settings)
            {
                return;
            }

            _log.Info($"settings saved speakerId={settings.speakerId}");
            try
            {
                ChangeDetected?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                _log.Error("a reader of the saved settings failed", ex);
            }
        }

        /// <summary>
        /// The words of the current settings; empty when nobody is signed in.
        /// </summary>
        public List<DDUserWord> GetWords()
        {
            IUserWord[] words = _settings?.words;
            return words == null ? new List<DDUserWord>() : words.Select(w => new DDUserWord(w)).ToList();
        }

        /// <summary>
        /// The data sets (lists) stored in the current settings; empty when there are none.
        /// </summary>
        public List<DataSet> GetDataSets()
        {
            IUserSettings settings = _settings;
            if (settings == null || !settings.hasProperty(UserSettingsConstants.ListsJsonSerialization))
            {
                return new List<DataSet>();
            }

            return DataSetDeSerialization.DeSerialize(settings.getProperty(UserSettingsConstants.ListsJsonSerialization));
        }

        /// <summary>
        /// The command groups (macros) stored in the current settings; empty when there are none.
        /// </summary>
        public List<MacroGroup> GetMacros()
        {
            IUserSettings settings = _settings;
            if (settings == null || !settings.hasProperty(UserSettingsConstants.CoreMacrosJsonSerialization))
            {
                return new List<MacroGroup>();
            }

            return MacroGroupDeSerialization.DeSerialize(settings.getProperty(UserSettingsConstants.CoreMacrosJsonSerialization), _textConversion);
        }

        /// <summary>
        /// The button mappings stored in the current settings; empty when there are none.
        /// </summary>
        public List<Mapping> GetMappings()
        {
            IUserSettings settings = _settings;
            if (settings == null || !settings.hasProperty(UserSettingsConstants.ShortcutMappings))
            {
                return new List<Mapping>();
            }

            return MappingSerializer.Deserialize(settings.getProperty(UserSettingsConstants.ShortcutMappings));
        }

        /// <summary>
        /// The current choice of each FdSetting, read from the user settings key it is stored
        /// under; a setting that is not stored (or nobody signed in) has a choice with a null Value.
        /// </summary>
        public Dictionary<FdSetting, SettingChoice> GetSettings()
        {
            IUserSettings settings = _settings;
            var choices = new Dictionary<FdSetting, SettingChoice>();
            foreach (FdSetting setting in Enum.GetValues(typeof(FdSetting)))
            {
                string key = SettingKeys[setting];
                string value = settings != null && settings.hasProperty(key) ? settings.getProperty(key) : null;
                choices[setting] = new SettingChoice { Display = value, Value = value };
            }

            return choices;
        }

        /// <summary>
        /// Both settings say whether window positions follow the user across computers ("global").
        /// </summary>
        private static readonly Dictionary<FdSetting, string> SettingKeys = new Dictionary<FdSetting, string>
        {
            { FdSetting.WindowLocation, UserSettingsConstants.WinPositionsAcrossComputers },
            { FdSetting.UserType, UserSettingsConstants.WinPositionsAcrossComputers },
        };

        void ICommonResourceSubscriber.UpdateCommonResources(CommonResourcesBundle bundle)
        {
            if (bundle.UserSettings == _settings)
            {
                return;
            }

            _settings = bundle.UserSettings;
            _log.Info($"settings changed speakerId={_settings?.speakerId} version={_settings?.version}");
            ChangeDetected?.Invoke(this, EventArgs.Empty);
        }
    }
}
