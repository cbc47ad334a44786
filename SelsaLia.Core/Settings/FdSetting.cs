namespace SelsaLia.Core.Settings
{
    /// <summary>
    /// The user settings that choose where per-user state such as window positions is kept: a
    /// value of "global" keeps it for the machine rather than for the login name.
    /// </summary>
    public enum FdSetting
    {
        WindowLocation,
        UserType,
    }
}
