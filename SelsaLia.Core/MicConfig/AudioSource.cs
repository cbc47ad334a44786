/*
 * Pairs an audio device name with the recording Channel chosen for it. Devices the capture factory
 * reports as Bluetooth get the 8000 Bluetooth channel; every other device, including a null name,
 * gets the 11025 HQ channel. Static helpers classify device names by case-insensitive substring,
 * and another overload asks a recognizer for its channel string.
 */
using Interop.AnyModalCaptureCLR;

namespace SelsaLia.Core.MicConfig
{
    public class AudioSource
    {
        private static string SPEECHMIKE = "speechmike";
        private static string AUDIOCONTROL = "audio control";

        public Channel channel_;
        public string name_;

        public AudioSource(string name)
        {
            name_ = name;
            channel_ = GetChannel(name_);
        }

        public bool IsBlueToothChannel()
        {
            // This tests the stored channel's name, not the device name. Of the two predefined
            // channels only "8000-bluetooth" matches, since it both starts with "8000-" and ends
            // with "-bluetooth".
            return channel_.name.StartsWith("8000-") && channel_.name.EndsWith("-bluetooth");
        }

        public static bool IsBlueToothChannel(string audioDeviceName)
        {
            return ApplicationControl.Core.AmccFactories.CaptureFactory.isBluetoothDevice(audioDeviceName);
        }

        public static bool IsSpeechMikeDevice(string audioDeviceName)
        {
            // The name must not be null. ToLower makes the match ignore case, so any name
            // containing "SpeechMike" in any casing counts.
            return audioDeviceName.ToLower().Contains(SPEECHMIKE);
        }

        public static bool IsAudioControlDevice(string audioDeviceName)
        {
            return audioDeviceName.ToLower().Contains(AUDIOCONTROL);
        }

        public static Channel GetChannel(string audioSourceDeviceName)
        {
            // A null name skips the Bluetooth check and falls through to the HQ channel, so the
            // constructor accepts null.
            if (audioSourceDeviceName != null && IsBlueToothChannel(audioSourceDeviceName))
            {
                return Channel.CHANNEL_8000_BLUETOOTH;
            }
            return Channel.CHANNEL_11025_HQ;
        }

        public static string GetChannel(IAsyncRecognizer rec, string recDeviceName)
        {
            return rec.getChannelFor(recDeviceName);
        }

        public static string GetChannelString(Channel channel)
        {
            return channel.name;
        }
    }
}
