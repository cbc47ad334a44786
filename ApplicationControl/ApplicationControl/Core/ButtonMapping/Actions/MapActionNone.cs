/*
 * Action for a button with no mapping. It holds no state, so its display name is the localized
 * no-mapping text and cloning just creates a new instance.
 */
using ResourceManagement;

namespace ApplicationControl.Core.ButtonMapping.Actions
{
    public class MapActionNone : MapActionBase
    {
        /// <summary>
        /// Hides the base class constant with its own value.
        /// </summary>
        public new const string BackwardCompatableType = "none";
        public override string DisplayName => Localization.Get("ButtonMapping.Main.NoMapping");

        public string DisplayDetails => null;

        public override MapActionBase CloneDeep()
        {
            return new MapActionNone();
        }
    }
}
