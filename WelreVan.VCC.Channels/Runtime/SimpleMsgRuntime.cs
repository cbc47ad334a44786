using System;
using System.Reflection;
using log4net;

namespace WelreVan.VCC.Channels.Runtime
{
    /// <summary>
    /// Passes each read straight to MsgDispatch, with no packet header and no reassembly. Send
    /// writes the bytes exactly as given.
    /// </summary>
    public class SimpleMsgRuntime :BaseRuntime
    {
        private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public delegate void MsgDispatchHandler(byte[]data);

        public bool Send(byte[] data)
        {
            return SendBytes(data);
        }


        public MsgDispatchHandler MsgDispatch  {private get; set; }  

        /// <summary>
        /// No per-connection state to reset.
        /// </summary>
        protected override void StartingRead()
        {
         
        }

        protected override void ProcessMsg(byte[] msg)
        {
 
            if ((msg?.Length ?? 0) == 0)
            {
                log.Error("ProcessMsg Error: Empty data buffer");
                throw new NullReferenceException("ProcessMsg Error: Empty data buffer");
            }


            MsgDispatch?.Invoke(msg);
        
        }
    }
}
