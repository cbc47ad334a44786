/*
 * Holds configuration key names as static readonly string fields grouped under comment headings,
 * so callers name a setting by field instead of retyping its literal. The string, not the field
 * name, is the key: most pairs match, but some differ in wording, case or prefix, and two fields
 * hold the same text. Dotted values such as "Updater.Timeout.ms" carry a group inside the key,
 * while other groups use flat names. No types, defaults or values live here; a unit appears only
 * in the key text, if at all. Being readonly rather than const, the fields cannot serve as switch
 * case labels or attribute arguments.
 */
namespace DesktopDictation.Config
{
    /// <summary>
    /// Every shown member is static, so fields are read through the type name, as
    /// SettingKeys.AutoLogin, without creating an instance; the class itself is not marked static.
    /// </summary>
    public class SettingKeys
    {
        // Common global settings
        public static readonly string RunningInPortableMode = "RunningInPortableMode";
        /// <summary>
        /// This key and the groups key after it are flat names despite the shared word; neither
        /// sits under a dotted "DeploymentManager." prefix.
        /// </summary>
        public static readonly string DeploymentManagerUrl = "DeploymentManagerUrl";
        public static readonly string DeploymentManagerGroups = "DeploymentManagerGroups";

        //Product name/id values are usually obtained through the product details
        public static readonly string ProductName = "ProductName";

        // Updater settings
        public static readonly string Updater_DisableFluencyUpdate = "Updater.DisableFluencyUpdate";
        /// <summary>
        /// Updater keys put "Updater." inside the key text, while field names swap the dot for an
        /// underscore; the lower-case first letter after the dot, as in "Updater.logFile", is part
        /// of the key.
        /// </summary>
        public static readonly string Updater_logFile = "Updater.logFile";
        public static readonly string Updater_procdumpArgs = "Updater.procdumpArgs";
        public static readonly string Updater_LastVersionUsed = "Updater.LastVersionUsed";
        public static readonly string Updater_LastVersionSpecifiedByServer = "Updater.LastVersionSpecifiedByServer";
        //milliseconds
        public static readonly string Updater_Timeout = "Updater.Timeout.ms";

        //debug settings
        public static readonly string EnableDebugLogging = "EnableDebugLogging";
        /// <summary>
        /// The debug keys are flat and each text matches its field name exactly, so the field name
        /// can be searched for directly in stored settings.
        /// </summary>
        public static readonly string EnableVccDebugLogging = "EnableVccDebugLogging";
        public static readonly string EnableConnectorServerLogging = "EnableConnectorServerLogging";
        public static readonly string EnableTraceLogging = "EnableTraceLogging";
        public static readonly string ConnectorDebuggerConnectionMode = "ConnectorDebuggerConnectionMode";

        // Custom settings
        public static readonly string DisableResultCaching = "DisableResultCaching";
        public static readonly string DisableSupportServiceCalls = "DisableSupportServiceCalls";
        /// <summary>
        /// The minute unit is only in the key text; nothing in this class converts it, so code
        /// reading this key must treat the value as minutes.
        /// </summary>
        public static readonly string AudioExpirationLengthInMinutes = "AudioExpirationLengthInMinutes";
        public static readonly string SupportedOutlookInteropVersions = "SupportedOutlookInteropVersions";
        public static readonly string RestoreGainWhenNotRecording = "RestoreGainWhenNotRecording";
        public static readonly string DynamicGainAdjustment = "DynamicGainAdjustment";
        public static readonly string AggressiveGainAdjustment = "AggressiveGainAdjustment";
        public static readonly string InitialExperienceIsAlwaysOn = "InitialExperienceIsAlwaysOn";
        public static readonly string EnrollmentDictationPage = "EnrollmentDictationPage";
        /// <summary>
        /// The key text names host and port together in one entry, unlike
        /// LocalRecordingDeviceRegistryPort on the next line, which names a port alone.
        /// </summary>
        public static readonly string RecordingDeviceRegistryHostAndPort = "RecordingDeviceRegistryHostAndPort";
        public static readonly string LocalRecordingDeviceRegistryPort = "LocalRecordingDeviceRegistryPort";
        public static readonly string DisableWelreVanBranding = "DisableWelreVanBranding";
        public static readonly string AppStoreURL = "AppStoreURL";
        public static readonly string PlayStoreURL = "PlayStoreURL";
        /// <summary>
        /// The field name and key text differ here: lookups pass "Boxed", so searching stored
        /// settings for "FDInABox" finds nothing.
        /// </summary>
        public static readonly string FDInABox = "Boxed";

        // UI settings
        public static readonly string ForceVisualStyle = "ForceVisualStyle";

        // Login settings
        public static readonly string AutoLogin = "AutoLogin";
        public static readonly string DefaultSpecialtyId = "DefaultSpecialtyId";
        public static readonly string RecognizerDefaultChannel = "RecognizerDefaultChannel";

