using ApplicationControl.Core;

namespace SelsaLia.Core.ButtonMapping.Triggers
{
    /// <summary>
    /// A key (with its modifiers) pressed anywhere, registered as a hot key.
    /// </summary>
    public class MapTriggerKeyboard : MapTriggerBase
    {
        public MapTriggerKeyboard(VirtualKey key)
        {
            Key = key;
        }

        public VirtualKey Key { get; }

        public override TriggerDeviceType DeviceType => TriggerDeviceType.KEYBOARD;

        public override string DisplayName => Key?.ToString() ?? string.Empty;

        public override MapTriggerBase CloneDeep()
        {
            return new MapTriggerKeyboard(Key?.CloneDeep());
        }
    }
}
