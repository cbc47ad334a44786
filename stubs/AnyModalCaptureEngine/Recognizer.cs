// Stand-in for the speech engine's recognizer, which the tree names (AsyncRecognizer) and does not
// hold. It listens to the stand-in microphone (Microphone.cs): while recording, each utterance taken
// from the utterance file becomes a final result raised through resultFinalized, as a real engine
// raises it, on the recognizer's own thread. The fields it is given say what it can recognize:
//  - a grammar field (addGrammarField) recognizes the utterance when it is a sentence of the field's
//    grammar (Grammar.cs); among several, the field with the higher priority (setFieldPriority) wins;
//  - a read-along field (addReadAlongField) holds a text to be read aloud: it recognizes an
//    utterance whose words (without case and punctuation) are words of the text in a row, looked
//    for from the word after the last ones read; its result is that stretch of the text, and the
//    detail gives its characters as "rangeStart" and "rangeEnd" (end exclusive);
//  - a dictation field (addDictationField) recognizes any utterance, as its words.
// Field changes take effect at commitChanges. A field is active while it is in the active group:
// the group "" takes every field; otherwise a field belongs to the group set for it (setFieldGroup)
// or, with none set, dictation fields to "dictation", grammar fields to "commands" and read-along
// fields to "enrollment"; a read-along field is also always in "enrollment", the group the program
// records in while a text is read. The best alternative is the winning field (commands first, then
// read-along, then dictation); the other active fields that recognize the utterance follow as
// alternatives. Each word gets a time span from its length (Results.cs has the detail's form). An
// utterance that no active field recognizes gives no result.
// An utterance line may carry correction alternatives after its text, "text|alternative|...": the
// text is what is said; the recognizer keeps the alternatives with the result and getTextAlternatives
// answers them for that text. isValidWordClassArray knows the written forms of the speaker's words
// (of any class but the excluded words') and the words dictated so far. What nothing in the program
// calls reports that the engine is not available.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;

namespace Interop.AnyModalCaptureCLR
{
    public partial class AsyncRecognizer : IAsyncRecognizer
    {
        // The recognizer's states as recognizerStateChanged and getRecognizerState give them.
        internal const int IdleState = 0;
        internal const int ProcessingState = 1;

        private const string DictationFieldType = "DICTATION";
        private const string GrammarFieldType = "GRAMMAR";
        private const string ReadAlongFieldType = "READALONG";
        private const string DictationGroup = "dictation";
        private const string CommandGroup = "commands";
        private const string EnrollmentGroup = "enrollment";
        private const string ExcludedWordClass = "ExcludedWord\\";
        private const int PollIntervalMs = 50;
        // How long a word is taken to be spoken: a base plus a share per letter.
        private const int WordBaseMs = 120;
        private const int LetterMs = 60;
        private const int PauseBetweenWordsMs = 40;

        private sealed class Field
        {
            internal string Id;
            internal string Type;
            internal Grammar Grammar;
            internal ReadAlongText ReadAlong;
            internal bool SuspendOnResult;
            internal int Priority;
            internal string[] Groups = new string[0];

            internal Field Copy() => (Field)MemberwiseClone();
        }

        private readonly object _lock = new object();
        private readonly LocalRecognizerConfiguration _configuration;
        private readonly AudioEventSource _audioSource = new AudioEventSource();
        private readonly Dictionary<string, Field> _pendingFields = new Dictionary<string, Field>();
        private Dictionary<string, Field> _fields = new Dictionary<string, Field>();
        private readonly ConcurrentQueue<string> _markers = new ConcurrentQueue<string>();
        // The texts of the results with alternatives, newest last, and the words dictated so far.
        private readonly List<(string Text, string[] Alternatives)> _textAlternatives = new List<(string, string[])>();
        private readonly HashSet<string> _dictatedWords = new HashSet<string>(StringComparer.Ordinal);
        private Thread _listener;
        private bool _recording;
        private bool _suspended;
        private int _state = IdleState;
        private int _nextResultId;
        private int _nextAudioId;
        private string _activeGroup = string.Empty;

