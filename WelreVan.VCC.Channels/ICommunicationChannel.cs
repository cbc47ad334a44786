namespace WelreVan.VCC.Channels
{
    public interface ICommunicationChannel
    {
        string ID { get; }
        string Name { get; }
        bool IsOpened { get; }
        bool IsReady { get; }
        string Status { get;  }


        void Open();

        int ChannelMaxPacketSize { get; }

        /// <summary>
        /// Returns the byte count read. An implementation may throw when the connection is lost.
        /// </summary>
        int Read(out byte[] data);
        bool Write(byte[] data, int length);

        void Close();
    }
}