        // Hardware Settings
        public static readonly string HidProcessorPingIntervalInSeconds = "SpeechMikePingIntervalInSeconds";
        /// <summary>
        /// Unlike the ping interval key just above, whose key text does not match its field name,
        /// this key's text is identical to its field.
        /// </summary>
        public static readonly string HidProcessorEnabled = "HidProcessorEnabled";
        public static readonly string PhilipsDeviceHandlerEnabled = "PhilipsDeviceHandlerEnabled";
        public static readonly string OlympusDeviceHandlerEnabled = "OlympusDeviceHandlerEnabled";
        public static readonly string OlympusCustomHandlerEnabled = "OlympusCustomHandlerEnabled";
        public static readonly string PowerMicHandlerEnabled = "PowerMicHandlerEnabled";
        public static readonly string WelreVanMicHandlerEnabled = "WelreVanMicHandlerEnabled";
        public static readonly string MobileDeviceTestMode = "MobileDeviceTestMode";
        public static readonly string MobilePairingErrorRetry = "MobilePairingErrorRetry";
        /// <summary>
        /// From here the group uses "Disable..." key texts instead of "...Enabled", so each flag's
        /// own wording, not its group, states which sense it carries.
        /// </summary>
        public static readonly string DisableOlympusHook = "DisableOlympusHook";
        public static readonly string DisablePowerMicHook = "DisablePowerMicHook";
        public static readonly string DisableSpeechMikeOutOfProcess = "DisableSpeechMikeOutOfProcess";

        //Password Settings
        public static readonly string EnableSelfServicePasswordReset = "EnableSelfServicePasswordReset";

        //Localization Settings
        public static readonly string DefaultLocale = "DefaultLocale";

        // CDS Settings
        public static readonly string CdsRedirectEnabled = "CdsRedirect.Enabled";

        // SvA Settings
        public static readonly string MinutesBetweenSvAWarning = "MinutesBetweenSvAWarning";

        // Patient Agent Settings
        public static readonly string EpicHyperspacePatientAgentSlaveService = "EpicHyperspacePatientAgentSlaveService";
        public static readonly string EpicIgnoreWorkspaceChangeEvents = "EpicIgnoreWorkspaceChangeEvents";

        // Java Settings 
        public static readonly string ProcessNameForJavaUI = "ProcessNameForJavaUI";

        //AME Settings
        public static readonly string DisableAME = "DisableAME";

        //diagnostic watchdog settings
        public static readonly string UiThreadHangWatchTime = "UiThreadHangWatchTime";

        //Custom command settings
        public static readonly string CommandsSendKeysWithoutFocus = "Commands.SendKeysWithoutFocus";

        //Send Key config
        public static readonly string SendKeyConfigurationXML = "FilterForAlternativeTextInsertionMode";

        //Dynamic Updating settings and dependencies
        public static readonly string PeriodicSettingsPollingEnabled = "PeriodicSettingsPollingEnabled";
        public static readonly string SendToTranscriptionURL = "SendToTranscription.URL";
        /// <summary>
        /// The field shortens the name to "RwdSpeed", but the key text spells "RewindSpeed", and it
        /// shares the dotted "SendToTranscription." prefix with the URL key above.
        /// </summary>
        public static readonly string SendToTranscriptionRwdSpeed = "SendToTranscription.RewindSpeed";


        //mode - device
        public static readonly string AdminConsoleHttpPort = "AdminConsoleHttpPort";

        //mode - login
        public static readonly string PasswordSelfResetUrl = "PasswordSelfResetUrl";

        //profile cache settings
        public static readonly string UseLocalAppDataCache = "UseLocalAppDataCache";
        public static readonly string CacheAppDataPerDevice = "CacheAppDataPerDevice";
        public static readonly string SharedResourcesDirectory = "SharedResourcesDirectory";


        //Microphone Setup and Monitoring
        public static readonly string RecordingDeviceMonitorMode = "RecordingDeviceMonitorMode";
        public static readonly string AllowedToChangeWindowsRecordingGain = "AllowedToChangeWindowsRecordingGain";
        /// <summary>
        /// Two gain keys, an uncalibrated one and an initial one; the scale of the gain value is
        /// not fixed by this class and has to match whatever reads it.
        /// </summary>
        public static readonly string UncalibratedRecordingGain = "UncalibratedRecordingGain";
        public static readonly string InitialRecordingGain = "InitialRecordingGain";

        //System Check Settings
        public static readonly string AdditionalSystemCheckWorkstationDirectories = "AdditionalSystemCheckWorkstationDirectories";

        //Other settings
        ///do not use, here only for backcompat
        public static readonly string CaseInsensitiveLoginName = "CaseInsensitiveLoginName";
        /// <summary>
        /// The back-compat note above applies only to CaseInsensitiveLoginName; this key and the
        /// rest of the group carry no such note.
        /// </summary>
        public static readonly string DisableButtonMappings = "DisableButtonMappings";
        public static readonly string DisableMicrophoneMonitor = "DisableMicrophoneMonitor";
        public static readonly string KeyboardMicSelectModeEnabled = "KeyboardMicSelectModeEnabled";
        public static readonly string KeyboardMicSelectOptions = "KeyboardMicSelectOptions";

        /// <summary>
        /// The unit, milliseconds, is spelled out in the key text; other delay keys in this class
        /// write it as "InMs" or leave it out.
        /// </summary>
        public static readonly string TransferTextDelayInMilliseconds = "TransferTextDelayInMilliseconds";

        /// <summary>
        /// The field name is shorter than its key: the text passed is "RtfCommandMaximunSizeBytes",
        /// matched exactly as written, and it is that text, not the field, that shows the size is
        /// in bytes.
        /// </summary>
        public static readonly string RtfMaximum = "RtfCommandMaximunSizeBytes";