        internal AsyncRecognizer(int recordingDevice, LocalRecognizerConfiguration configuration, IUserManager userManager, string speakerId)
        {
            _configuration = configuration;
            this.userManager = userManager;
            this.speakerId = speakerId;
            string[] devices = StandInMicrophone.Devices;
            if (recordingDevice < 0 || recordingDevice >= devices.Length)
            {
                throw new AmccException($"No recording device {recordingDevice}.");
            }
            _audioSource.setRecordingDevice(devices[recordingDevice]);
            // The recognizer is made for its speaker, so a session is open from the start.
            currentSessionId = generateNewSessionId();
        }

        public string speakerId { get; }
        public IUserManager userManager { get; }
        public string currentSessionId { get; private set; }
        public string recognizerChannel => _configuration.getRecognizerChannel();
        public LocalRecognizerConfiguration Configuration => _configuration;

        /// <summary>
        /// Empty: the recognizer runs here, not in the cloud.
        /// </summary>
        public string connectionDetailJson => string.Empty;

        public string activeGroup
        {
            get
            {
                lock (_lock)
                {
                    return _activeGroup;
                }
            }
            set
            {
                lock (_lock)
                {
                    _activeGroup = value ?? string.Empty;
                }
            }
        }

        public event AudioMarkerReachedEventHandler audioMarkerReached;
        public event ConnectionStateChangedEventHandler connectionStateChanged;
        public event RecognizerStateChangedEventHandler recognizerStateChanged;
        public event ResultFinalizedEventHandler resultFinalized;
        public event SpeechDetectedEventHandler speechDetected;
        public event SpeechDetected2EventHandler speechDetected2;
        public event ZeroSpeedVsAccuracyEventHandler zeroSpeedVsAccuracy;
        public event VadLoadStateChangedEventHandler vadLoadStateChanged;
        public event AudioSourceSetEventHandler audioSourceSet;

        public string generateNewSessionId()
        {
            return Guid.NewGuid().ToString("N");
        }

        public void addDictationField(string id, bool suspendOnResult, string leftContext, string rightContext)
        {
            SetPending(new Field { Id = id, Type = DictationFieldType, SuspendOnResult = suspendOnResult });
        }

        /// <summary>
        /// Throws, adding nothing, when the grammar cannot be read.
        /// </summary>
        public void addGrammarField(string id, bool suspendOnResult, string grammar, float confidence)
        {
            SetPending(new Field { Id = id, Type = GrammarFieldType, Grammar = Grammar.Parse(grammar), SuspendOnResult = suspendOnResult });
        }

        /// <summary>
        /// The text is read from its start; arg4 and arg5 are not used.
        /// </summary>
        public void addReadAlongField(string arg1, bool arg2, string arg3, int arg4, float arg5)
        {
            SetPending(new Field { Id = arg1, Type = ReadAlongFieldType, ReadAlong = new ReadAlongText(arg3), SuspendOnResult = arg2 });
        }

        /// <summary>
        /// The alternatives given with the newest result whose text is this one (without case and
        /// the punctuation and spaces around it); none when no result had this text.
        /// </summary>
        public string[] getTextAlternatives(string leftContext, string text, string rightContext)
        {
            string wanted = ReadAlongText.Normalize(text);
            lock (_lock)
            {
                for (int i = _textAlternatives.Count - 1; i >= 0; i--)
                {
                    if (ReadAlongText.Normalize(_textAlternatives[i].Text) == wanted)
                    {
                        return _textAlternatives[i].Alternatives.ToArray();
                    }
                }
            }
            return new string[0];
        }

        public bool[] isValidWordClassArray(string[] arg1)
        {
            var known = new HashSet<string>(StringComparer.Ordinal);
            IUserWord[] words = userManager?.getCachedSettings(speakerId)?.words ?? new IUserWord[0];
            known.UnionWith(words.Where(w => w.wordClass != ExcludedWordClass).Select(w => w.writtenForm));
            lock (_lock)
            {
                known.UnionWith(_dictatedWords);
            }
            return arg1.Select(w => w != null && known.Contains(w)).ToArray();
        }

        public void validateGrammar(string arg1)
        {
            Grammar.Parse(arg1);
        }

        public bool removeField(string field)
        {
            lock (_lock)
            {
                return _pendingFields.Remove(field);
            }
        }

        public void setFieldPriority(string arg1, int arg2)
        {
            Change(arg1, f => f.Priority = arg2);
        }

