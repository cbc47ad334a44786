using ApplicationControl.Core;

namespace SelsaLia.Core.ButtonMapping.HotKey
{
    /// <summary>
    /// A registered hot key. Id is what UnregisterHotKey takes; NativeId is the number the
    /// platform registered it under, 0 where the platform gives none.
    /// </summary>
    public class HotKeyDefinition
    {
        public HotKeyDefinition(string id, int nativeId, VirtualKey virtualKey, string description)
        {
            Id = id;
            NativeId = nativeId;
            VirtualKey = virtualKey;
            Description = description;
        }

        public string Id { get; }

        public int NativeId { get; }

        public VirtualKey VirtualKey { get; }

        public string Description { get; }
    }
}
