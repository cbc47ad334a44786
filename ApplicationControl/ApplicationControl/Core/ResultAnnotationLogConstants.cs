namespace ApplicationControl.Core
{
    /// <summary>
    /// These names are keys that analytics reads. Renaming a value breaks the matching records that
    /// are already stored, so only add new ones.
    /// </summary>
    public static class ResultAnnotationLogConstants
    {
        // You really should register a constant, with a specified type, before using it so that
        // the lmft/data_management pipeline knows what to do with it.  There is no other
        // registration mechanism currently, so we are just going to use this for now.
        public const string ConnectorSessionInfo = "FDConnect:SessionInfo"; // Session Details
        public const string UserFeedback = "DD.EndUserReported.RecognitionIssue";
        public const string ResultProcessingTime = "asyncResultProcessingLag"; //result processing delay for async results
        public const string RemoteAppHandlerStatus = "DD.RemoteAppHandlerStatus"; //The info sent to FDSC to let it know what App Handlers Remote App currently supports
        public const string UnsupportedAppInfo = "DD.UnsupportedAppInfo"; //The info sent to FDSC area where dictation was directed to unsupported app.
        public const string InsertedText = "DD.insertedText";
        public const string FieldManagerMacros = "DD.FieldManagerMacros"; //used to persist FieldManagerMacros to the proxy log DB via annotation
        public const string AudioAlert = "DD.AutomatedFeedback.AudioAlert";
        public const string RecordingBehavior = "DD.RecordingBehavior";
        public const string RecordingInitiationButton = "DD.RecordingInitiationButton";
        public const string ConfigValues = "ConfigValues";
        public const string MacroTextInserted = "MacroTextInserted";

        public const string SpeechMikeFirmwareVersion = "SpeechMike:FirmwareVersion";
        /// <summary>
        /// The SpeechMike and DirectRec names are odd on purpose. Existing data uses these strings,
        /// so keep them as they are.
        /// </summary>
        public const string SpeechMikeModelNumber = "SpeechMike:LFHNumber"; // should use HID:ModelNumber, but was copied incorrectly from DirectRec - for backwards compatibility, stayed the same.
        public const string SpeechMikeSerialNumber = "SpeechMike:SerialNumber"; // should use HID:SerialNumber, but was copied incorrectly from DirectRec - for backwards compatibility, stayed the same.
        public const string SpeechMikeSuppressButtonClicks = "SpeechMike:SuppressButtonClicks"; //used to track SpeechMike Suppress Button Clicks setting when a user connects their device
        public const string SpeechMikeVendorId = "SpeechMike:VendorId"; // should use HID:vid, but was copied incorrectly from DirectRec - for backwards compatibility, stayed the same.
        public const string SpeechMikeProductId = "SpeechMike:ProductId"; // should use HID:pid, but was copied incorrectly from DirectRec - for backwards compatibility, stayed the same.
        public const string OlympusRecordingMode = "Olympus:RecordingMode";

        // DirectRec specific annotations
        public const string DirectRecDeviceType = "DirectRec:DeviceType";
        public const string DirectRecModelNumber = "DirectRec:ModelNumber"; // should use HID:ModelNumber - for backwards compatibility, remains "DirectRec:ModelNumber".
        public const string DirectRecVendorId = "DirectRec:VendorId"; // should use HID:vid - for backwards compatibility, remains "DirectRec:VendorId".
        public const string DirectRecProductId = "DirectRec:ProductId"; // should use HID:pid - for backwards compatibility, remains "DirectRec:ProductId".
        public const string DirectRecFirmwareVersion = "DirectRec:FirmwareVersion";
        public const string DirectRecSerialNumber = "DirectRec:SerialNumber"; // should use HID:SerialNumber - for backwards compatibility, remains "DirectRec:SerialNumber".
        public const string DirectRecSuppressButtonClicks = "DirectRec:SuppressButtonClicks"; //used to track DirectRec Suppress Button Clicks setting when a user connects their device


        // PowerMic specific annotations
        public const string PowerMicProductName = "PowerMic:ProductName";
        public const string PowerMicDeviceType = "PowerMic:DeviceType";
        public const string PowerMicVendorId = "PowerMic:VendorId"; // should use HID:vid - for backwards compatibility, remains "PowerMic:VendorId".
        public const string PowerMicProductId = "PowerMic:ProductId"; // should  use HID:pid - for backwards compatibility, remains "PowerMic:ProductId".
        public const string PowerMicSerialNumber = "PowerMic:SerialNumber"; // should  use HID:SerialNumber - for backwards compatibility, remains "PowerMic:SerialNumber".

        public const string Version = "DD.version";
        public const string IsLocalRecognition = "DD.IsLocalRecognition"; //whether recognition being done locally
        public const string CpuName = "DD.CpuName";
        public const string CpuSpeed = "DD.CpuSpeed";
        public const string CpuCores = "DD.CpuCores";
        public const string Passmark = "DD.Passmark";
        public const string TotalMemory = "DD.TotalMemory";
        public const string IpAddress = "DD.IpAddress";
        public const string OSName = "DD.OSName";
        public const string DeploymentType = "DD.DeploymentType"; //physically installed or virtual
        public const string DiskSpaceAllDrives = "DD.DiskSpaceAllDrives";
        public const string UsbDevices = "DD.UsbDevices";
        public const string PowerSettings = "DD.PowerSettings";
        public const string VMUsbSplitInfo = "DD.VMUsbSplitInfo";
        public const string NetworkType = "DD.NetworkType"; //wifi/dsl etc
        public const string NetworkAdapterName = "DD.NetworkAdapterName"; // logged on table startup
        public const string MicSelectedBy = "DD.MicSelectedBy"; // indicates whether a user or the product selected the mic
        public const string MicPluggedIn = "DD.MicPluggedIn";  //triggered when a mic is plugged into PC
        public const string MicUnplugged = "DD.MicUnplugged";  //triggered when a mic is unplugged from PC

        /// <summary>
        /// The constant name and the string it holds differ; the string is what gets stored.
        /// </summary>
        public const string LoginSucceeded = "DD.LoginInfo";
        public const string UserSettingsDetails = "DD.UserSettingsDetails"; //user settings on startup
        public const string HasAccessToProgData = "DD.HasAccessToProgData";
        public const string HasAccessToWindowsProfile = "DD.HasAccessToWindowsProfile";

        public const string EMR = "EMR";
        public const string AllAvailableMics = "AllAvailableMics";
        public const string WindowsSessionState = "WindowsSessionState";
        /// <summary>
        /// The constant name says Speciality but the string says Specialty; the string is what gets
        /// stored.
        /// </summary>
        public const string MedicalSpecialityName = "MedicalSpecialtyName";

        //VoiceAssistant Text details about user-entered dictation
        public const string AssistantSent = "VoiceAssistant.text";
        public const string AssistantResult = "VoiceAssistant.result";

        //Send to Transcription Events
        public const string STTStart = "DD.SendToTranscription.Start";
        public const string STTActive = "DD.SendToTranscription.Active";
        public const string STTEnd = "DD.SendToTranscription.End";

        //Details when user tried to record but was unsuccessful
        public const string FailedAttemptToRecord = "DD.FailedAttemptToRecord";

        //Detals when a user fails to login
        public const string LoginFailed = "DD.LoginFailedInfo";

        // Command Related
        // These aren't intended to be used outside of command execution
        public const string TimePropertyName = "time";
        /// <summary>
        /// Uses a 24-hour clock, for example 2020/01/05 14:03:09.
        /// </summary>
        public const string DateTimeFormat = "yyyy/MM/dd HH:mm:ss"; // same ISO as used elsewhere in analytics
        // -----   Command executed   -----
        public const string CommandText = "text"; // this can be really large for quick win macros
        public const string CommandName = "commandName";
        public const string CommandType = "commandType";      // action, voice command, insert text, etc.
        public const string CommandExecutionSource = "executionSource"; // assistant, speakable, mapping, etc. => NOT MacroExecutionSource.hotKey in VC
        public const string CommandDeviceType = "deviceType";         // device: keyboard, mic,. etc          => it is only about RecordingControl
        public const string CommandButton = "buttonName";
        public const string CommandKey = "keyboardKey";
    }
}