        public void setFieldGroup(string field, string groupName)
        {
            Change(field, f => f.Groups = new[] { groupName });
        }

        /// <summary>
        /// The field changes take effect; gives the number of fields now in effect.
        /// </summary>
        public int commitChanges()
        {
            lock (_lock)
            {
                _fields = _pendingFields.ToDictionary(p => p.Key, p => p.Value.Copy());
                return _fields.Count;
            }
        }

        /// <summary>
        /// Starts taking utterances from the recording device. False when it cannot record.
        /// </summary>
        public bool resumeRecording()
        {
            lock (_lock)
            {
                if (!StandInMicrophone.IsDevice(_audioSource.getDeviceName()))
                {
                    return false;
                }
                if (_recording)
                {
                    return true;
                }
                _recording = true;
                _listener = new Thread(Listen) { IsBackground = true, Name = "Stand-in recognizer" };
                _listener.Start();
            }
            _audioSource.SetRecording(true);
            SetState(ProcessingState);
            return true;
        }

        /// <summary>
        /// Stops taking utterances; the one being recognized still gives its result first.
        /// </summary>
        public void pauseRecording()
        {
            Thread listener;
            lock (_lock)
            {
                _recording = false;
                listener = _listener;
                _listener = null;
            }
            if (listener != null && listener != Thread.CurrentThread)
            {
                listener.Join();
            }
            _audioSource.SetRecording(false);
            SetState(IdleState);
        }

        /// <summary>
        /// After a result of a field that suspends recognition, the next utterances wait for this.
        /// </summary>
        public void continueRecognition()
        {
            lock (_lock)
            {
                _suspended = false;
            }
        }

        /// <summary>
        /// Reached once the audio recorded so far (the utterances taken before it) is recognized.
        /// </summary>
        public void addAudioMarker(string arg1)
        {
            _markers.Enqueue(arg1);
            lock (_lock)
            {
                if (_recording)
                {
                    return;
                }
            }
            RaiseMarkers();
        }

        public IAudioEventSource getAudioEventSource()
        {
            return _audioSource;
        }

        public void setAudioEventSourceRecordingDevice(string recordingDevice)
        {
            _audioSource.setRecordingDevice(recordingDevice);
        }

        public string getChannelFor(string arg1)
        {
            if (!StandInMicrophone.IsDevice(arg1))
            {
                throw new AmccException($"No recording device named '{arg1}'.");
            }
            return recognizerChannel;
        }

        /// <summary>
        /// Kept with the session on the profile server (ProfileServer.AddAnnotation), as the engine
        /// keeps them with the results it logs.
        /// </summary>
        public void addResultAnnotationLog(int arg1, string arg2, string arg3)
        {
            lock (_lock)
            {
                ProfileServer.AddAnnotation(userManager.serverConnection, speakerId, currentSessionId, arg1, arg2, arg3);
            }
        }

        private void SetPending(Field field)
        {
            lock (_lock)
            {
                if (_pendingFields.TryGetValue(field.Id, out Field former))
                {
                    field.Priority = former.Priority;
                    field.Groups = former.Groups;
                }
                _pendingFields[field.Id] = field;
            }
        }

        private bool Change(string id, Action<Field> change)
        {
            lock (_lock)
            {
                if (!_pendingFields.TryGetValue(id, out Field field))
                {
                    return false;
                }
                change(field);
                return true;
            }
        }

        private static string[] GroupsOf(Field field)
        {
            string own = field.Type == DictationFieldType ? DictationGroup : field.Type == GrammarFieldType ? CommandGroup : EnrollmentGroup;
            string[] groups = field.Groups.Length > 0 ? field.Groups : new[] { own };
            return field.Type == ReadAlongFieldType ? groups.Append(EnrollmentGroup).ToArray() : groups;
        }

        private static int Rank(Field field)
        {
            return field.Type == GrammarFieldType ? 0 : field.Type == ReadAlongFieldType ? 1 : 2;
        }

        private void SetState(int state)
        {
            int former;
            lock (_lock)
            {
                former = _state;
                _state = state;
            }
            if (former != state)
            {
                recognizerStateChanged?.Invoke(this, state, former);
            }
        }

