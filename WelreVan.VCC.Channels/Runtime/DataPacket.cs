using System;
using System.Text;

namespace WelreVan.VCC.Channels.Runtime
{
    /// <summary>
    /// The wire format is four Int32 values in machine byte order (MsgNumber, ChunkNumber,
    /// PayloadLength, TotalChunk), 16 bytes in all, followed by the payload.
    /// </summary>
    public struct DataPacket
    {

        public int MsgNumber;   
        public int ChunkNumber; 
        public int PayloadLength;
        public int TotalChunk;
        public byte[] PayLoad; // Payload 

        public const int SizeOfMetadata = 16;

        /// <summary>
        /// Bytes after the payload are ignored. Throws if fewer than 16 header bytes are present,
        /// or if fewer than PayloadLength bytes follow the header.
        /// </summary>
        public void Initialize(byte[] sourceBytes)
        {

            int pos = 0;

            MsgNumber = BitConverter.ToInt32(sourceBytes, pos);
            pos += 4;

            ChunkNumber = BitConverter.ToInt32(sourceBytes, pos);
            pos += 4;

            PayloadLength = BitConverter.ToInt32(sourceBytes, pos);
            pos += 4;

            TotalChunk = BitConverter.ToInt32(sourceBytes, pos);
            pos += 4;

            if (sourceBytes.Length < pos + PayloadLength) { throw new ArgumentOutOfRangeException("PayloadLength", string.Format("PayloadLength is {0} but MsgNumber {1} payload is only {2} bytes", PayloadLength, MsgNumber, sourceBytes.Length - pos)); }

            PayLoad = new byte[PayloadLength];
            Array.Copy(sourceBytes, pos, PayLoad, 0, PayloadLength);
        }


        public byte[] ToByteArray()
        {

            Byte[] bytes = new byte[SizeOfMetadata + PayloadLength];

            int pos = 0;

            Array.Copy(BitConverter.GetBytes(MsgNumber), 0, bytes, pos, 4);
            pos += 4;
            Array.Copy(BitConverter.GetBytes(ChunkNumber), 0, bytes, pos, 4);
            pos += 4;
            Array.Copy(BitConverter.GetBytes(PayloadLength), 0, bytes, pos, 4);
            pos += 4;
            Array.Copy(BitConverter.GetBytes(TotalChunk), 0, bytes, pos, 4);
            pos += 4;
            Array.Copy(PayLoad, 0, bytes, pos, PayloadLength);

            return bytes;
        }
    }
}