        public static readonly string AutoItSendKeyDelayInMilliseconds = "AutoItSendKeyDelayInMilliseconds";
        public static readonly string AutoItKeyDownDelayInMilliseconds = "AutoItKeyDownDelayInMilliseconds";
        /// <summary>
        /// Unlike the two delay keys just above, this key text carries no unit, so the unit of its
        /// value cannot be read from the key.
        /// </summary>
        public static readonly string CommandKeyPressDelay = "CommandKeyPressDelay";

        //text screen scraping
        //broken upstream for IE texteditor controls only
        public static readonly string ScreenScrapingEnabled = "ScreenScrapingEnabled"; //boolean value - false if this setting is not in the file.  True if the setting is found and "true".
        public static readonly string ScreenScrapingInterval = "ScreenScrapingInterval"; //time in ms to take sample of focused control - defaults to 20 if setting not present


        // mouse and keyboard activity monitoring
        public static readonly string MouseKeyboardActivityMonitorEnabled = "MouseKeyboardActivityMonitorEnabled";

        //AuditWorkflowHandlerSettings
        public static readonly string AuditWorkflowEnabled = "AuditWorkflowEnabled";
        /// <summary>
        /// Paired with AuditWorkflowEnabled above; both are flat keys, and the filter's format is
        /// not defined in this class.
        /// </summary>
        public static readonly string AuditWorkflowFilter = "AuditWorkflowFilter";

        //for mshtml handler
        public static readonly string DisableMshtmlHandler = "DisableMshtmlHandler";

        // Windows Texteditor Handler Output Method setting
        public static readonly string UseMsEditHandlerInEcw = "UseMsEditHandlerInEcw";
        public static readonly string UseMsEditHandlerForAddictiveTextControls = "UseMsEditHandlerForAddictiveTextControls";
        public static readonly string FakeEmrHandlerInstalled = "FakeEmrHandlerInstalled";
        public static readonly string ShowGarbageCollection = "ShowGarbageCollection";

        //for ms word handler
        public static readonly string EnableFixForInsertedTextNotAppearingInMsWord = "EnableFixForInsertedTextNotAppearingInMsWord";
        public static readonly string MsWordUseReflectionToExecuteFind = "MsWordUseReflectionToExecuteFind";
        public static readonly string MsWordUseLegacyApplicationHandler = "MsWordUseLegacyApplicationHandler";
        public static readonly string MsHtmlUseLegacyApplicationHandler = "MsHtmlUseLegacyApplicationHandler";
        /// <summary>
        /// This long key spells its unit as "InMilliseconds" and ends in "DelayInMilliseconds", so
        /// shortening it to the "InMs" form used elsewhere would name a different key.
        /// </summary>
        public static readonly string MsHtmlLegacyApplicationHandlerPostSendKeysDelayInMilliseconds = "MsHtmlLegacyApplicationHandlerPostSendKeysDelayInMilliseconds";

        //rich text snippets
        public static readonly string EnableRichTextSnippets = "EnableRichTextSnippets";

        //custom text insertion
        public static readonly string AddSpacesAfterEachDictationInUnsupportedTextEditors = "AddSpacesAfterEachDictationInUnsupportedTextEditors";
        /// <summary>
        /// Unlike its flat neighbours, this key text holds a dot after "WindowMessageScanner",
        /// while the field joins the two parts without one.
        /// </summary>
        public static readonly string WindowMessageScannerProcessName = "WindowMessageScanner.ProcessName";
        /// <summary>
        /// A recheck count here and a recheck delay in milliseconds on the next key; the class
        /// links them only by their names and placement.
        /// </summary>
        public static readonly string MaxTimesToRecheckDictationWasInserted = "MaxTimesToRecheckDictationWasInserted";
        public static readonly string RecheckDictationWasInsertedDelayInMilliseconds = "RecheckDictationWasInsertedDelayInMilliseconds";
        public static readonly string RemoveAllFieldsFromTransferredText = "RemoveAllFieldsFromTransferredText";
        public static readonly string PostDictationInsertionWaitTimeInMilliseconds = "PostDictationInsertionWaitTimeInMilliseconds";
        public static readonly string LevelTwoSearchFields = "LevelTwoSearchFields";

        //SendFDConfigToConnector
        public static readonly string SendFDConfigToConnector = "SendFDConfigToConnector";

        //fd for web
        public static readonly string WebSocketHandlerEnabled = "WebSocketHandlerEnabled";
        /// <summary>
        /// A disable key in a group that starts with an enabled key, WebSocketHandlerEnabled above;
        /// the two texts name separate entries with opposite wording.
        /// </summary>
        public static readonly string DisableWebSocketServer = "DisableWebSocketServer";
        /// <summary>
        /// Neither this timeout key nor the max request length key below carries a unit in its
        /// text, unlike WebExtension.FocusRecheckTimerInMs further down.
        /// </summary>
        public static readonly string WebSocketSendMessageTimeout = "WebSocketSendMessageTimeout";
        public static readonly string WebSocketMaxRequestLength = "WebSocketMaxRequestLength";
        public static readonly string WebSocketAVClientControllers = "WebSocketAVClientControllers";
        public static readonly string WebSocketAVClientHosts = "WebSocketAVClientHosts";
        public static readonly string WebExtensionInsertTextImpl = "WebExtensionInsertTextImpl";
        public static readonly string WebExtensionKeypressEventDirection = "WebExtensionKeypressEventDirection";

