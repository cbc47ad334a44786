using System;
using System.Collections.Generic;

namespace WelreVan.VCC.Channels.Runtime
{
    public class DataChunker
    {
        /// <summary>
        /// Splits data so that each payload plus the 16-byte header fits within maxChannelSize. For
        /// example, 5000 bytes at size 2044 gives payloads of 2028, 2028 and 944, numbered 1 to 3.
        /// Empty data gives no packets, and a single packet shares the caller's array.
        /// </summary>
        public static List<DataPacket> Chunk(byte[] dataToChunk, int maxChannelSize, int msgNum)
        {

            var chunkList = new List<DataPacket>();

            int metaDataSize = DataPacket.SizeOfMetadata;

            // -16 bytes for metadata 
            int sizeOfChunk = maxChannelSize - metaDataSize;

            int totalChunk = (dataToChunk.Length / sizeOfChunk) + (((dataToChunk.Length % sizeOfChunk) > 0) ? 1 : 0);

            int curPos = 0;
            int size = dataToChunk.Length > sizeOfChunk ? sizeOfChunk : dataToChunk.Length;
            int chunkNumber = 1;


            for (int i = 0; i < totalChunk; i++)
            {
                DataPacket chunk = new DataPacket();

                chunk.MsgNumber = msgNum;
                chunk.ChunkNumber = chunkNumber;
                chunk.PayloadLength = size;
                chunk.TotalChunk = totalChunk;


                if (totalChunk > 1)
                {
                    byte[] chunkData = new byte[size];
                    Array.Copy(dataToChunk, curPos, chunkData, 0, size);
                    chunk.PayLoad = chunkData;
                }
                else
                {
                    chunk.PayLoad = dataToChunk;
                }

                chunkList.Add(chunk);

                //New Position for the next part of the Source Array
                curPos += size;
                //Calculate size of the next data chunk
                size = (size + curPos) > dataToChunk.Length ? (dataToChunk.Length - curPos) : size;
                ++chunkNumber;
            }

            return chunkList;
        }
    }
}
