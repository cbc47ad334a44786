namespace SelsaLia.Core.ButtonMapping
{
    /// <summary>
    /// The kind of device a mapping's trigger comes from.
    /// </summary>
    public enum TriggerDeviceType
    {
        // Stored mappings: the kind of each MapTrigger.
        KEYBOARD,
        SPEECHMIKE,
        FOOTPEDAL,
        HANDCONTROL,
        MOBILE,
        // A mapping that is only shown, never pressed, e.g. while the primary mapping is being reloaded.
        GRAPHICAL,
        LocalHIDButton,

        // The mapping editor: the device a captured button or key came from, and the device icons.
        // A captured key is a stored keyboard trigger, so the record box shows a saved key again.
        Keyboard = KEYBOARD,
        Microphone = LocalHIDButton + 2,
        FootPedal,
        FootControl,
        HandControl,
        MobileApp,
        IPhoneRemote,
        LightspeedDevice,
        PlusLightspeedLogitechReceiver,
        None,
        Unknown
    }
}
