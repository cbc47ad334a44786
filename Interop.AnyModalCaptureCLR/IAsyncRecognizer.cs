/*
 * Declares the COM-visible recognizer contract. It has methods for starting and ending sessions,
 * for adding, enabling, grouping and removing fields by string id, and for adding and removing
 * words. Audio comes in from recording devices, encoded streams, sample streams or recorded
 * session logs. Configuration arrives through typed property setters and applyUserSettings, and
 * commitChanges and commitChangesEagerly take no arguments and return an int. Results and state
 * changes come back through nine events, and every one is paired with an on-prefixed object
 * property. IAsyncRecognizerFactory builds instances, and IAmeSpeechControl.connect accepts one.
 */
namespace Interop.AnyModalCaptureCLR;

[System.Runtime.InteropServices.ComVisible(true)]
[System.Runtime.InteropServices.Guid("4F6335AB-C521-49E7-BC59-057DC590BA05")]
public interface IAsyncRecognizer : IRefObject, System.IDisposable
{
    string activeGroup { get; set; }
    bool audioStorageEnabled { get; set; }
    int currentAudioId { get; }
    string currentSessionId { get; }
    /// <summary>
    /// eagerResultFinalizationEnabled and multiThreadedDecodingEnabled are write-only here, so the
    /// current setting cannot be read back through this interface.
    /// </summary>
    bool eagerResultFinalizationEnabled { set; }
    bool multiThreadedDecodingEnabled { set; }
    string recognizerChannel { get; }
    string speakerId { get; }
    Interop.AnyModalCaptureCLR.IUserManager userManager { get; }
    string connectionDetailJson { get; }
    event Interop.AnyModalCaptureCLR.AudioMarkerReachedEventHandler audioMarkerReached;
    object onAudioMarkerReached { get; set; }
    event Interop.AnyModalCaptureCLR.ConnectionStateChangedEventHandler connectionStateChanged;
    object onConnectionStateChanged { get; set; }
    event Interop.AnyModalCaptureCLR.RecognizerStateChangedEventHandler recognizerStateChanged;
    object onRecognizerStateChanged { get; set; }
    event Interop.AnyModalCaptureCLR.ResultFinalizedEventHandler resultFinalized;
    object onResultFinalized { get; set; }
    event Interop.AnyModalCaptureCLR.SpeechDetectedEventHandler speechDetected;
    /// <summary>
    /// speechDetected and speechDetected2 are separate events. The matching sink methods show that
    /// the second adds a long streamStartTime, so a handler that needs that time must subscribe to
    /// speechDetected2.
    /// </summary>
    event Interop.AnyModalCaptureCLR.SpeechDetected2EventHandler speechDetected2;
    object onSpeechDetected { get; set; }
    object onSpeechDetected2 { get; set; }
    event Interop.AnyModalCaptureCLR.ZeroSpeedVsAccuracyEventHandler zeroSpeedVsAccuracy;
    object onZeroSpeedVsAccuracy { get; set; }
    event Interop.AnyModalCaptureCLR.VadLoadStateChangedEventHandler vadLoadStateChanged;
    object onVadLoadStateChanged { get; set; }
    event Interop.AnyModalCaptureCLR.AudioSourceSetEventHandler audioSourceSet;
    object onAudioSourceSet { get; set; }
    void addAudioMarker(string arg1);
    void addAudioMarkerForRemoteAudio(string arg1);
    /// <summary>
    /// The named field adders (dictation, grammar, text selection) start with id and
    /// suspendOnResult, and the others take a string and a bool in the same positions. The
    /// remaining parameters differ by field kind, such as left and right context for dictation or a
    /// grammar string and a float confidence for grammar fields.
    /// </summary>
    void addDictationField(string id, bool suspendOnResult, string leftContext, string rightContext);
    void addEmbeddedGrammarField(string arg1, bool arg2, string arg3, float arg4);
    void addGrammarField(string id, bool suspendOnResult, string grammar, float confidence);
    void addPronunciationField(string arg1, bool arg2, string arg3);
    void addReadAlongField(string arg1, bool arg2, string arg3, int arg4, float arg5);
    void addResultAnnotationLog(int arg1, string arg2, string arg3);
    void addSpellingField(string arg1, bool arg2, string arg3);
    void addTextSelectionField(string id, bool suspendOnResult, string grammar, string text, float confidence);
    void addWord(string arg1, string arg2, string arg3, string arg4, float arg5);
    void applyUserSettings(Interop.AnyModalCaptureCLR.IUserSettings settings);
    int commitChanges();
    int commitChangesEagerly();
    void configureWord(Interop.AnyModalCaptureCLR.IUserWord arg1);
    void continueRecognition();
    void endSession();
    /// <summary>
    /// finalizeResult takes three ints and an IAsyncResultAlternative, the type that
    /// IAsyncRecognizerFactory.constructAsyncResultAlternative returns.
    /// </summary>
    void finalizeResult(int arg1, int arg2, int arg3, Interop.AnyModalCaptureCLR.IAsyncResultAlternative arg4);
    string generateNewSessionId();
    Interop.AnyModalCaptureCLR.IAudioEventSource getAudioEventSource();
    string getChannelFor(string arg1);
    int getConnectionState();
    int getVadLoadState();
    /// <summary>
    /// getFieldGroup and setFieldGroup handle one group name per field, while getFieldGroups and
    /// setFieldGroups carry an array of names for the same field.
    /// </summary>
    string getFieldGroup(string fieldName);
    string[] getFieldGroups(string fieldName);
    int getRecognizerState();
    string[] getTextAlternatives(string leftContext, string text, string rightContext);
    [System.Obsolete("Inefficient method that was intended for a now-removed dictionary autocomplete feature in FD")]
    Interop.AnyModalCaptureCLR.IUserWord[] getWordsByPrefix(string arg1, int arg2);
    Interop.AnyModalCaptureCLR.IUserWord[] getWordSequence(string arg1);
    bool isEnabled(string arg1, bool arg2);
    [System.Obsolete("Please use isRecordingPaused instead.")]
    bool isPaused();
    bool isSameChannel(string arg1);
    bool isValidWordClass(string writtenForm);
    /// <summary>
    /// isValidWordClass checks one written form, while isValidWordClassArray takes a string array
    /// and returns a bool array, so many forms go through one call.
    /// </summary>
    bool[] isValidWordClassArray(string[] arg1);
    string[] listEnabledFields(bool arg1);
    string[] listFields(bool arg1);
    void logFinalCorrectedText(string arg1, string arg2, Interop.AnyModalCaptureCLR.IAsyncResult[] arg3);
    void logResultTarget(int arg1, string arg2);
    void pauseRecording();
    void releaseRecordingDevice();
    bool removeField(string field);
    void removeWord(string arg1);
    /// <summary>
    /// pauseRecording is void while resumeRecording returns a bool that callers can test.
    /// </summary>
    bool resumeRecording();
    void setAudioEventSourceRecordingDevice(string recordingDevice);
    /// <summary>
    /// Properties are set by string name through four typed setters (boolean, float, int and plain
    /// string), and no property getters are declared on this interface.
    /// </summary>
    void setBooleanProperty(string arg1, bool arg2);
    bool setEnabled(string arg1, bool arg2);
    void setFieldGroup(string field, string groupName);
    void setFieldGroups(string field, string[] groupNames);
    void setFieldPriority(string arg1, int arg2);
    void setFieldVerbosity(string arg1, bool arg2);
    void setFloatProperty(string arg1, float arg2);
    void setIntProperty(string arg1, int arg2);
    void setProperty(string arg1, string arg2);
    /// <summary>
    /// startSession2 takes the same speakerId plus a clientAttributeJson string, and
    /// generateNewSessionId and currentSessionId expose session ids as strings.
    /// </summary>
    void startSession(string speakerId);
    void startSession2(string speakerId, string clientAttributeJson);
    void submitEncodedAudio(Interop.AnyModalCaptureCLR.IInputStream encodedAudio, int samplingRate, long startTime, Interop.AnyModalCaptureCLR.AudioSegment.EncodedAudioFormat format);
    void undoIntraSessionSpeakerAdaptation();
    [System.Obsolete("Inefficient method. To identify words not in dictionary, use isValidWordClassArray instead.")]
    Interop.AnyModalCaptureCLR.ICorrectionAction[] userTextCorrection(string arg1, string arg2, string arg3, string arg4, bool arg5, Interop.AnyModalCaptureCLR.IUserSettings arg6);
    void validateGrammar(string arg1);
    /// <summary>
    /// Both redecode methods take a session log file name, a sleep time between recordings and an
    /// audio id range from fromAudioId to toAudioId, and both return an int. The ARS variant also
    /// takes an AudioProducer first.
    /// </summary>
    int redecodeRecordedSessionLog(string sessionLogFileName, int sleepTimeBetweenRecordings, int fromAudioId, int toAudioId);
    int redecodeRecordedSessionLogViaARS(Interop.AnyModalCaptureCLR.AudioProducer audioProducer, string sessionLogFileName, int sleepTimeBetweenRecordings, int fromAudioId, int toAudioId);
    /// <summary>
    /// getAudioConsumerCount returns a long count beside addAudioConsumer and removeAudioConsumer.
    /// </summary>
    void addAudioConsumer(Interop.AnyModalCaptureCLR.IAudioConsumer audioConsumer);
    void removeAudioConsumer(Interop.AnyModalCaptureCLR.IAudioConsumer audioConsumer);
    long getAudioConsumerCount();
    /// <summary>
    /// Local microphone sample rate compensation has an enable call and a query, but this interface
    /// declares no disable call.
    /// </summary>
    void enableLocalMicrophoneSampleRateCompensation();
    bool isLocalMicrophoneSampleRateCompensationEnabled();
    /// <summary>
    /// addAudioMarkerAtTime takes a markerId and a long wall-clock time, unlike addAudioMarker,
    /// which takes only a string. The audioMarkerReached sink method receives a markerId string.
    /// </summary>
    void addAudioMarkerAtTime(string markerId, long markerWallClockTime);
    void recordFromAudioStream(Interop.AnyModalCaptureCLR.ISampleStream stream);
    bool isRecordingPaused();
}
