// Stand-in for the remote-session end of a virtual channel: one loopback TCP connection from the
// channel driver stand-in (stubs/VdmClientEntry), after its hello. Each packet is a 16-bit
// little-endian length and the bytes, as the driver writes and reads them.
using System;
using System.Buffers.Binary;
using System.IO;
using System.Net.Sockets;
using WelreVan.VCC.Channels;

namespace RemoteSessionHelper
{
    public class VirtualChannelEnd : ICommunicationChannel
    {
        readonly TcpClient _client;
        readonly Stream _stream;
        readonly object _writeSync = new object();
        volatile bool _closed;

        public VirtualChannelEnd(TcpClient client, int channel, uint procId, int maxPacketSize)
        {
            _client = client;
            _stream = client.GetStream();
            Channel = channel;
            ID = procId.ToString();
            ChannelMaxPacketSize = maxPacketSize;
        }

        public int Channel { get; }
        public string ID { get; }
        public string Name => "VirtualChannel" + Channel;
        public bool IsOpened { get; private set; }
        public bool IsReady => !_closed;
        public string Status => _closed ? "ChannelNotConnected" : "Ready";
        public int ChannelMaxPacketSize { get; }

        /// <summary>The connection is made when the driver connects; opening only marks it in use.</summary>
        public void Open()
        {
            if (_closed) throw new IOException("Channel[" + ID + "](" + Name + ") is closed");
            IsOpened = true;
        }

        /// <summary>Waits for the next packet; throws once the program has closed the channel.</summary>
        public int Read(out byte[] data)
        {
            var header = new byte[2];
            if (!ReadAll(header))
                throw new ChannelDisconnectedException();
            data = new byte[BinaryPrimitives.ReadUInt16LittleEndian(header)];
            if (!ReadAll(data))
                throw new ChannelDisconnectedException();
            return data.Length;
        }

        public bool Write(byte[] data, int length)
        {
            var packet = new byte[2 + length];
            BinaryPrimitives.WriteUInt16LittleEndian(packet, checked((ushort)length));
            Array.Copy(data, 0, packet, 2, length);
            lock (_writeSync)
            {
                _stream.Write(packet, 0, packet.Length);
            }
            return true;
        }

        public void Close()
        {
            _closed = true;
            IsOpened = false;
            _client.Close();
        }

        bool ReadAll(byte[] buffer)
        {
            try
            {
                _stream.ReadExactly(buffer);
                return true;
            }
            catch (Exception e) when (e is EndOfStreamException || e is IOException || e is ObjectDisposedException)
            {
                return false;
            }
        }
    }
}
