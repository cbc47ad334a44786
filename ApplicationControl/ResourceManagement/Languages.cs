namespace ResourceManagement
{
    /// <summary>
    /// Named by a using alias in SelsaLia.Core.UI's enrollment view models; they use no member of it yet.
    /// </summary>
    public static class Languages
    {
    }
}
