namespace SelsaLia.Core.ButtonMapping.Triggers
{
    /// <summary>
    /// A button of the paired mobile app.
    /// </summary>
    public class MapTriggerMobile : MapTriggerBase
    {
        public MapTriggerMobile(MobileButton button)
        {
            Button = button;
        }

        public MobileButton Button { get; }

        public override TriggerDeviceType DeviceType => TriggerDeviceType.MOBILE;

        /// <summary>
        /// The name is the MobileButton member name, which also decides equality between mobile
        /// triggers.
        /// </summary>
        public override string DisplayName => Button.ToString();

        public override MapTriggerBase CloneDeep()
        {
            return new MapTriggerMobile(Button);
        }
    }
}