        /// <summary>
        /// The two WebExtension keys above are flat, but this text puts a dot after "WebExtension";
        /// the field drops that dot, so the field name cannot be used to guess the key.
        /// </summary>
        public static readonly string WebExtensionFocusRecheckTimerInMs = "WebExtension.FocusRecheckTimerInMs";
        public static readonly string SuppressFirefoxWebExtensionInstaller = "SuppressFirefoxWebExtensionInstaller";

        public static readonly string WebSocketServerUnsecured = "WebSocketServerUnsecured";
        public static readonly string ApplicationList = "ApplicationList";

        //TextHandler Settings
        public static readonly string DefaultHandlerInsertTextImpl = "DefaultHandlerInsertTextImpl";
        public static readonly string DefaultHandlerTransferTextImpl = "DefaultHandlerTransferTextImpl";
        public static readonly string IgnoreFocusChangeWindowList = "IgnoreFocusChangeWindowList";
        public static readonly string IgnoreWindows = "IgnoreWindows";
        public static readonly string PressCtrlKeyAfterEachDictationInIEWindowList = "PressCtrlKeyAfterEachDictationInIEWindowList";
        public static readonly string PressKeysAfterInsertingText = "PressKeysAfterInsertingText";
        public static readonly string PressCtrlKeyAfterInsertingText = "PressCtrlKeyAfterInsertingText";
        public static readonly string PressAltKeyAfterInsertingText= "PressAltKeyAfterInsertingText";

        /// <summary>
        /// This key and the three after it follow the "...InsertTextImpl" wording of
        /// DefaultHandlerInsertTextImpl; each names its own entry, and the values they take are not
        /// listed here.
        /// </summary>
        public static readonly string IEContentEditableInsertTextImpl = "IEContentEditableInsertTextImpl";
        public static readonly string IEInputInsertTextImpl = "IEInputInsertTextImpl";
        public static readonly string IETextAreaInsertTextImpl = "IETextAreaInsertTextImpl";
        public static readonly string TeamNotesHandlerInsertTextImpl = "TeamNotesHandlerInsertTextImpl";
        public static readonly string FocusTrackerImpl = "FocusTrackerImpl";
        public static readonly string AlwaysEnableTeamNotesTextControlHandler = "AlwaysEnableTeamNotesTextControlHandler";
        /// <summary>
        /// From here through ScriptedApplicationHandlersEnabled every key text ends in "Enabled",
        /// apart from the legacy disable key further down.
        /// </summary>
        public static readonly string RemoteHandlerEnabled = "RemoteHandlerEnabled";
        public static readonly string DefaultHandlerEnabled = "DefaultHandlerEnabled";
        public static readonly string AmeHandlerEnabled = "AmeHandlerEnabled";
        public static readonly string MsEditHandlerEnabled = "MsEditHandlerEnabled";
        public static readonly string TeEditHandlerEnabled = "TeEditHandlerEnabled";
        public static readonly string MsWordHandlerEnabled = "MsWordHandlerEnabled";
        public static readonly string MeditorIEHandlerEnabled = "MeditorIEHandlerEnabled";
        public static readonly string EpicWebSmartTextBoxHandlerEnabled = "EpicWebSmartTextBoxHandlerEnabled";
        /// <summary>
        /// The field writes "MsHtml" but the key text is "MshtmlHandlerEnabled", lower-case after
        /// the M; the text is what is passed.
        /// </summary>
        public static readonly string MsHtmlHandlerEnabled = "MshtmlHandlerEnabled";
        /// <summary>
        /// This field holds the same text as DisableMshtmlHandler earlier in the class, so both
        /// fields name one entry; the key is worded as a disable switch beside the enabled key just
        /// above.
        /// </summary>
        public static readonly string MsHtmlHandlerDisabled_Legacy = "DisableMshtmlHandler"; 
        public static readonly string MeditorHandlerEnabled = "MeditorHandlerEnabled";
        public static readonly string TxTextHandlerEnabled = "TxTextHandlerEnabled";
        public static readonly string TeamNotesHandlerEnabled = "TeamNotesHandlerEnabled";
        public static readonly string JavaHandlerEnabled = "JavaHandlerEnabled";
        public static readonly string TeEditDotNetHandlerEnabled = "TeEditDotNetHandlerEnabled";
        public static readonly string OrchardHarvestHandlerEnabled = "OrchardHarvestHandlerEnabled";
        public static readonly string FdTextBoxHandlerEnabled = "FdTextBoxHandlerEnabled";
        public static readonly string EmrApplicationMonitorEnabled = "EmrApplicationMonitorEnabled";
        public static readonly string ScriptedApplicationHandlersEnabled = "ScriptedApplicationHandlersEnabled";
        public static readonly string SpeechBoxList = "SpeechBoxList";
        /// <summary>
        /// The legacy field uses the text "DictationBoxList", not "SpeechBoxList", so the two
        /// fields name separate entries, and any fallback from one to the other has to happen where
        /// they are read.
        /// </summary>
        public static readonly string SpeechBoxList_Legacy = "DictationBoxList";

