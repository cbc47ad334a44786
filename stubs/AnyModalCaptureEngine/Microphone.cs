// Stand-in for the speech engine's recording devices and audio source. The one recording device is
// the stand-in microphone, whose "speech" is text: it reads utterances, one a line (blank lines are
// silence), from the file that the environment variable ANY_MODAL_CAPTURE_UTTERANCES names. While a
// recognizer records from it, the lines added to the file are taken in order, each once: lines
// already in the file when the microphone first opens it count as not yet spoken.
using System;
using System.Collections.Generic;
using System.IO;

namespace Interop.AnyModalCaptureCLR
{
    internal static class StandInMicrophone
    {
        internal const string Name = "Stand-in microphone";
        internal const string FullName = "Stand-in microphone (reads the utterance file named by ANY_MODAL_CAPTURE_UTTERANCES)";
        internal const string UtteranceFileVariable = "ANY_MODAL_CAPTURE_UTTERANCES";

        // Per utterance file, how many of its lines were taken.
        private static readonly Dictionary<string, int> _taken = new Dictionary<string, int>();

        internal static string[] Devices => new[] { Name };

        internal static bool IsDevice(string deviceName)
        {
            return deviceName == Name || deviceName == FullName;
        }

        /// <summary>
        /// The utterances added to the file since the last call, in order; none when no file is
        /// named or it does not exist (the microphone hears nothing).
        /// </summary>
        internal static List<string> TakeUtterances()
        {
            var utterances = new List<string>();
            string path = Environment.GetEnvironmentVariable(UtteranceFileVariable);
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return utterances;
            }

            string[] lines;
            try
            {
                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                using (var reader = new StreamReader(stream))
                {
                    lines = reader.ReadToEnd().Split('\n');
                }
            }
            catch (IOException)
            {
                return utterances;
            }

            // Only lines ended by a line break: the last one may still be being written.
            int complete = lines.Length - 1;
            string key = Path.GetFullPath(path);
            lock (_taken)
            {
                _taken.TryGetValue(key, out int taken);
                for (int i = Math.Min(taken, complete); i < complete; i++)
                {
                    string line = lines[i].TrimEnd('\r').Trim();
                    if (line.Length > 0)
                    {
                        utterances.Add(line);
                    }
                }
                _taken[key] = Math.Max(taken, complete);
            }
            return utterances;
        }
    }

    /// <summary>
    /// The recognizer's audio source: the recording device it records from (the stand-in
    /// microphone), its gain and the playback device. The microphone is silent between utterances,
    /// so no audio level or alert is raised.
    /// </summary>
    public class AudioEventSource : IAudioEventSource
    {
        // Bit 2 of the device state: the device is recording.
        private const int RecordingState = 2;

        private string _deviceName = StandInMicrophone.Name;
        private int _gain = DefaultGain;
        private int _state;

        private const int DefaultGain = 50;

        public int initialRecordingGain => DefaultGain;
        public string playbackDevice { get; set; } = string.Empty;

        public event AudioAlertEventHandler audioAlert;
        public event AudioLevelEventHandler audioLevel;
        public event AudioAvailableFromUnselectedMicrophoneEventHandler audioAvailableFromUnselectedMicrophone;
        public event AudioDeviceChannelChangeEventHandler audioDeviceChannelChange;
        public event DeviceStateChangedEventHandler deviceStateChanged;

        public string getDeviceName()
        {
            return _deviceName;
        }

        /// <summary>
        /// Throws as the engine does for a device it does not have.
        /// </summary>
        public void setRecordingDevice(string devName)
        {
            if (!StandInMicrophone.IsDevice(devName))
            {
                throw new AmccException($"No recording device named '{devName}'.");
            }
            _deviceName = StandInMicrophone.Name;
        }

        public int getDeviceState()
        {
            return _state;
        }

        /// <summary>
        /// Set by the recognizer as it starts and stops recording.
        /// </summary>
        internal void SetRecording(bool recording)
        {
            int state = recording ? RecordingState : 0;
            if (state != _state)
            {
                _state = state;
                deviceStateChanged?.Invoke(this, state);
            }
        }

        public int getRecordingGain()
        {
            return _gain;
        }

        public void setRecordingGain(int gain)
        {
            _gain = gain;
        }

        /// <summary>
        /// Silence between utterances: the level is 0.
        /// </summary>
        public float getInputLevel()
        {
            return 0f;
        }

        public void requireAudioLevelEvents(int period)
        {
        }

        public IAudioConsumer audioRelay => throw EngineStandIn.Unavailable();
        public int restoreGain => throw EngineStandIn.Unavailable();
        public object onAudioAlert { get => throw EngineStandIn.Unavailable(); set => throw EngineStandIn.Unavailable(); }
        public object onAudioAvailableFromUnselectedMicrophone { get => throw EngineStandIn.Unavailable(); set => throw EngineStandIn.Unavailable(); }
        public object onAudioDeviceChannelChange { get => throw EngineStandIn.Unavailable(); set => throw EngineStandIn.Unavailable(); }
        public object onAudioLevel { get => throw EngineStandIn.Unavailable(); set => throw EngineStandIn.Unavailable(); }
        public object onDeviceStateChanged { get => throw EngineStandIn.Unavailable(); set => throw EngineStandIn.Unavailable(); }
        public void deselectAudioConsumer(IAudioConsumer arg1 = null) => throw EngineStandIn.Unavailable();
        public void endAggressiveGainAdjustment() => throw EngineStandIn.Unavailable();
        public float getCurrentSnr(string arg1) => throw EngineStandIn.Unavailable();
        public void selectAudioConsumer(IAudioConsumer arg1) => throw EngineStandIn.Unavailable();
        public void setRestoreGainWhenNotRecording(bool restoreGain) => throw EngineStandIn.Unavailable();
        public void startAggressiveGainAdjustment() => throw EngineStandIn.Unavailable();
        public void startPlayback(ISampleStream arg1) => throw EngineStandIn.Unavailable();
        public void stopMonitoringSnrsForAllDevices() => throw EngineStandIn.Unavailable();
        public void stopPlayback() => throw EngineStandIn.Unavailable();
        public void setState(string stateName, long stateStartTime, string callingFuncName, int resultId) => throw EngineStandIn.Unavailable();
        public void signalEvent(string eventName, long eventTime, string callingFuncName, int resultId) => throw EngineStandIn.Unavailable();

        public IntPtr GetObjectPtr() => IntPtr.Zero;

        public void Dispose()
        {
        }
    }
}
