/*
 * Key strings for user settings, gathered as constants so readers and writers share one spelling.
 * Most carry the DD. prefix, but the number-format keys, AbbreviationGroup::measurements and
 * WinPositionsAcrossComputers do not. Several member names differ from their strings, so search by
 * the string when tracing a setting.
 */
namespace ApplicationControl.Core
{
    public static class UserSettingsConstants
    {
        public const string InitialUserSetupComplete = "DD.initialSetupComplete";
        public const string InitialUserSetupReminderCount = "DD.initialSetupReminderCount";
        public const string InitialUserSetupShowReminder = "DD.initialSetupShowReminder";
        /// <summary>
        /// Member name and string differ: the key is DD.MikeWizardComplete.
        /// </summary>
        public const string IsDeviceAudioCalibrated = "DD.MikeWizardComplete";
        public const string RecordingStrategy = "DD.RecordingStrategy";
        /// <summary>
        /// The three hot-key entries end in _int, unlike the other keys, and that suffix is part of
        /// the key.
        /// </summary>
        public const string StartRecordingHotKey = "DD.StartRecordingHotKey_int";
        public const string StartRecordingCommandsHotKey = "DD.StartRecordingCommandsHotKey_int";
        public const string StartRecordingDictationHotKey = "DD.StartRecordingDictationHotKey_int";
        /// <summary>
        /// HotKeyRecordingModeKey and SpeechMikeRecordingModeKey include Key in the member name but
        /// not in the string.
        /// </summary>
        public const string HotKeyRecordingModeKey = "DD.HotKeyRecordingMode";
        public const string SpeechMikeRecordingModeKey = "DD.SpeechMikeRecordingMode";
        public const string SpeechMikeButtonRecordDictation = "DD.SpeechMikeButtonRecordDictation";
        public const string SpeechMikeButtonRecordCommand = "DD.SpeechMikeButtonRecordCommand";
        public const string SpeechMikeButtonRecord = "DD.SpeechMikeButtonRecord";
        public const string MikePlaySound = "DD.MikePlaySound";
        public const string LastPairedMobileDate = "DD.LastPairedMobileDate";
        public const string PairedMobileCounter = "DD.PairedMobileCounter";
        public const string AutomaticallySleep = "DD.AutomaticallySleep";
        public const string AutomaticallyLogout = "DD.AutomaticallyLogout";
        public const string IsDeleted = "DD.IsDeleted";
        public const string IsAdmin = "DD.IsAdmin";
        public const string AppHandlersJson = "DD.ApplicationHandlersJson";
        public const string DomainName = "DD.domainName";
        public const string SpecialtyId = "DD.SpecialtyId";
        public const string SpecialtyAvailabilities = "DD.SpecialtyAvailabilities";
        public const string EnrollmentProgress = "DD.enrollmentProgress";
        public const string EnrollmentDictationPage = "DD.enrollmentPage";