        public static readonly string UseLastDictationAsContextWhenSelectionIsZero = "UseLastDictationAsContextWhenSelectionIsZero";

        //Character Replacement setttings
        public static readonly string ReplaceBulletChar = "ReplaceBulletChar";
        public static readonly string EnableSmartQuotes = "EnableSmartQuotes";

        //UIA setting
        public static readonly string DisableUia = "DisableUia";
        /// <summary>
        /// Paired by heading with DisableUia above: one flat disable switch and one process list
        /// key, each a separate entry.
        /// </summary>
        public static readonly string EnableUiaProcessList = "EnableUiaProcessList";

        //OrchardHarvest
        public static readonly string OrchardHarvestProcessName = "OrchardHarvestProcessName";
        public static readonly string OrchardHarvestTextControlClassName = "OrchardHarvestTextControlClassName";

        //Process name for Centricity
        public static readonly string CentricityProcessNames = "CentricityProcessNames";

        //Process name for Allscripts Professional
        public static readonly string AllscriptsProfessionalProcessName = "AllscriptsProfessionalProcessName";

        //TeEdit Speech Support
        public static readonly string EnableTerSpeechSupportProcList = "EnableTerSpeechSupportProcList";

        //TxTextSelectionMouseClick
        public static readonly string TxTextSelectionMouseClickEnabled = "TxTextSelectionMouseClickEnabled";

        //Transferred text settings
        public static readonly string UseAppSpecificUndo = "UseAppSpecificUndo";
        public static readonly string RemoveSpecialCharactersFromUndo = "RemoveSpecialCharactersFromUndo";
        /// <summary>
        /// The field drops the end of its key: the text passed is "UseSimpleModeToInsertText".
        /// </summary>
        public static readonly string UseSimpleMode = "UseSimpleModeToInsertText";
        public static readonly string ReplaceAllTextWhenRemovingAllFields = "ReplaceAllTextWhenRemovingAllFields";

        //TeEdit
        public static readonly string TeEditKillBugsEnabled = "TeEditKillBugsEnabled";

        //Evident Thrive
        public static readonly string EvidentThriveProcessName = "EvidentThriveProcessName";


        //Trailing whitespace adjustment for inserted text, for making recognizer correct itself due to unknown cursor position
        public static readonly string InsertTextTrailingWhitespaceAdjustmentDelay = "InsertTextTrailingWhitespaceAdjustmentDelay";


        //Custom Grammar settings
        public static readonly string CustomGrammarFileName = "CustomGrammarFileName";
        public static readonly string CustomGrammarResultFileName = "CustomGrammarResultFileName";
        public static readonly string FieldCommandsRemoveSelectedFieldBrackets = "FieldCommandsRemoveSelectedFieldBrackets";
        /// <summary>
        /// Two flat keys that only share the "Execute...OnConnector" wording; scripts and commands
        /// are set through separate entries.
        /// </summary>
        public static readonly string ExecuteScriptsOnConnector = "ExecuteScriptsOnConnector";
        public static readonly string ExecuteCommandsOnConnector = "ExecuteCommandsOnConnector";

        // Sidebar Settings
        public static readonly string SidebarDisableAppBarMechanics = "Sidebar.DisableAppBarMechanics";
        /// <summary>
        /// Listed under the sidebar heading but a flat key, unlike "Sidebar.DisableAppBarMechanics"
        /// just above with its dotted prefix.
        /// </summary>
        public static readonly string CAPDOnly = "CAPDOnly";

        public static readonly string ForceSidebar = "ForceSidebar";
        public static readonly string DefaultToSidebarMode = "DefaultToSidebarMode";

        // Save data setting for debugging
        public static readonly string DataSimulation = "DataSimulation";

        //Capture Logger Settings
        public static readonly string EnableCaptureLogger = "EnableCaptureLogger";
        /// <summary>
        /// The day unit is in the key text; neither a default age nor a range is held here.
        /// </summary>
        public static readonly string MaximumLogAgeInDays = "MaximumLogAgeInDays";
        public static readonly string LogEncryptionKey = "LogEncryptionKey";
        /// <summary>
        /// The key and IV texts are separate entries; this field and its text both read
        /// "LogEncyptionIV", so a search for "Encryption" does not find it.
        /// </summary>
        public static readonly string LogEncyptionIV = "LogEncyptionIV";
        public static readonly string LogEncryptionDisabled = "LogEncryptionDisabled";
        public static readonly string LogRawFinalText = "LogRawFinalText";
        /// <summary>
        /// The two rotation keys carry their units in the key text, minutes here and megabytes on
        /// the next line; nothing in this class converts between them.
        /// </summary>
        public static readonly string LogFileRotateTimeInMin = "LogFileRotateTimeInMin";
        public static readonly string LogFileRotateSizeInMB = "LogFileRotateSizeInMB";

