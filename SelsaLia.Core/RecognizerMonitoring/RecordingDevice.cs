using ApplicationControl.Core.Recording;

namespace SelsaLia.Core.RecognizerMonitoring
{
    /// <summary>
    /// A microphone the recognizer can record from: a local audio device, or a remote one (a
    /// paired phone, a device on the remote client) that reaches the recognizer through an audio
    /// consumer.
    /// </summary>
    public class RecordingDevice
    {
        /// <summary>
        /// The name the engine knows the device by.
        /// </summary>
        public string Name { get; }

        public string FullName { get; }

        public RecordingDeviceType DeviceType { get; }

        public bool IsRemote { get; }

        private RecordingDevice(string name, RecordingDeviceType deviceType, string fullName, bool isRemote)
        {
            Name = name;
            DeviceType = deviceType;
            FullName = fullName ?? name;
            IsRemote = isRemote;
        }

        /// <summary>
        /// A device that is a real device, not a virtual channel. A null full name means the name.
        /// </summary>
        public static RecordingDevice ConstructNonVirtual(string name, RecordingDeviceType deviceType, string fullName, bool isRemote)
        {
            return new RecordingDevice(name, deviceType, fullName, isRemote);
        }

        public override string ToString()
        {
            return $"{Name} ({DeviceType}{(IsRemote ? ", remote" : string.Empty)})";
        }
    }
}
