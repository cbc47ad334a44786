using HidControl;

namespace SelsaLia.Core.ButtonMapping.Triggers
{
    /// <summary>
    /// A hand control button.
    /// </summary>
    public class MapTriggerHandControl : MapTriggerBase
    {
        public MapTriggerHandControl(HidButton button)
        {
            Button = button;
        }

        public HidButton Button { get; }

        public override TriggerDeviceType DeviceType => TriggerDeviceType.HANDCONTROL;

        /// <summary>
        /// Equality goes by this name, so renaming a HidButton member changes which stored triggers
        /// match.
        /// </summary>
        public override string DisplayName => Button.ToString();

        public override MapTriggerBase CloneDeep()
        {
            return new MapTriggerHandControl(Button);
        }
    }
}
