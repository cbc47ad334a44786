using System;

namespace WelreVan.VCC.Channels
{
    /// <summary>
    /// Thrown by VDClient.Read when the native read returns false, which the read loop treats as a
    /// disconnect.
    /// </summary>
    public class ChannelDisconnectedException : Exception
    {
        public ChannelDisconnectedException() : base() { }
    }
}
