using System;
using System.Linq;
using System.Net.Sockets;
using System.Net;
using log4net;
using System.Reflection;

namespace WelreVan.VCC.Channels
{
    //
    // Listens for TCP Client to connect
    //
    public class TCPServer : ICommunicationChannel
    {
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static string _name =  MethodBase.GetCurrentMethod().DeclaringType.Name;

        TcpListener server;
        TcpClient channel;

        /// <summary>
        /// Same port that TCPClient connects to.
        /// </summary>
        const int _port = 13001;

        /// <summary>
        /// Same limit as TCPClient: 2044 + 0 fits the 2048-byte read, leaving 2028 payload bytes
        /// per packet.
        /// </summary>
        private int channelMaxPacketSize = 2044;

        private readonly object sync = new object();
        private readonly object clientSync = new object();


        public string ID { get { return _port.ToString(); } }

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
                // Opened from Open until Close, as VDClient is, even after the client has gone, so
                // that Close still stops the listener.
                return server != null;
            }
        }

        public bool IsReady { get { return true; } }

        public string Status { get { return "Ready"; } }

        public int ChannelMaxPacketSize
        {
            get
            {
                return channelMaxPacketSize;
            }
        }

        /// <summary>
        /// Blocks until one client connects, and only that client is served. While the listener
        /// exists, a second Open returns at once.
        /// </summary>
        public void Open()
        {
            if (server != null) return;
            server = new TcpListener(IPAddress.Loopback, _port);
            server.Start();
            channel = server.AcceptTcpClient();
            if (channel == null)
            {
                throw new Exception("AcceptTcpClient returned null");
            }
        }



        /// <summary>
        /// Copies out only the received bytes, so the return value equals data.Length. Zero bytes
        /// means the peer closed the stream, and data is left null.
        /// </summary>
        public int Read(out byte[] data)
        {
            byte[] readData = new byte[2048];
            int readBytes = ReadPacket(channel.GetStream(), readData);
            if (readBytes == 0)
            {
                data = null;
            }
            else
            {
                data = new byte[readBytes];
                Array.Copy(readData, data, readBytes);
            }
            return readBytes;
        }

        public bool Write(byte[] data, int length)
        {
            channel.GetStream().Write(data, 0, length);
            return true;
        }

        /// <summary>
        /// Does nothing unless Open created the listener. Clearing server lets a later Open listen
        /// again.
        /// </summary>
        public void Close()
        {
            
            if (server == null) return;
            
            // TcpClient.Close also closes its stream; GetStream throws once the client has gone.
            // channel is null when Start or AcceptTcpClient failed in Open.
            channel?.Close();
 

            server.Stop();
            server = null;
        }


        /// <summary>
        /// TCP is a byte stream, so one read takes exactly one DataPacket: its 16-byte header, then
        /// the payload length the header gives. Returns fewer bytes only when the peer closed.
        /// </summary>
        internal static int ReadPacket(System.IO.Stream stream, byte[] buffer)
        {
            int read = ReadFully(stream, buffer, 0, Runtime.DataPacket.SizeOfMetadata);
            if (read < Runtime.DataPacket.SizeOfMetadata)
            {
                return read;
            }
            int payloadLength = Math.Min(BitConverter.ToInt32(buffer, 8), buffer.Length - read);
            return read + ReadFully(stream, buffer, read, payloadLength);
        }

        private static int ReadFully(System.IO.Stream stream, byte[] buffer, int offset, int count)
        {
            int total = 0;
            while (total < count)
            {
                int n = stream.Read(buffer, offset + total, count - total);
                if (n == 0)
                {
                    break;
                }
                total += n;
            }
            return total;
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
