using System.Net;
using System.Net.Sockets;
using System.Reflection;
using log4net;

namespace WelreVan.VCC.Channels
{
    //
    // Connects to TCP Server
    //
    public class TCPClient : ICommunicationChannel
    {
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static string _name = MethodBase.GetCurrentMethod().DeclaringType.Name;

        private TcpClient channel; 

        private const string _hostname = "localhost";
        private const int _port = 13001;

        /// <summary>
        /// Whole packets must fit the 2048-byte read buffer. After the chunker's 16-byte header,
        /// each packet carries at most 2044 - 16 = 2028 payload bytes.
        /// </summary>
        private int channelMaxPacketSize = 2044;

        private readonly  object sync = new object();

        public string ID { get { return string.Format("{0}:{1}", _hostname, _port); } }

        public string Name
        {
            get
            {
                return _name;
            }
        }


        public bool IsOpened
        {
            get
            {
                // Opened from Open until Close, as VDClient is, even after the server has gone.
                return channel != null;
            }
        }

        public int ChannelMaxPacketSize
        {
            get
            {
                return channelMaxPacketSize;
            }
        }

        public bool IsReady { get { return true; } }

        public string Status { get { return "Ready"; } }

        public void Open()
        {
            lock(sync)
            { 
                // A second Open is a no-op. Close sets channel to null, so a later Open connects
                // again.
                if (channel != null) return;
                channel = new TcpClient();
                channel.Connect(TCPClient._hostname, TCPClient._port );
            }

        }
 
        /// <summary>
        /// Returns the whole 2048-byte array, but only the first count bytes are valid. The packet
        /// header's PayloadLength tells readers where the data ends.
        /// </summary>
        public int Read(out byte[] data)
        {
            data = new byte[2048];
            return TCPServer.ReadPacket(channel.GetStream(), data);
        }

        public bool Write(byte[] data, int length)
        {
            channel.GetStream().Write(data,0,length);
            return true;
        }

        public void Close()
        {
            lock (sync)
            {
                // TcpClient.Close also closes its stream; GetStream throws once the server has gone.
                channel.Close();
                channel = null;
            }
        }


        private static long ConvertIPToLong(string ipAddress)
        {
            IPAddress address;
            if (IPAddress.TryParse(ipAddress, out address))
            {
                byte[] ipAddressBytes = address.GetAddressBytes();
                long ipLongValue = ipAddressBytes[0] << 24 |
                                ipAddressBytes[1] << 16 |
                                ipAddressBytes[2] << 8 |
                                ipAddressBytes[3];
                return ipLongValue;
            }
            return 0L;
        }

    }
}