        //Feature Disablement
        public static readonly string FeatureMicSetup = "Feature.MicrophoneSetup";
        /// <summary>
        /// Every key in this block starts with "Feature.", and several fields shorten the
        /// remainder, as FeatureMicSetup above does for "Feature.MicrophoneSetup", so match on the
        /// key text.
        /// </summary>
        public static readonly string FeatureDictionary = "Feature.Dictionary";
        public static readonly string FeatureAbbreviations = "Feature.Abbreviations";
        public static readonly string FeatureCommands = "Feature.Commands";
        public static readonly string FeatureFormatting = "Feature.Formatting";
        public static readonly string FeatureSpecialties = "Feature.Specialties";
        /// <summary>
        /// The field abbreviates to "DevBtn" while the key text is "Feature.DeviceButtonMapping".
        /// </summary>
        public static readonly string FeatureDevBtnMapping = "Feature.DeviceButtonMapping";
        public static readonly string FeatureApplicationHandlers = "Feature.ApplicationHandlers";
        public static readonly string FeatureDataSets = "Feature.DataSets";
        public static readonly string FeatureProfileTraining = "Feature.ProfileTraining";
        public static readonly string FeatureSpeechbox = "Feature.Speechbox";
        public static readonly string FeatureFeedback = "Feature.Feedback";
        public static readonly string FeatureAbout = "Feature.About";
        public static readonly string FeatureOnlineHelp = "Feature.OnlineHelp";
        public static readonly string FeatureAccountSettings = "Feature.AccountSettings";
        public static readonly string FeatureChangePassword = "Feature.ChangePassword";
        public static readonly string FeatureActivityLog = "Feature.ActivityLog";
        public static readonly string FeatureSystemCheck = "Feature.SystemCheck";
        /// <summary>
        /// The key text capitalizes "SignOut" though the field is FeatureSignout.
        /// </summary>
        public static readonly string FeatureSignout = "Feature.SignOut";
        public static readonly string FeatureQuit = "Feature.Quit";
        public static readonly string FeatureAdvancedSignin = "Feature.AdvancedSignIn";
        /// <summary>
        /// The field names here are short forms: "Playback" maps to "Feature.PlaybackDictation"
        /// and, on the next line, "Transcription" to "Feature.SendToTranscription".
        /// </summary>
        public static readonly string FeaturePlayback = "Feature.PlaybackDictation";
        public static readonly string FeatureTranscription = "Feature.SendToTranscription";
        public static readonly string FeatureCorrection = "Feature.Correction";
        /// <summary>
        /// The field says "SpellMode"; the key text is "Feature.SpellingMode".
        /// </summary>
        public static readonly string FeatureSpellMode = "Feature.SpellingMode";
        public static readonly string FeatureMouseGrid = "Feature.MouseGrid";
        public static readonly string FeatureCommandLookup = "Feature.CommandLookup";

        //Ambient
        public static readonly string AssistantMode = "Assistant.Mode";
        /// <summary>
        /// Field names in this block drop words the key text keeps: this key is
        /// "Assistant.WakeWordConfidenceThreshold", and the next adds "BeepOnDeny" to the same
        /// text.
        /// </summary>
        public static readonly string AssistantWakeConfidence = "Assistant.WakeWordConfidenceThreshold";
        public static readonly string AssistantWakeConfidenceBeepOnDeny = "Assistant.WakeWordConfidenceThresholdBeepOnDeny";
        /// <summary>
        /// Both silence keys are in milliseconds according to their key texts, one ending in
        /// "ToFinalizeANote" and one in "ToFinalizeAfterExplicitStop", words the field names leave
        /// out.
        /// </summary>
        public static readonly string AssistantSilenceMillisecondsForNote = "Assistant.MillisecondsOfSilenceToFinalizeANote";
        public static readonly string AssistantSilenceMillisecondsAfterExplicitStop = "Assistant.MillisecondsOfSilenceToFinalizeAfterExplicitStop";
        /// <summary>
        /// The field says "IntentServerUrl" but the key text is only "Assistant.ServerUrl".
        /// </summary>
        public static readonly string AssistantIntentServerUrl = "Assistant.ServerUrl";
        /// <summary>
        /// Field name and key text differ: the key is "Assistant.UseCloudTTS", and the legacy key
        /// on the next line is a separate entry.
        /// </summary>
        public static readonly string AssistantTTSUsePolly = "Assistant.UseCloudTTS";
        public static readonly string AssistantEnableTTS = "Assistant.EnableTTS"; // legacy
        public static readonly string AssistantIntentCommandName = "Assistant.IntentCommandName";
        public static readonly string AssistantActionCommandName = "Assistant.ActionCommandName";
        /// <summary>
        /// Both timeouts are in seconds according to the key texts,
        /// "Assistant.TimeoutForServerSeconds" and "Assistant.TimeoutForScriptSeconds", even though
        /// the field names leave the unit out.
        /// </summary>
        public static readonly string AssistantServerTimeout = "Assistant.TimeoutForServerSeconds";
        public static readonly string AssistantScriptTimeout = "Assistant.TimeoutForScriptSeconds";
        public static readonly string AssistantAllowInsecureServer = "Assistant.AllowInsecureServer";
        public static readonly string AssistantSynthesizerName = "Assistant.SynthesizerName";
        public static readonly string AssistantServerTTSLocation = "Assistant.ServerTTSLocation"; // legacy + VoiceFontPathOsX

        //Capd and sidebar
        public static readonly string CAPDTextPollTime = "CAPD.TextPollTime";

        //Application Handler
        public static readonly string AppHandlerTimeoutInMs = "AppHandlerTimeoutInMs";
        public static readonly string AppHandlerWarningVisibility = "AppHandlerWarningVisibility";

