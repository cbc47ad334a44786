using ApplicationControl.Core.ButtonMapping.Actions;
using SelsaLia.Core.ButtonMapping.Triggers;

namespace SelsaLia.Core.ButtonMapping
{
    /// <summary>
    /// One button mapping: the action run when the trigger fires. Inherited mappings come from the
    /// user's group or account; a local shadow is the user's own copy that replaces an inherited
    /// one. Two mappings are equal when trigger, action and origin are equal.
    /// </summary>
    public class Mapping
    {
        public MapTriggerBase Trigger { get; set; }

        public MapActionBase Action { get; set; }

        public string InheritedFrom { get; set; }

        public bool IsInherited => !string.IsNullOrEmpty(InheritedFrom);

        public bool IsLocalShadow { get; set; }

        /// <summary>
        /// The stored JSON of a mapping that could not be read; it is saved back unchanged.
        /// </summary>
        public string FailingJson { get; set; }

        public bool DeserializationFailed => FailingJson != null;

        public LockData LockData { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as Mapping;
            if (other == null)
            {
                return false;
            }

            if (DeserializationFailed || other.DeserializationFailed)
            {
                return FailingJson == other.FailingJson;
            }

            return Equals(Trigger, other.Trigger) && Equals(Action, other.Action) && InheritedFrom == other.InheritedFrom;
        }

        public override int GetHashCode()
        {
            return Trigger?.GetHashCode() ?? FailingJson?.GetHashCode() ?? 0;
        }
    }
}