        private void Listen()
        {
            while (true)
            {
                lock (_lock)
                {
                    if (!_recording)
                    {
                        return;
                    }
                }

                foreach (string utterance in StandInMicrophone.TakeUtterances())
                {
                    while (true)
                    {
                        lock (_lock)
                        {
                            if (!_suspended || !_recording)
                            {
                                break;
                            }
                        }
                        Thread.Sleep(PollIntervalMs);
                    }
                    Recognize(utterance);
                }
                RaiseMarkers();
                Thread.Sleep(PollIntervalMs);
            }
        }

        private void RaiseMarkers()
        {
            while (_markers.TryDequeue(out string markerId))
            {
                audioMarkerReached?.Invoke(this, markerId);
            }
        }

        private void Recognize(string line)
        {
            string[] parts = line.Split('|');
            string[] words = parts[0].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            long startTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            List<Field> heard;
            string group;
            var read = new Dictionary<Field, (int Start, int End)>();
            lock (_lock)
            {
                group = _activeGroup;
                foreach (Field f in _fields.Values.Where(f => f.Type == ReadAlongFieldType))
                {
                    if (f.ReadAlong.Find(words, out int start, out int end))
                    {
                        read[f] = (start, end);
                    }
                }
                heard = _fields.Values
                    .Where(f => group.Length == 0 || GroupsOf(f).Contains(group))
                    .Where(f => f.Type == DictationFieldType || (f.Type == GrammarFieldType ? f.Grammar.Matches(words) : read.ContainsKey(f)))
                    // Commands, then read-along, then dictation; then the higher priority, then in id order.
                    .OrderBy(Rank)
                    .ThenByDescending(f => f.Priority)
                    .ThenBy(f => f.Id, StringComparer.Ordinal)
                    .ToList();
                if (heard.Count == 0 || words.Length == 0)
                {
                    return;
                }
                if (heard[0].SuspendOnResult)
                {
                    _suspended = true;
                }
                if (heard[0].Type == ReadAlongFieldType)
                {
                    heard[0].ReadAlong.MarkRead(read[heard[0]].End);
                }
                if (heard[0].Type == DictationFieldType)
                {
                    _dictatedWords.UnionWith(words);
                }
                if (parts.Length > 1)
                {
                    _textAlternatives.Add((string.Join(" ", words), parts.Skip(1).Select(a => a.Trim()).Where(a => a.Length > 0).ToArray()));
                }
            }

            JsonArray tokens = new JsonArray();
            int time = 0;
            foreach (string word in words)
            {
                int end = time + WordBaseMs + LetterMs * word.Length;
                tokens.Add(new JsonArray(word, time, end, string.Empty, null, null, new JsonObject { ["confidence"] = 1.0 }));
                time = end + PauseBetweenWordsMs;
            }
            int audioLength = Math.Max(0, time - PauseBetweenWordsMs);
            var alternatives = heard.Select(f =>
            {
                var detail = new JsonObject
                {
                    ["tokensWithTimeStamps"] = tokens.DeepClone(),
                    ["numTokens"] = words.Length,
                    ["activeGroup"] = group,
                };
                string text = string.Join(" ", words);
                if (f.Type == ReadAlongFieldType)
                {
                    (int start, int end) = read[f];
                    detail["rangeStart"] = start;
                    detail["rangeEnd"] = end;
                    text = f.ReadAlong.Text.Substring(start, end - start);
                }
                return (IAsyncResultAlternative)new AsyncResultAlternative
                {
                    fieldId = f.Id,
                    fieldType = f.Type,
                    text = text,
                    confidence = 1f,
                    detail = detail.ToJsonString(),
                };
            }).ToArray();
            var result = new AsyncResult(alternatives)
            {
                resultId = Interlocked.Increment(ref _nextResultId),
                audioId = Interlocked.Increment(ref _nextAudioId),
                sessionId = currentSessionId,
                startTime = startTime,
                resultAudioLength = audioLength,
            };
            resultFinalized?.Invoke(this, result);
        }

        public IntPtr GetObjectPtr()
        {
            return IntPtr.Zero;
        }

        public void Dispose()
        {
            pauseRecording();
        }

