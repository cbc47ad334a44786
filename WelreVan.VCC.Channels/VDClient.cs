using System;
using log4net;
using System.Reflection;
using System.IO;


namespace WelreVan.VCC.Channels
{
    /// <summary>
    /// Channel over a remote-desktop virtual channel, reached through the native vdmClientEntry
    /// library. Each instance is bound to one process id and one channel selector.
    /// </summary>
    public class VDClient : ICommunicationChannel
    {
        private static ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected virtual ILog _log {get { return _logger; } }
        private static string _name = MethodBase.GetCurrentMethod().DeclaringType.Name;


        /// <summary>
        /// Kept in a static field so the delegate passed to native code stays referenced and is not
        /// garbage-collected while the library can still call it.
        /// </summary>
        private static VdmClientEntryWrapper.LogCallback vdmClientEntryLogger = (int level, string message)=>
         {
             dllLog((VdmClientEntryWrapper.LogLevel)level, message);
         };


        /// <summary>
        /// Maps native log levels onto log4net. Levels outside 0 to 3 are dropped.
        /// </summary>
        private static void dllLog(VdmClientEntryWrapper.LogLevel level, string message) 
        {


            switch (level)
            {

                case VdmClientEntryWrapper.LogLevel.Debug:
                    _logger.Debug(message);
                    break;
                case VdmClientEntryWrapper.LogLevel.Info:
                    _logger.Info(message);
                    break;
                case VdmClientEntryWrapper.LogLevel.Warn:
                    _logger.Warn(message);
                    break;
                case VdmClientEntryWrapper.LogLevel.Error:
                    _logger.Error(message);
                    break;
                default:
                    break;
            }
        
        }

        /// <summary>
        /// Runs once, before any VDClient or SsoVDClient is created, so native log output reaches
        /// this logger from the first call.
        /// </summary>
        static VDClient()
        {
            //Logger for VdmClientEntry.dll
           
            VdmClientEntryWrapper.VdmSetLogCallback(vdmClientEntryLogger);
        }


        protected virtual int _channelEnum { get { return (int)VdmClientEntryWrapper.ChannelEnum.ClientWelreVanVirtualChannel; } }

        /// <summary>
        /// A non-positive ready code maps to these values by its absolute value. Order matters
        /// because IsReady compares with &gt;= Ready.
        /// </summary>
        public enum ChannelStatus
        {
            DriverNotLoaded = 0,
            ChannelNotConnected = 1,
            Ready = 2,
            Unknown = 3

        }


        public VDClient( uint procId)
        {
            _procId = procId;
        }



        private ChannelStatus GetChannelStatus()
        {
            // A positive result means ready. Zero or a negative result carries the status as its
            // magnitude: 0 is DriverNotLoaded, -1 is ChannelNotConnected, and -7 falls through to
            // Unknown.
            int readyStatus = VdmClientEntryWrapper.VdmIsChannelReady(_channelEnum, _procId);
            if (readyStatus > 0)
            {
                return ChannelStatus.Ready;
            }
            else
            {
                int sign = Math.Abs(readyStatus);
                //if not a valid enum, assume unknown
                if (Enum.IsDefined(typeof(ChannelStatus), sign))
                {
                    return (ChannelStatus)sign;
                }
                else
                {
                    return ChannelStatus.Unknown;
                }
            }
             
        }

        /// <summary>
        /// The positive ready value becomes ChannelMaxPacketSize. The chunker then subtracts 16
        /// header bytes from it. Throws if the channel is already opened or not ready.
        /// </summary>
        public void Open()
        {
            if (IsOpened) throw new Exception("VDMClientEntry channel is already opened");

            int retry = 0;
            retry = VdmClientEntryWrapper.VdmIsChannelReady(_channelEnum, _procId);
            if (retry > 0)
            {
                this._channelMaxPacketSize = retry;
            }
            else
            {
                throw new IOException("VDMClientEntry channel not ready");
            }

            IsOpened = true;
           
        }

        public bool IsOpened { get; private set; }

        public bool IsReady 
        { 
            get 
            {
                return GetChannelStatus() >= ChannelStatus.Ready;
            } 
        }

        public string Status
        {
            get
            {
                return GetChannelStatus().ToString();
            }
        }

        public string ID { get { return _procId.ToString(); } }

        public virtual string Name
        {
            get
            {
                return _name;
            }

        }
        

        private int _channelMaxPacketSize;
        private uint _procId;

        public int ChannelMaxPacketSize
        {
            get
            {
                return _channelMaxPacketSize;
            }
        }

        public int Read(out byte[] data)
        {
            int retVal = 0;
            data = null;

            // Channel Entry
            ushort length = (ushort)_channelMaxPacketSize;
            // On input, length holds the buffer capacity. The native call writes back the number
            // of bytes actually read.
            var buffer = new byte[length];

            if (!VdmClientEntryWrapper.VdmReadFromChannel(_channelEnum, _procId, buffer, ref length)) throw new ChannelDisconnectedException();

            // When nothing was read, data stays null and 0 is returned, which the read loop skips.
            if (length > 0)
            {
                Array.Resize(ref buffer, length);
                data = buffer;
                retVal = buffer.Length;
            }
            return retVal;
        }

        public bool Write(byte[] data, int length)
        {
            // Only a negative result makes Write return false. A backlog above 4 is logged as a
            // warning but still counts as sent.
            int retVal = VdmClientEntryWrapper.VdmWriteToChannel(_channelEnum, _procId, data, (ushort)(length));
            if (retVal < 0) // some error
            {
                _log.ErrorFormat("Channel[{0}] WriteToChannel returned error code {1}", _procId, retVal);
            }
            else if(retVal > 4) // queue size, not an error
            {
                _log.WarnFormat("Channel[{0}] WriteToChannel queue size is {1}", _procId, retVal);
            }


            return (retVal >= 0);
        }

        /// <summary>
        /// The disconnect call takes only the channel selector, not the process id.
        /// </summary>
        public void Close()
        {
            if (!IsOpened) return;

            VdmClientEntryWrapper.VdmClientDisconnect(_channelEnum);
            IsOpened = false;
        }
    }
}
