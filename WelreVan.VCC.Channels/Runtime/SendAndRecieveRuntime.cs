using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Collections.Concurrent;
using log4net;

namespace WelreVan.VCC.Channels.Runtime
{
    //Note: this runtime class does not currently support multiple requests in flight at once
    public class SendAndRecieveRuntime : BaseRuntime
    {
        private static ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);


        /// <summary>
        /// The last packet seen. A packet continues the message only if it has the same MsgNumber
        /// and the next ChunkNumber.
        /// </summary>
        private int _prevChunkMsgId;
        private int _prevChunkNum;
        private bool _bufferIntact;

        /// <summary>
        /// Id ranges are 0 to 9999 for unsynchronized requests, 10000 to 19999 for synchronized
        /// ones, and 20000 to 29999 for replies.
        /// </summary>
        private int requestId = 0;
        private int replyId = 0;
        public const int IDREQUEST = 10000;
        private const int IDREPLY = 20000;

        private List<byte> _messageBuffer = new List<byte>();

        public SendAndRecieveRuntime()
        {
        }

        /// <summary>
        /// Every packet carries the caller's messageId as its MsgNumber.
        /// </summary>
        public void SendRequest(byte[] data, int messageId)
        {

            SendMsg(data, messageId);
            _log.Debug(string.Format("SendRequest: Channel[{0}]({1}) Sent Call:MsgNumber {2} MsgData[{3}]", _channel.ID, _channel.Name, messageId, data.Length));
        }


        /// <summary>
        /// Sends all of data under a new reply id and returns that id.
        /// </summary>
        public int SendResponse(byte[] data, int length)
        {

            var msgId = GetNextReplyId();
            SendMsg(data, msgId);
            _log.Debug(string.Format("SendResponse: Channel[{0}]({1}) Sent Resp:MsgNumber {2} MsgData[{3}]", _channel.ID, _channel.Name, msgId, data.Length));

            return msgId;
        }


        public Action<int, byte[]> DataDispatch { private get; set; }  


        /// <summary>
        /// FirstOrDefault stops at the first packet whose send fails, so later packets are not
        /// sent. Holding the write lock for the whole loop keeps packets from two messages from
        /// interleaving.
        /// </summary>
        private void SendMsg(byte[] data, int messageId)
        {

            try
            {
                lock (_channelWriteSync)
                {
                    DataChunker.Chunk(data, _channel.ChannelMaxPacketSize, messageId).FirstOrDefault(
                      (d) =>
                      {
                          _log.Debug(string.Format("SendMsg: Channel[{0}]({1}) Send MsgNumber {2} Packet {3}/{4} PacketData[{5}]", _channel.ID, _channel.Name, messageId, d.ChunkNumber, d.TotalChunk, d.PayloadLength));

                          return !SendBytes(d.ToByteArray());
                      });
                }
            }
            catch (Exception ex)
            {
                _log.Error(string.Format("SendMsg Channel[{0}]({1}) MsgNumber {2} Exception: {3} {4}", _channel.ID, _channel.Name, messageId, ex.GetType(), ex.Message));
                StopRuntime(ex);
            }
        }



        /// <summary>
        /// Reset for each connection, so a packet from an earlier session cannot count as a
        /// continuation.
        /// </summary>
        protected override void StartingRead()
        {
            _prevChunkMsgId = 0;
            _prevChunkNum = 0;
        }