        public bool audioStorageEnabled { get => throw EngineStandIn.Unavailable(); set => throw EngineStandIn.Unavailable(); }
        public int currentAudioId => throw EngineStandIn.Unavailable();
        public bool eagerResultFinalizationEnabled { set => throw EngineStandIn.Unavailable(); }
        public bool multiThreadedDecodingEnabled { set => throw EngineStandIn.Unavailable(); }
        public object onAudioMarkerReached { get => throw EngineStandIn.Unavailable(); set => throw EngineStandIn.Unavailable(); }
        public object onConnectionStateChanged { get => throw EngineStandIn.Unavailable(); set => throw EngineStandIn.Unavailable(); }
        public object onRecognizerStateChanged { get => throw EngineStandIn.Unavailable(); set => throw EngineStandIn.Unavailable(); }
        public object onResultFinalized { get => throw EngineStandIn.Unavailable(); set => throw EngineStandIn.Unavailable(); }
        public object onSpeechDetected { get => throw EngineStandIn.Unavailable(); set => throw EngineStandIn.Unavailable(); }
        public object onSpeechDetected2 { get => throw EngineStandIn.Unavailable(); set => throw EngineStandIn.Unavailable(); }
        public object onZeroSpeedVsAccuracy { get => throw EngineStandIn.Unavailable(); set => throw EngineStandIn.Unavailable(); }
        public object onVadLoadStateChanged { get => throw EngineStandIn.Unavailable(); set => throw EngineStandIn.Unavailable(); }
        public object onAudioSourceSet { get => throw EngineStandIn.Unavailable(); set => throw EngineStandIn.Unavailable(); }
        public void addAudioMarkerForRemoteAudio(string arg1) => throw EngineStandIn.Unavailable();
        public void addEmbeddedGrammarField(string arg1, bool arg2, string arg3, float arg4) => throw EngineStandIn.Unavailable();
        public void addPronunciationField(string arg1, bool arg2, string arg3) => throw EngineStandIn.Unavailable();
        public void addSpellingField(string arg1, bool arg2, string arg3) => throw EngineStandIn.Unavailable();
        public void addTextSelectionField(string id, bool suspendOnResult, string grammar, string text, float confidence) => throw EngineStandIn.Unavailable();
        public void addWord(string arg1, string arg2, string arg3, string arg4, float arg5) => throw EngineStandIn.Unavailable();
        public void applyUserSettings(IUserSettings settings) => throw EngineStandIn.Unavailable();
        public void configureWord(IUserWord arg1) => throw EngineStandIn.Unavailable();
        public void endSession() => throw EngineStandIn.Unavailable();
        public void finalizeResult(int arg1, int arg2, int arg3, IAsyncResultAlternative arg4) => throw EngineStandIn.Unavailable();
        public int getConnectionState() => throw EngineStandIn.Unavailable();
        public int getVadLoadState() => throw EngineStandIn.Unavailable();
        [Obsolete("Inefficient method that was intended for a now-removed dictionary autocomplete feature in FD")]
        public IUserWord[] getWordsByPrefix(string arg1, int arg2) => throw EngineStandIn.Unavailable();
        public IUserWord[] getWordSequence(string arg1) => throw EngineStandIn.Unavailable();
        public bool isSameChannel(string arg1) => throw EngineStandIn.Unavailable();
        public bool isValidWordClass(string writtenForm) => throw EngineStandIn.Unavailable();
        public void logFinalCorrectedText(string arg1, string arg2, IAsyncResult[] arg3) => throw EngineStandIn.Unavailable();
        public void logResultTarget(int arg1, string arg2) => throw EngineStandIn.Unavailable();
        public void releaseRecordingDevice() => throw EngineStandIn.Unavailable();
        public void removeWord(string arg1) => throw EngineStandIn.Unavailable();
        public void setBooleanProperty(string arg1, bool arg2) => throw EngineStandIn.Unavailable();
        public void setFieldVerbosity(string arg1, bool arg2) => throw EngineStandIn.Unavailable();
        public void setFloatProperty(string arg1, float arg2) => throw EngineStandIn.Unavailable();
        public void setIntProperty(string arg1, int arg2) => throw EngineStandIn.Unavailable();
        public void startSession(string speakerId) => throw EngineStandIn.Unavailable();
        public void startSession2(string speakerId, string clientAttributeJson) => throw EngineStandIn.Unavailable();
        public void submitEncodedAudio(IInputStream encodedAudio, int samplingRate, long startTime, AudioSegment.EncodedAudioFormat format) => throw EngineStandIn.Unavailable();
        public void undoIntraSessionSpeakerAdaptation() => throw EngineStandIn.Unavailable();
        [Obsolete("Inefficient method. To identify words not in dictionary, use isValidWordClassArray instead.")]
        public ICorrectionAction[] userTextCorrection(string arg1, string arg2, string arg3, string arg4, bool arg5, IUserSettings arg6) => throw EngineStandIn.Unavailable();
        public int redecodeRecordedSessionLog(string sessionLogFileName, int sleepTimeBetweenRecordings, int fromAudioId, int toAudioId) => throw EngineStandIn.Unavailable();
        public int redecodeRecordedSessionLogViaARS(AudioProducer audioProducer, string sessionLogFileName, int sleepTimeBetweenRecordings, int fromAudioId, int toAudioId) => throw EngineStandIn.Unavailable();
        // Remote audio (AudioRelay.cs) comes through the consumers added here; none sends any here.
        private readonly List<IAudioConsumer> _audioConsumers = new List<IAudioConsumer>();
        public void addAudioConsumer(IAudioConsumer audioConsumer) { lock (_lock) _audioConsumers.Add(audioConsumer); }
        public void removeAudioConsumer(IAudioConsumer audioConsumer) { lock (_lock) _audioConsumers.Remove(audioConsumer); }
        public long getAudioConsumerCount() => throw EngineStandIn.Unavailable();
        public void enableLocalMicrophoneSampleRateCompensation() => throw EngineStandIn.Unavailable();
        public bool isLocalMicrophoneSampleRateCompensationEnabled() => throw EngineStandIn.Unavailable();
        public void addAudioMarkerAtTime(string markerId, long markerWallClockTime) => throw EngineStandIn.Unavailable();
        public void recordFromAudioStream(ISampleStream stream) => throw EngineStandIn.Unavailable();
        public bool setEnabled(string arg1, bool arg2) => throw EngineStandIn.Unavailable();
        public bool isEnabled(string arg1, bool arg2) => throw EngineStandIn.Unavailable();
        public void setFieldGroups(string field, string[] groupNames) => throw EngineStandIn.Unavailable();
        public string getFieldGroup(string fieldName) => throw EngineStandIn.Unavailable();
        public string[] getFieldGroups(string fieldName) => throw EngineStandIn.Unavailable();
        public string[] listFields(bool arg1) => throw EngineStandIn.Unavailable();
        public string[] listEnabledFields(bool arg1) => throw EngineStandIn.Unavailable();
        public int commitChangesEagerly() => throw EngineStandIn.Unavailable();
        [Obsolete("Please use isRecordingPaused instead.")]
        public bool isPaused() => throw EngineStandIn.Unavailable();
        public int getRecognizerState() => throw EngineStandIn.Unavailable();
        public bool isRecordingPaused() => throw EngineStandIn.Unavailable();
        public void setProperty(string arg1, string arg2) => throw EngineStandIn.Unavailable();
    }

    /// <summary>
    /// The recognizer's configuration: the channel it records on and the domain it dictates in.
    /// Making it brings the server's specialty list into the storage (see Specialties.cs).
    /// </summary>
    public class LocalRecognizerConfiguration : ILocalRecognizerConfiguration
    {
        // The channel of a plain (not Bluetooth) microphone, which the stand-in microphone is.
        private const string Channel = "11025-hq";

        public string getRecognizerChannel()
        {
            return Channel;
        }

        public void setRecognizerChannel(string channel) => throw EngineStandIn.Unavailable();
        public void setCreatePartialResults(bool flag) => throw EngineStandIn.Unavailable();
        public void setDataTransferConfiguration(int config) => throw EngineStandIn.Unavailable();
        /// <summary>
        /// The recognizer domain (the vocabulary of a specialty) that the recognizer dictates in;
        /// null until the program sets one.
        /// </summary>
        public string RecognizerDomain { get; private set; }

        public void setRecognizerDomain2(string domain) => RecognizerDomain = domain;
        public void setRecordingStrategy(int strategy) => throw EngineStandIn.Unavailable();

        public IntPtr GetObjectPtr() => IntPtr.Zero;

        public void Dispose()
        {
        }
    }
}
