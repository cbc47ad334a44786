using HidControl;

namespace SelsaLia.Core.ButtonMapping.Triggers
{
    /// <summary>
    /// A button of a dictation microphone (SpeechMike).
    /// </summary>
    public class MapTriggerSpeechmike : MapTriggerBase
    {
        /// <summary>
        /// GetPrimaryMapping also uses this with HidButton.None as the empty trigger, whatever the
        /// recording device.
        /// </summary>
        public MapTriggerSpeechmike(HidButton button)
        {
            Button = button;
        }

        public HidButton Button { get; }

        public override TriggerDeviceType DeviceType => TriggerDeviceType.SPEECHMIKE;

        public override string DisplayName => Button.ToString();

        public override MapTriggerBase CloneDeep()
        {
            return new MapTriggerSpeechmike(Button);
        }
    }
}
