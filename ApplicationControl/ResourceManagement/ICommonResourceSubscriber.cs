namespace ResourceManagement
{
    /// <summary>
    /// Receives the shared resources from CommonResourceProvider: once when it subscribes, and
    /// again each time one of its DesiredResources changes.
    /// </summary>
    public interface ICommonResourceSubscriber
    {
        CommonResources DesiredResources { get; }

        void UpdateCommonResources(CommonResourcesBundle bundle);
    }
}
