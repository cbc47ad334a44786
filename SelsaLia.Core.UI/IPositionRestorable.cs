namespace SelsaLia.Core.UI
{
    /// <summary>
    /// A page whose window frame is stored under WindowPrefix and restored when it opens again.
    /// </summary>
    public interface IPositionRestorable
    {
        string WindowPrefix { get; }

        bool ShouldPersistLocation { get; }

        bool ShouldRestoreLocation { get; }

        /// <summary>
        /// True when windows of this kind share one stored frame.
        /// </summary>
        bool WindowLocationSharable { get; }
    }
}
