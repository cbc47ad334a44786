using System;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using WelreVan.VCC.Channels;

namespace WelreVan.VCC.Channels.Runtime
{
    /// <summary>
    /// Carries the exception that caused the stop. It is raised after the runtime has already been
    /// stopped.
    /// </summary>
    public class ChannelDisconnectedEventArgs : EventArgs
    {
        public readonly Exception e;
        public ChannelDisconnectedEventArgs(Exception ex)
        {
            e = ex;
        }
    }

    /// <summary>
    /// Owns one channel and one background read thread, and subclasses decode each read in
    /// ProcessMsg. startStopLock serializes start and stop, and _channelWriteSync serializes
    /// writes.
    /// </summary>
    public  abstract class BaseRuntime
    {
        private static ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public event EventHandler<ChannelDisconnectedEventArgs> ChannelDisconnected;

        /// <summary>
        /// Protected so a subclass can hold it across a multi-packet write. SendBytes takes it
        /// again, which Monitor allows on the same thread.
        /// </summary>
        protected readonly object _channelWriteSync = new object();
        private readonly object startStopLock = new object();

        private Thread _readThread;
        private volatile bool _readThreadContinue;

        protected ICommunicationChannel _channel;

        protected BaseRuntime()
        {
            IsStarted = false;
        }

        public bool IsStarted { get; private set; }

        /// <summary>
        /// Never throws on a write failure. Any exception stops the runtime, raises
        /// ChannelDisconnected and returns false.
        /// </summary>
        public bool SendBytes( byte[] data)
        {
            bool ret = false;

            try
            {
                lock (_channelWriteSync)
                {
                    _log.Debug(string.Format("SendBytes: Channel[{0}]({1}) Write Msg[{2}]", _channel.ID, _channel.Name, data.Length));
                    ret = _channel.Write(data, data.Length);
                }
            }
            catch (Exception ex)
            {
                _log.Warn(string.Format("SendBytes Channel[{0}]({1}) Send Exception: {2} {3}", _channel.ID, _channel.Name, ex.GetType(), ex.Message));
                StopRuntime(ex);
            }

            return ret;
        }

        /// <summary>
        /// Opens the channel only if it is not already open, and does nothing while the runtime is
        /// started. On failure it closes the channel, stops the reader and rethrows.
        /// </summary>
        public void StartRuntime(ICommunicationChannel channel)
        {
            _log.Info("Starting runtime. Channel["+ channel?.ID + "](" + channel.Name + ")");
           
            

            lock (startStopLock)
            {
                if (!IsStarted)
                {
                    try
                    {
                        if (!channel.IsOpened)
                        {
                            channel.Open();
                            _log.Info(string.Format("Communication Channel[{0}]({1}) Opened, Size {2}", channel.ID, channel.Name, channel.ChannelMaxPacketSize));
                        }

                        // Must be set before StartRead, because the read thread and its log lines
                        // use _channel.
                        _channel = channel;

                        StartRead();

                        // Set only after the thread is running, so a failure above leaves
                        // IsStarted false.
                        IsStarted = true;

                        _log.Info("Started Runtime Channel[" + channel.ID +"](" + channel.Name +")");

                        
                    }
                    catch (Exception ex)
                    {
                        _log.Warn(string.Format("StartRuntime Channel[{0}]({1}) Failed: {2} - {3}", channel.ID, channel.Name, ex.GetType(), ex.Message));
                        if (channel.IsOpened)
                        {
                            channel.Close();
                            _log.Info("Communication Channel[" + channel.ID + "](" + channel.Name + ") Closed");
                        }
                        StopRead();
                        throw;
                    }

                   
                }
            }
        }

        public void StopRuntime()
        {
            _log.Info("Stopping runtime");

            lock (startStopLock)
            {
                if (IsStarted)
                {
                    IsStarted = false;

                    StopRead();
                }
            }
        }
        /// <summary>
        /// Swallows all exceptions, including those thrown by event handlers, because it runs on a
        /// background task or inside a send.
        /// </summary>
        protected void StopRuntime(Exception ex)
        {
            try
            {
                StopRuntime();
                ChannelDisconnected?.Invoke(this, new ChannelDisconnectedEventArgs(ex));
            }
            catch {}
        }