        //NMS DataTransferOptions
        public static readonly string DataTransferConfigurationSTORE_USER_SETTINGS = "DataTransferConfiguration.STORE_USER_SETTINGS";
        /// <summary>
        /// Each key keeps the upper-case tail after the dotted "DataTransferConfiguration." prefix,
        /// and the field repeats that tail unchanged.
        /// </summary>
        public static readonly string DataTransferConfigurationWRITE_DEBUG_LOG = "DataTransferConfiguration.WRITE_DEBUG_LOG";
        public static readonly string DataTransferConfigurationDISABLE_LOG_SCRUBBING = "DataTransferConfiguration.DISABLE_LOG_SCRUBBING";
        public static readonly string DataTransferConfigurationUPDATE_PROFILES = "DataTransferConfiguration.UPDATE_PROFILES";
        public static readonly string DataTransferConfigurationSUBMIT_TRAINING_INFO = "DataTransferConfiguration.SUBMIT_TRAINING_INFO";
        public static readonly string DataTransferConfigurationUPDATE_RECOGNIZER = "DataTransferConfiguration.UPDATE_RECOGNIZER";

        //SSO Settings
        public static readonly string SsoEnabled = "SsoEnabled";
        /// <summary>
        /// From here the fields start with "Sso" but their key texts use a different dotted prefix,
        /// so the field name alone does not show what is stored; SsoEnabled above is the flat
        /// exception.
        /// </summary>
        public static readonly string SsoApplication = "WelreVanSSO.Application";
        public static readonly string SsoInitString = "WelreVanSSO.InitString";
        public static readonly string SsoAccount = "WelreVanSSO.Account";
        public static readonly string SsoAuthKey = "WelreVanSSO.AuthKey";
        public static readonly string SsoUppercaseUsername = "WelreVanSSO.UppercaseUsername";
        public static readonly string SsoFDUsernameOnly = "WelreVanSSO.FDUsernameOnly";
        /// <summary>
        /// The field capitalizes all of "SSO" here, unlike its neighbours, but the key text follows
        /// the same prefix as the rest of the block.
        /// </summary>
        public static readonly string SSOName = "WelreVanSSO.Name";
        public static readonly string SsoExitFDOnSsoAutoSignout = "WelreVanSSO.ExitFDOnSsoAutoSignout";
        /// <summary>
        /// After the prefix the key text reads "IgnoreSSORequests...", with "SSO" moved inside, so
        /// it does not follow the field's word order.
        /// </summary>
        public static readonly string SsoIgnoreRequestsIfUserLoggedInFromAnotherSource = "WelreVanSSO.IgnoreSSORequestsIfUserLoggedInFromAnotherSource";

        /// <summary>
        /// Outside the dotted block: a flat key whose text writes "SSO" in capitals though the
        /// field writes "Sso".
        /// </summary>
        public static readonly string ResetSsoAfterManualSignOut = "ResetSSOAfterManualSignOut";
        /// <summary>
        /// A dotted key standing alone, with no other "LDAP." key in the class.
        /// </summary>
        public static readonly string LDAPDomain = "LDAP.Domain";

        //Remote HID Settings
        public static readonly string RemoteHid_ConnectionMode = "RemoteHid.ConnectionMode";
        /// <summary>
        /// Only the connection mode key uses a "RemoteHid." prefix; the author and login keys are
        /// bare words, the relay keys use "AudioRelayServer.", and the last key is flat.
        /// </summary>
        public static readonly string RemoteHid_AuthorOid = "AuthorOid";
        public static readonly string RemoteHid_LoginName = "LoginName";
        public static readonly string RemoteHid_Relay_Address = "AudioRelayServer.Address";
        public static readonly string RemoteHid_Relay_Port = "AudioRelayServer.Port";
        public static readonly string RemoteHid_NoMessageReceivedShutDownTimeInMs= "NoMessageReceivedShutDownTimeInMs";

        // Cloud Rec Setttings
        public static readonly string CloudConnectionParallelism = "CloudRecognition.Connection.Parallelism";
        /// <summary>
        /// Seconds here, while the connection and call timeouts on the next lines are in
        /// milliseconds as their comments state; mixing the two would be off by a factor of a
        /// thousand.
        /// </summary>
        public static readonly string CloudConnectionAttemptIntervalInSeconds = "CloudRecognition.Connection.AttemptIntervalInSeconds";
        public static readonly string CloudConnectionTimeout = "CloudRecognition.Connection.Timeout"; // milliseconds for connection setup (dial/connection init tcp/ssl/http)
        public static readonly string CloudCallTimeout = "CloudRecognition.Call.Timeout"; // milliseconds for call setup (start/event, init)
        public static readonly string UseLegacyAmcc = "UseLegacyAmcc";

        // Cloud Connection Candidate Details
        public static readonly string CloudConnectionType = "CloudRecognition.Connection.Type"; // HTTP, MRCP, etc
        public static readonly string CloudConnectionAddress = "CloudRecognition.Connection.Address";
        public static readonly string CloudConnectionPort = "CloudRecognition.Connection.Port";
        /// <summary>
        /// Attempts here and AttemptIntervalInSeconds above both sit under
        /// "CloudRecognition.Connection.", but this one has no unit and is a separate entry.
        /// </summary>
        public static readonly string CloudConnectionAttempts = "CloudRecognition.Connection.Attempts";

