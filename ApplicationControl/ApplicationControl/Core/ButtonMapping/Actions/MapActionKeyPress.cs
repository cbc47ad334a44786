/*
 * Button-mapping action that represents pressing one or more keys, stored as a list of VirtualKey.
 * Equality and hashing both rest on DisplayName, which joins the keys with ", ", so two actions
 * that render the same keys compare equal.
 */
using System.Collections.Generic;
using System.Linq;
using ApplicationInterfaceLib.Core;

namespace ApplicationControl.Core.ButtonMapping.Actions
{
    public class MapActionKeyPress : MapActionBase
    {
        public const string BackwardCompatableType = "DesktopDictation.Shortcuts.ShortcutActionKeyPress";
        private readonly List<VirtualKey> _virtualKeys;

        public List<VirtualKey> VirtualKeys => _virtualKeys;

        /// <summary>
        /// Returns an empty list, never null, when there are no keys.
        /// </summary>
        public List<FdKey> Keys => (_virtualKeys == null || !_virtualKeys.Any()) ? new List<FdKey>() : _virtualKeys.Select(vk => vk.Key).ToList();
        /// <summary>
        /// True only when there is exactly one key and it is the STT start or stop virtual key,
        /// compared by integer value.
        /// </summary>
        public bool IsSTTKeys => _virtualKeys != null && _virtualKeys.Any() && _virtualKeys.Count() <= 1 &&
                                 ((int)_virtualKeys.First().Key == (int)FdKey.Key_STTStop_VirtualKey || (int)_virtualKeys.First().Key == (int)FdKey.Key_STTStart_VirtualKey);

        public MapActionKeyPress(FdKey key)
        {
            _virtualKeys = new List<VirtualKey> { new VirtualKey(key) };
        }

        public MapActionKeyPress(List<FdKey> keys)
        {
            // A null keys list throws from Select. The VirtualKey-list constructor stores its
            // argument as given, and the properties treat a null list as empty.
            _virtualKeys = keys.Select(k => new VirtualKey(k)).ToList();
        }

        public MapActionKeyPress(VirtualKey virtualKey)
        {
            _virtualKeys = new List<VirtualKey> { virtualKey };
        }

        public MapActionKeyPress(List<VirtualKey> virtualKeys)
        {
            _virtualKeys = virtualKeys;
        }

        public override string DisplayName => (_virtualKeys == null || !_virtualKeys.Any()) ? string.Empty : string.Join(", ", _virtualKeys);

        public override bool Equals(object other)
        {
            if (other == null)
            {
                return false;
            }

            if (!(other is MapActionKeyPress))
            {
                return false;
            }

            MapActionKeyPress oComp = (MapActionKeyPress)other;
            return DisplayName == oComp.DisplayName;
        }

        public override int GetHashCode() => DisplayName.GetHashCode();

        /// <summary>
        /// MemberwiseClone is shallow, so the clone shares the same _virtualKeys list.
        /// </summary>
        public override MapActionBase CloneDeep() => (MapActionKeyPress)MemberwiseClone();
    }
}