        private void StartRead()
        {
            if (_readThread?.IsAlive ?? false)
            {
                throw new Exception("Read thread already started");
            }

            _readThreadContinue = true;
            _readThread = new Thread(ReadFromChannel);
            _readThread.IsBackground = true;
            _readThread.Name = "RuntimeReadThread";
            _readThread.Start();
            _log.Debug("RuntimeReadThread" + " Channel[" + _channel.ID + "](" + _channel.Name + ")" + " Started");
        }

        /// <summary>
        /// Clears the flag first so that a Read failing during shutdown is not reported as a
        /// disconnect. Waits at most 500 ms, and closes the channel whether or not the join
        /// succeeded.
        /// </summary>
        private void StopRead()
        {
            _readThreadContinue = false;

            if (_readThread != null)
            {

                try 
                {
                    if (_readThread.Join(500))
                    {
                        _log.Debug("RuntimeReadThread" + " Channel[" + _channel.ID + "](" + _channel.Name + ")" + " Stopped");
                    }
                    else
                    {
                        _log.Debug("RuntimeReadThread" + " Channel[" + _channel.ID + "](" + _channel.Name + ")" + " Stopped (join error 500 ms)");
                    }


                    if (_channel.IsOpened)
                    {
                        _channel.Close();
                        _log.Info("Communication Channel[" + _channel.ID + "](" + _channel.Name + ") Closed");
                    }
                }
                catch (Exception ex)
                {
                    _log.Error("RuntimeReadThread" + " Channel[" + _channel.ID + "](" + _channel.Name + ")"  + " Error: " + ex.Message + " " + ex.StackTrace);
                }
            }
        }


        /// <summary>
        /// Runs on the read thread before the first Read, so subclasses can reset per-connection
        /// state.
        /// </summary>
        protected abstract void StartingRead();

        private void ReadFromChannel()
        {

            StartingRead();

            while (_readThreadContinue)
            {
                byte[] readData = null;
                int msgLength = 0; 

                try
                {
                    msgLength =_channel.Read(out readData);
                }
                catch(Exception ex)
                {
                    // Only for unexpected failures. StopRuntime joins this very thread, so it is
                    // started on another task instead of being called here.
                    if (_readThreadContinue)
                    {
                        _log.ErrorFormat("ReadFromChannel: Channel[" + _channel.ID + "](" + _channel.Name + ")" + " Read " + ex.GetType().ToString() + ": '" + ex.Message + "', stopping runtime");

                        Task.Factory.StartNew(() =>
                        {
                            StopRuntime(ex);
                        });

                        _readThreadContinue = false;
                    }

                }


                // Reads of 4 bytes or fewer are ignored, as is any data that arrives after
                // shutdown has begun.
                if (readData != null && msgLength > 4 && _readThreadContinue == true)
                {
                    try
                    {
                        _log.Debug(string.Format("ReadFromChannel: Channel[{0}]({1}) Process Msg[{2}]", _channel.ID, _channel.Name, msgLength));

                        ProcessMsg(readData);
                    }
                    catch (Exception ex)
                    {

                        // ProcessMsg failures are logged with the whole inner-exception chain and
                        // the raw bytes in Base64. Reading then continues.
                        var sb = new StringBuilder();
                         
                        while (ex != null)
                        {
                            sb.Append("[" + ex.GetType().ToString() + " '" + ex.Message + "'" + ex.StackTrace?.Replace("\r\n", "") + "]");
                           ex = ex.InnerException;
                        }

                        _log.Error(String.Format("Channel[{0}]({1}) ProcessMsg Exception: {2} Msg[{3}]", _channel.ID, _channel.Name, sb.ToString(), msgLength));
                        _log.Error(String.Format("  (exception on Msg[{0}] <{1}>)", msgLength, Convert.ToBase64String(readData)));

                    }
                }
            }

            _log.Debug("Channel[" + _channel.ID + "](" + _channel.Name + ")" + " ReadFromChannel Exited");
        }

        protected abstract void ProcessMsg(byte[] msg);

    }
}