        //normal, lowest ping
        public static readonly string CloudSelectionMethodology = "CloudRecognition.Selection.Methodology";
        /// <summary>
        /// Selection keys share "CloudRecognition.Selection."; the methodology value's allowed
        /// words are not defined in this class.
        /// </summary>
        public static readonly string CloudSelectionClientsImportance = "CloudRecognition.Selection.ClientsImportance";

        //these weights for scoring are all relative, each as attempted toward fulfilling its name which is all intuitive
        public static readonly string CloudSelectionCpuImportance = "CloudRecognition.Selection.CpuImportance";
        public static readonly string CloudSelectionMemoryImportance = "CloudRecognition.Selection.MemoryImportance";
        public static readonly string CloudSelectionPingImportance = "CloudRecognition.Selection.PingImportance";
        public static readonly string CloudSelectionRecognizerImportance = "CloudRecognition.Selection.RecognizerImportance";
        public static readonly string CloudSelectionUserImportance = "CloudRecognition.Selection.UserImportance";
        /// <summary>
        /// After the weight keys come a candidate count and a contact time limit; the time limit's
        /// key text names no unit.
        /// </summary>
        public static readonly string CloudSelectionNumCandidates = "CloudRecognition.Selection.NumCandidates";
        public static readonly string CloudSelectionContactTimeLimit = "CloudRecognition.Selection.ContactTimeLimit";

        /// <summary>
        /// The hybrid keys share "CloudRecognition.HybridRec."; a minimum core count and a maximum
        /// benchmark sit beside the mode key, with no scale for the benchmark given here.
        /// </summary>
        public static readonly string CloudHybridRecMode = "CloudRecognition.HybridRec.Mode";
        public static readonly string CloudHybridRecMinCoresForLocal = "CloudRecognition.HybridRec.MinCoresForLocal";
        public static readonly string CloudHybridRecMaxBenchmarkForLocal = "CloudRecognition.HybridRec.MaxBenchmarkForLocal";

        // Encrypted LegacyWebService Communication Proxy Setting
        public static readonly string ServerConnEndpoint = "ServerConnection.BaseEndpoint";
        /// <summary>
        /// Field names shorten "ServerConnection" to "ServerConn", while every key text in this
        /// block keeps the full dotted "ServerConnection." prefix, and the proxy keys add
        /// ".Proxy.".
        /// </summary>
        public static readonly string ServerConnAccount = "ServerConnection.Account";
        /// <summary>
        /// The field says "ProxyCredsEncrypted" but the key text is only
        /// "ServerConnection.Proxy.Encrypted".
        /// </summary>
        public static readonly string ServerConnProxyCredsEncrypted = "ServerConnection.Proxy.Encrypted";
        public static readonly string ServerConnProxyUsername = "ServerConnection.Proxy.Username";
        public static readonly string ServerConnProxyPassword = "ServerConnection.Proxy.Password";
        public static readonly string ServerConnProxyServer = "ServerConnection.Proxy.Server";
        public static readonly string ServerConnProxyPort = "ServerConnection.Proxy.Port";
        public static readonly string ServerConnProxyAuthScheme = "ServerConnection.Proxy.AuthScheme";
        public static readonly string ServerConnProxyAutoDetect = "ServerConnection.Proxy.AutoDetect";
        public static readonly string ServerConnProxySalt = "ServerConnection.Proxy.Salt";

        //FD Connect
        public static readonly string UpdateRateFDConnect = "UpdateRateFDConnect";
        /// <summary>
        /// Flat keys despite the shared "FDConnect" wording; the update rate and the minimum are
        /// separate entries, and none is dotted.
        /// </summary>
        public static readonly string MinUpdatableFDConnect = "MinUpdatableFDConnect";
        public static readonly string EnableLocalFDConnect = "EnableLocalFDConnect";

        //Batch Settings
        public static readonly string RecognizerDecodeChunkSizeInMs ="LocalRecognizer.decodeChunkSizeInMs";

        //Offline User
        public static readonly string OfflineUserGlobalFallbackOid = "OfflineMode.GlobalFallbackOid";
        /// <summary>
        /// Fields say "OfflineUser" but all three key texts start with "OfflineMode."; the first
        /// fallback key, just above, is global and these two are account-level.
        /// </summary>
        public static readonly string OfflineUserAccountFallbackOid = "OfflineMode.AccountFallbackOid";
        public static readonly string OfflineUserAccountFallbackUser = "OfflineMode.AccountFallbackUser";

        //Support Service Settings
        public static readonly string IsVmWare = "IsVmWare";
        /// <summary>
        /// The support service heading holds a flat IsVmWare key above and this dotted
        /// "SupportService." key.
        /// </summary>
        public static readonly string SupportService_AutoLaunchFD = "SupportService.AutoLaunchFD";


        /// <summary>
        /// Placed after the support service keys with no heading of its own; the key text ends in
        /// "Ms" without "In", unlike keys such as "AppHandlerTimeoutInMs".
        /// </summary>
        public static readonly string DeferredFocusTimeoutMs = "DeferredFocusTimeoutMs";
    }
}