        protected override void ProcessMsg(byte[] msg)
        {
            DataPacket dp = new DataPacket();

            try
            {
                dp.Initialize(msg);
            }
            catch (Exception ex)
            {
                _log.Error(String.Format("Channel[{0}]({1}) DataPacket.Initialize exception; this data might be incorrect: MsgNumber {2} Packet {3}/{4} Payload[{5}]", _channel.ID, _channel.Name, dp.MsgNumber, dp.ChunkNumber, dp.TotalChunk, dp.PayloadLength));
                throw;
            }


            // An empty payload throws. The read loop logs it and keeps reading.
            if ((dp.PayLoad?.Length ?? 0) == 0)
            {
                var ex = "Empty payload.";
                _log.Error("Channel[" + _channel.ID + "](" + _channel.Name + ") DataPacket error: " + ex);
                throw new NullReferenceException(ex);
            }


            _log.Debug(String.Format("Channel[{0}]({1}) Process MsgNumber {2} Packet {3}/{4} Payload[{5}] (Previous: MsgNumber {6} Packet {7})", _channel.ID, _channel.Name, dp.MsgNumber, dp.ChunkNumber, dp.TotalChunk, dp.PayloadLength, _prevChunkMsgId, _prevChunkNum));

            if (dp.MsgNumber == _prevChunkMsgId && dp.ChunkNumber == _prevChunkNum + 1)
            {
                _messageBuffer.AddRange(dp.PayLoad.ToArray());
            }
            else if (dp.ChunkNumber == 1)
            {
                _messageBuffer = new List<byte>();
                _messageBuffer.AddRange(dp.PayLoad.ToArray());
                _bufferIntact = true;
            }
            else
            {
                // Only logged, not thrown. This packet's payload is not added to the buffer.
                _bufferIntact = false;
                var ex = string.Format("Can't follow previous message: MsgNumber {0} Packet {1}", _prevChunkMsgId, _prevChunkNum);
                _log.Error("Channel[" + _channel.ID + "](" + _channel.Name + ") DataPacket Error: " + ex);

                logException(dp, new ArgumentException(ex));
            }


            //if this is the last packet in the chunk, the message is complete. produce the event
            if (dp.ChunkNumber == dp.TotalChunk && _bufferIntact)
            {
                _log.DebugFormat(string.Format("ProcessMsg: Channel[{0}]({1}) Dispatch MsgNumber {2} MsgData[{3}]", _channel.ID, _channel.Name, dp.MsgNumber, _messageBuffer.Count));

                try
                {
                    DataDispatch?.Invoke(dp.MsgNumber,_messageBuffer.ToArray());
                }
                catch (Exception ex)
                {
                    logException(dp, ex);

                }
            }

            // Updated for every packet, including out-of-order ones, so the next packet is
            // compared with this one.
            _prevChunkMsgId = dp.MsgNumber;
            _prevChunkNum = dp.ChunkNumber;
        }

        private void logException(DataPacket dataPacket, Exception ex)
        {
            var sb = new StringBuilder();

            while (ex != null)
            {
                sb.Append("[" + ex.GetType().ToString() + " '" + ex.Message + "'" + ex.StackTrace?.Replace("\r\n", "") + "]");
                ex = ex.InnerException;
            }

            _log.Error(String.Format("Channel[{0}]({1}) ProcessMsg Exception: {2} MsgNumber {3} Packet {4}/{5} Payload[{6}] (Previous: MsgNumber {7} Packet {8})", _channel.ID, _channel.Name, sb.ToString(), dataPacket.MsgNumber, dataPacket.ChunkNumber, dataPacket.TotalChunk, dataPacket.PayloadLength, _prevChunkMsgId, _prevChunkNum));
            _log.Error(String.Format("  (exception on MsgNumber {0}, Payload   <{1}>)", dataPacket.MsgNumber, Convert.ToBase64String(dataPacket.PayLoad)));
            _log.Error(String.Format("  (exception on MsgNumber {0}, MsgBuffer <{1}>)", dataPacket.MsgNumber, Convert.ToBase64String(_messageBuffer.ToArray())));

        }



        /// <summary>
        /// Counts wrap every 10000: the 10001st call gives 10001 % 10000 = 1, or 10001 when synch
        /// is true.
        /// </summary>
        public int GetNextRequestId(bool synch)
        {
            if (synch)
            {
                return (System.Threading.Interlocked.Increment(ref requestId) % IDREQUEST) + IDREQUEST;
            }
            else
            {
                return System.Threading.Interlocked.Increment(ref requestId) % IDREQUEST;
            }
        }


        private int GetNextReplyId()
        {

            return (System.Threading.Interlocked.Increment(ref replyId) % IDREQUEST) + IDREPLY;
        }



    }
}
