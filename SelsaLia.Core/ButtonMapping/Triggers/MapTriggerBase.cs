namespace SelsaLia.Core.ButtonMapping.Triggers
{
    /// <summary>
    /// What starts a mapped action: a key or a device button. Two triggers are equal when they are
    /// of the same kind and name the same key or button.
    /// </summary>
    public abstract class MapTriggerBase
    {
        public abstract TriggerDeviceType DeviceType { get; }

        /// <summary>
        /// The key or button as shown to the user.
        /// </summary>
        public abstract string DisplayName { get; }

        public abstract MapTriggerBase CloneDeep();

        public override string ToString()
        {
            return DisplayName;
        }

        public override bool Equals(object obj)
        {
            var other = obj as MapTriggerBase;
            return other != null && other.GetType() == GetType() && other.DisplayName == DisplayName;
        }

        public override int GetHashCode()
        {
            return DisplayName?.GetHashCode() ?? 0;
        }
    }
}
