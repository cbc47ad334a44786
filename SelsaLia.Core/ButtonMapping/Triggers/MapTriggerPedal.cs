using HidControl;

namespace SelsaLia.Core.ButtonMapping.Triggers
{
    /// <summary>
    /// A foot pedal button.
    /// </summary>
    public class MapTriggerPedal : MapTriggerBase
    {
        public MapTriggerPedal(HidButton button)
        {
            Button = button;
        }

        public HidButton Button { get; }

        public override TriggerDeviceType DeviceType => TriggerDeviceType.FOOTPEDAL;

        /// <summary>
        /// The pedal, hand control and SpeechMike triggers for one HidButton have the same name and
        /// differ only by type.
        /// </summary>
        public override string DisplayName => Button.ToString();

        public override MapTriggerBase CloneDeep()
        {
            return new MapTriggerPedal(Button);
        }
    }
}
