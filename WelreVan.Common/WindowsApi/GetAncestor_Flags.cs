namespace WelreVan.Common.WindowsApi
{
    /// <summary>
    /// Which ancestor GetAncestor returns.
    /// </summary>
    public enum GetAncestor_Flags
    {
        GetParent = 1,
        GetRoot = 2,
        GetRootOwner = 3
    }
}
