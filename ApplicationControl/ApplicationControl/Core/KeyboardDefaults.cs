/*
 * Shared default keyboard delay values, both set to -1.
 */
namespace ApplicationControl.Core
{
    public class KeyboardDefaults
    {
        public const int DefaultDelay = -1;
        public const int DefaultPostSendKeysDelay = -1;
    }
}
