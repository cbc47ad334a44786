/*
 * Button-mapping action identified only by a macro's display name, which is set once in the
 * constructor.
 */
namespace ApplicationControl.Core.ButtonMapping.Actions
{
    public class MapActionMacro : MapActionBase
    {
        public const string BackwardCompatableType = "DesktopDictation.Shortcuts.ShortcutActionMacro";

        public MapActionMacro(string displayName)
        {
            DisplayName = displayName;
        }

        /// <summary>
        /// Two macro actions are equal when their display names match exactly (ordinal,
        /// case-sensitive). GetHashCode uses the same name, so equal actions hash alike.
        /// </summary>
        public override bool Equals(object other)
        {
            if (other == null)
            {
                return false;
            }

            if (!(other is MapActionMacro))
            {
                return false;
            }

            MapActionMacro oComp = (MapActionMacro)other;
            return DisplayName == oComp.DisplayName;
        }

        public override int GetHashCode() => DisplayName.GetHashCode();

        public override MapActionBase CloneDeep() => (MapActionMacro)MemberwiseClone();
    }
}
