namespace ApplicationInterfaceLib.Core
{
    /// <summary>
    /// Window-system calls in the shape of the Windows user32 API, served by the host or by a
    /// remote helper.
    /// </summary>
    public interface IUser32Proxy
    {
    }
}