        /// <summary>
        /// The two JSON-serialization keys are named MacroGroups and MacroLists in their strings,
        /// not CoreMacros and Lists.
        /// </summary>
        public const string CoreMacrosJsonSerialization = "DD.MacroGroups.Json";
        public const string ListsJsonSerialization = "DD.MacroLists.Json";
        /// <summary>
        /// Legacy entries sit beside their replacements; PreferredAudioDevices2 maps to the V2
        /// string, a separate key from LegacyPreferredAudioDevices.
        /// </summary>
        public const string LegacyRecordingDevice = "DD.RecordingDevice";
        public const string LegacyPlaybackDevice = "DD.PlaybackDevice";
        public const string LegacyPreferredAudioDevices = "DD.PreferredAudioDevices";
        public const string PreferredAudioDevices2 = "DD.PreferredAudioDevicesV2";
        public const string DynamicGainAdjustment = "DD.DynamicGainAdjustment";
        public const string WhatCanISay = "DD.showWhatCanISay";
        public const string ShortcutMappings = "DD.Shortcuts";
        public const string LegacyLinks = "DD.LegacyLinks";
        public const string HiddenWords = "DD.HiddenWords";
        public const string HiddenRules = "DD.HiddenRules";
        /// <summary>
        /// The eight format entries use bare camel-case strings with no DD. prefix.
        /// </summary>
        public const string TimeFormat = "timeFormat";
        public const string DateFormat = "dateFormat";
        public const string RangeFormat = "rangeFormat";
        public const string OrdinalFormat = "ordinalFormat";
        public const string SmallNumberFormat = "smallNumberFormat";
        public const string InitialNumberFormat = "initialNumberFormat";
        public const string PercentFormat = "percentFormat";
        public const string TemperatureFormat = "temperatureFormat";
        /// <summary>
        /// The double colon is part of the key string.
        /// </summary>
        public const string AbbreviationGroupMeasurements = "AbbreviationGroup::measurements";
        /// <summary>
        /// The STT entries share the DD.STT. prefix.
        /// </summary>
        public const string SttSkipConfirmNoPatientInfo = "DD.STT.skipConfirmNoPatientInfo";
        public const string SttDictateAgain = "DD.STT.dictateAgain";
        public const string SttAccessCode = "DD.STT.accessCode";
        public const string SttLocation = "DD.STT.location";       
        public const string SttWorktype = "DD.STT.worktype";

        public const string AccountSettingsEverSaved = "DD.AccountSettingsEverSaved";
        /// <summary>
        /// Key casing varies (speechboxOpacity, SpeechBoxFontSize, activityLogOpacity), so copy
        /// strings exactly rather than rebuilding them from member names.
        /// </summary>
        public const string SpeechBoxOpacity = "DD.speechboxOpacity";
        public const string SpeechBoxFontSize = "DD.SpeechBoxFontSize";
        public const string ActivityLogOpacity = "DD.activityLogOpacity";
        public const string UserHasManuallyRemovedPillFromSidebar = "DD.UserHasManuallyRemovedPillFromSidebar";
        public const string RoamingWindowsUserSettings = "DD.RoamingWindowsUserSettings";
        /// <summary>
        /// The member says NumNewLinesAfterParagraph but the string says
        /// EnterKeyPressesPerNewParagraph; likewise the string for NumSpacesAfterListItem omits
        /// Num.
        /// </summary>
        public const string NumNewLinesAfterParagraph = "DD.EnterKeyPressesPerNewParagraph";
        public const string NumSpacesAfterListItem = "DD.SpacesAfterListItem";
        public const string LMFTDirectories = "DD.LMFTDirectories";
        public const string UploadLogFiles = "DD.UploadLogFiles";
        /// <summary>
        /// The string adds Max: DD.MaxNumberOfLogFilesToUpload.
        /// </summary>
        public const string NumberOfLogFilesToUpload = "DD.MaxNumberOfLogFilesToUpload";

        // Keep track of what the most recent default recognizer channel was between runs 
        // so that we can include channel-configurable information in the JSON payload
        // for posttranscription in the nohands pipeline from another client (end user or FDSC).
        public const string RecognizerDefaultChannel = "DD.RecognizerDefaultChannel";

        // Speech recognizer configuration
        public const string AutoCapExistingTextAfterPeriod = "DD.AutoCapExistingTextAfterPeriod";
        public const string AutoLowercaseTextPreviouslyAtBeginOfSentence = "DD.AutoLowercaseTextPreviouslyAtBeginOfSentence";

        /// <summary>
        /// Unprefixed string, equal to the member name.
        /// </summary>
        public const string WinPositionsAcrossComputers = "WinPositionsAcrossComputers";

        public const string LeadingAudioPadding = "DD.LeadingAudioPadding";
        /// <summary>
        /// Unlike NumSpacesAfterListItem, this key keeps the member name in its string.
        /// </summary>
        public const string SpacesAfterSentence = "DD.SpacesAfterSentence";
    }
}
