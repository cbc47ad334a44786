namespace Configuration.Core
{
    /// <summary>
    /// The kinds of host the client can run under.
    /// </summary>
    public enum HostType
    {
        /// <summary>
        /// Local is the first member, so it is the value 0 and also the default.
        /// </summary>
        Local,
        RDP,
        XenApp,
        XenDesktop,
        VmWare,
        /// <summary>
        /// A machine of its own (not a remote or virtual desktop): the local host.
        /// </summary>
        Dedicated = Local
    };
}
