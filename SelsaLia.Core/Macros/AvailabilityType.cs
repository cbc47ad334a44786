namespace SelsaLia.Core.Macros
{
    /// <summary>
    /// Where a command or command group can be used.
    /// </summary>
    public enum AvailabilityType
    {
        Everywhere,
        Application,
        ApplicationBlacklist,
        WindowTitle,
        ParentGroup,
        Unknown
    }
}
