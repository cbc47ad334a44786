/*
 * Frames a message payload behind a one-byte type header, and a response adds a four-byte
 * ResponseId after the type, so ToByteArray writes the layout that Initialize reads back.
 */
using System;

namespace WelreVan.VCC.Service.MessageDispatcher
{
    internal struct DispatchData
    {
        public const byte REQUEST = 1;
        public const byte RESPONSE = 2;
        public void Initialize(byte[] data)
        {
            Type = data[0];
            // Any type byte other than REQUEST gets the five-byte header, but only RESPONSE reads
            // the id; a five-byte response leaves size 0 and MessageData empty.
            int headerSize = (Type == REQUEST) ? 1 : 5;
            if (Type == RESPONSE)
            {
                ResponseId = BitConverter.ToInt32(data, 1);
            }
            else
            {
                ResponseId = 0;
            }
            int size = data.Length - headerSize;
            MessageData = new byte[size];
            if (size > 0)
            {
                Array.Copy(data, headerSize, MessageData, 0, size);
            }
        }
        public DispatchData(byte[] data, int responseId)
        {
            // A responseId of 0 marks a request; any other value marks a response.
            Type = (byte)((responseId == 0) ? REQUEST : RESPONSE);
            ResponseId = responseId;
            MessageData = data;
        }
        public byte[] ToByteArray()
        {
            int headerSize = (Type == REQUEST) ? 1 : 5;
            // Example: a response with id 7 and 3 payload bytes gives 1 + 4 + 3 = 8 bytes; a null
            // payload gives just the header.
            byte[] bytes = new byte[headerSize + ((MessageData == null) ? 0 : MessageData.Length)];
            bytes[0] = Type;
            if (Type == RESPONSE)
            {
                Array.Copy(BitConverter.GetBytes(ResponseId), 0, bytes, 1, 4);
            }
            if (MessageData != null)
            {
                Array.Copy(MessageData, 0, bytes, headerSize, MessageData.Length);
            }
            return bytes;
        }
        public byte[] MessageData { get; private set; }
        public byte Type { get; private set; }
        public int ResponseId { get; private set; }
    }
}
