/*
 * Carries request/response calls over a communication channel through a SendAndRecieveRuntime.
 * Call frames outgoing data as a request, registers a DispatchResult under its message id and
 * blocks until a matching response, a cancel or the result timeout. Incoming data arrives in
 * runtime_DataDispatch, which completes the waiting DispatchResult for a response, or runs
 * processSingleCall on a task for a request, handing the payload to CallDispatch and sending its
 * reply back. _results is the shared map of pending calls, guarded by _syncRoot, and Stop cancels
 * every entry in it. Start must succeed first, since Call throws while the runtime is not started.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading.Tasks;
using System.Text;
using System.Collections.Generic;
using log4net;
using WelreVan.VCC.Channels;
using WelreVan.VCC.Channels.Runtime;

namespace WelreVan.VCC.Service.MessageDispatcher
{
    /// <summary>
    /// Dispatches requests and responses between two relates systems
    /// </summary>
    public class Dispatcher
    {
        private static ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private ICommunicationChannel _channel;

        /// <summary>
        /// These two are used only to time the interval between successive received responses and
        /// calls for debug logging.
        /// </summary>
        private CallInfo lastResponseRcvd;
        private CallInfo lastCallRcvd;

        /// <summary>
        /// Checked by Call: a positive value makes it register a DispatchResult and block for up to
        /// this long.
        /// </summary>
        private int _resultTimeout;      // in msec // 0 if no result wanted
        /// <summary>
        /// Checked by processSingleCall against the receive-to-processing delay and the processing
        /// time; 0 or less turns those checks off.
        /// </summary>
        private int _respondTimeout;     // in msec - timeout for call respones.

        private static readonly UTF8Encoding encoding = new UTF8Encoding();

        private readonly SendAndRecieveRuntime _runtime;

        /// <summary>
        /// A delegate type for hooking up the dispatch events.
        /// </summary>
        public delegate byte[] CallDispatchHandler(byte[] data);

        /// <summary>
        /// Gets or sets the call dispatch handler which is responsible for marshaling a call.
        /// </summary>
        public CallDispatchHandler CallDispatch { private get; set; }

        /// <summary>
        /// Occurs when the channel will no longer serialize messages.
        /// </summary>
        /// <remarks>
        /// Connection can be lost because:
        /// (1) The socket was close on the other side
        /// (2) The ethernet simulation for this channel failed for some reason
        /// (3) For unknown reasons. Perhaps the message contained some imbedded ascii or binary control characters.
        /// </remarks>
        public event EventHandler<ChannelDisconnectedEventArgs> ChannelDisconnected;

        /// <summary>
        /// Pending calls keyed by the message id they were sent under; an entry lives from just
        /// before SendRequest until Call stops waiting or Stop clears it.
        /// </summary>
        private readonly Dictionary<int, DispatchResult> _results;

        private DateTime lastCallSent = DateTime.MinValue;
        private DateTime lastResponse = DateTime.MinValue;

        /// <summary>
        /// Guards _running in Start and Stop and every access to _results, which Call, the receive
        /// path and Stop share from different threads.
        /// </summary>
        private readonly object _syncRoot = new object();

        /// <summary>
        /// Default constructor.
        /// </summary>
        public Dispatcher()
        {
            // The runtime is created once per dispatcher and wired before any start, so incoming
            // data and disconnects are routed here.
            _runtime = new SendAndRecieveRuntime();
            _runtime.DataDispatch = runtime_DataDispatch;
            _runtime.ChannelDisconnected += runtime__ChannelDisconnected;
            _results = new Dictionary<int, DispatchResult>();
        }

        private void runtime__ChannelDisconnected(object sender, ChannelDisconnectedEventArgs e)
        {
            // On disconnect the runtime is not told to stop, but pending calls are cancelled
            // before listeners hear of it.
            Stop(false);
            ChannelDisconnected?.Invoke(this, e);
        }

        /// <summary>
        /// Set by Start and cleared by Stop; unlike IsRunning, which asks the runtime, this flag
        /// gates incoming data and makes a repeated Start or Stop do nothing.
        /// </summary>
        private bool _running;

        /// <summary>
        /// Check if our dispatcher is running.
        /// </summary>
        public bool IsRunning { get { return (_runtime != null) && _runtime.IsStarted; } }

        /// <summary>
        /// Starts the dispatch system on the specified <c>ICommunicationChannel</c>.
        /// </summary>
        /// <param name="channel">the communication channel</param>
        /// <param name="resultTimeout">result timeout in milliseconds</param> 
        /// <param name="respondTimeout">respond timeout in milliseconds</param> 
        public bool Start(ICommunicationChannel channel, int resultTimeout, int respondTimeout)
        {
            _log.Debug("Start called [" + channel.ID + "](" + channel.Name + ")");

            lock (_syncRoot)
            {
                // A second Start while running changes nothing, not even the timeouts, and just
                // reports the runtime state.
                if (!_running)
                {
                    _running = true;

                    try
                    {
                        _channel = channel;
                        _runtime.StartRuntime(channel);
                        _log.Info("Started Dispatcher Channel[" + _channel.ID + "](" + _channel.Name + ")");
                    }
                    catch (Exception ex)
                    {
                        _log.Warn(string.Format("Start Dispatcher Channel[{0}]({1}) {2} Exception: {3}", _channel.ID, _channel.Name, ex.GetType(), ex.Message));
                        // A failed start stops the dispatcher without stopping the runtime,
                        // clearing _running so Start can be tried again; the timeouts below are
                        // still stored.
                        this.Stop(false);
                    }
                    _resultTimeout = resultTimeout;
                    _respondTimeout = respondTimeout;
                }
            }

            // Read outside the lock, so a start failure reaches the caller as false rather than as
            // an exception.
            return _runtime.IsStarted;
        }

        internal void Stop(bool stopRuntime)
        {
            lock (_syncRoot)
            {
                // Makes Stop run once per Start; the flag is cleared under the lock, so a
                // concurrent Stop returns here.
                if (!_running)
                {
                    return;
                }
                _running = false;
            }

            if (_log.IsDebugEnabled)
            {
                // Frame 1 is the caller of Stop, logged to show which path stopped the channel.
                var callerFrame = new StackFrame(1).GetMethod();
                _log.Debug(string.Format("Channel[{0}]({1}) Stop; stopRuntime={2}; called from {3}.{4}",
                    _channel.ID, _channel.Name, stopRuntime, callerFrame.DeclaringType?.Name, callerFrame.Name));
            }

            // cancel all waiting calls.
            if (stopRuntime)
            {
                // Only an explicit close stops the runtime; the disconnect path passes false.
                _runtime.StopRuntime();
            }

            lock (_syncRoot)
            {
                if (_results.Count > 0)
                {
                    _log.Info(string.Format("Channel[{0}]({1}) Cancelling {2} Calls", _channel.ID, _channel.Name, _results.Count));
                }

                foreach (var result in _results.Values)
                {
                    // Cancel pulses any thread blocked in DispatchResult.Wait, so each waiting
                    // Call wakes and throws OperationCanceledException.
                    result.Cancel();
                }
                _results.Clear();
            }
        }

        void runtime_DataDispatch(int messageId, byte[] data)
        {
            // Data that arrives after Stop is dropped without being parsed.
            if (!_running)
            {
                return;
            }

            DateTime dtNow = System.DateTime.UtcNow;

            // Empty frames throw out of this handler instead of being parsed.
            if (null == data || data.Length == 0)
            {
                throw new ArgumentNullException("data");
            }
            DispatchData dispatchData = new DispatchData();
            try
            {
                dispatchData.Initialize(data);
            }
            catch (Exception)
            {
                // Logs whatever fields were set before the failure, then rethrows; for example, a
                // response frame of two to four bytes fails while reading the four-byte id.
                _log.Error(string.Format("Channel[{0}]({1}) DispatchData.Initialize exception on MsgNumber {2}; this data might be incorrect: Type {3} ResponseId {4} MessageData.Length {5}", _channel.ID, _channel.Name, messageId, dispatchData.Type, dispatchData.ResponseId, dispatchData.MessageData?.Length));
                throw;
            }

            // A frame holding only a header is rejected too, so no empty payload is ever
            // dispatched.
            if (dispatchData.MessageData?.Length == 0)
            {
                string err = "Empty data.";
                _log.Error(string.Format("Channel[{0}]({1}) DispatchData MsgNumber {2} error: {3}", _channel.ID, _channel.Name, messageId, err));
                throw new NullReferenceException(err);
            }

            try
            {
                if (dispatchData.Type == DispatchData.RESPONSE)
                {
                    // Interval since the previous response, 0 for the first one; used only in the
                    // debug log.
                    int ms = (lastResponseRcvd == null) ? 0 : (int)(dtNow - lastResponseRcvd.rcvd).TotalMilliseconds;
                    lastResponseRcvd = new CallInfo(messageId, null, dtNow);

                    _log.Debug(string.Format("Channel[{0}]({1}) Rcvd Resp:MsgNumber {2} to Call:MsgNumber {3} ... ResponseRcvdInterval {4}",
                        _channel.ID, _channel.Name, messageId, dispatchData.ResponseId, ms));

                    DispatchResult result = null;

                    lock (_syncRoot)
                    {
                        // A response whose call is no longer pending, for example one arriving
                        // after Call timed out and removed its entry, is logged and ignored.
                        if (_results.ContainsKey(dispatchData.ResponseId))
                        {
                            result = _results[dispatchData.ResponseId];
                        }
                    }

                    if (result != null)
                    {
                        // Runs outside _syncRoot; SetComplete takes the result's own lock to wake
                        // the waiting Call.
                        result.SetComplete(dispatchData.MessageData);
                    }
                    else
                    {
                        _log.Warn(string.Format("Channel[{0}]({1}) Rcvd Resp:MsgNumber {2} to Call:MsgNumber {3}, Ignored.", _channel.ID, _channel.Name, messageId, dispatchData.ResponseId));
                    }
                }
                else
                {
                    int ms = (lastCallRcvd == null) ? 0 : (int)(dtNow - lastCallRcvd.rcvd).TotalMilliseconds;

                    _log.Debug(string.Format("Channel[{0}]({1}) Rcvd Call:MsgNumber {2} ... CallRcvdInterval {3}",
                        _channel.ID, _channel.Name, messageId, ms));

                    CallInfo call = new CallInfo(messageId, dispatchData.MessageData, dtNow);
                    lastCallRcvd = call;
                    // Each request runs on its own task, so the receive path is not held up by the
                    // service; exceptions there are logged, not rethrown.
                    Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            this.processSingleCall(call);
                        }
                        catch (Exception ex)
                        {
                            this.logException(messageId, dispatchData, ex);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                // Exceptions inside this block are logged and not passed back to the runtime,
                // unlike the validation errors above.
                logException(messageId, dispatchData, ex);
            }
        }

        private void logException(int messageId, DispatchData dispatchData, Exception ex)
        {
            StringBuilder sbErr = new StringBuilder();
            // Walks the InnerException chain so each nested exception's type, message and stack
            // trace appear in one log entry, with CRLF line breaks removed from stack traces.
            while (null != ex)
            {
                sbErr.Append("[" + ex.GetType().ToString() + " '" + ex.Message + "'" + ex.StackTrace?.Replace("\r\n", "") + "]");
                ex = ex.InnerException;
            }

            _log.Error(string.Format("Channel[{0}]({1}) DataDispatch Exception: {2} MsgNumber {3} Type {4} ResponseId {5} DataLength {6}", _channel.ID, _channel.Name, sbErr.ToString(), messageId, dispatchData.Type, dispatchData.ResponseId, dispatchData.MessageData?.Length));
            // The payload is logged as Base64 so binary data stays on one line.
            _log.Error(string.Format("  (MsgNumber {0} exception: Data <{1}>)", messageId, Convert.ToBase64String(dispatchData.MessageData, Base64FormattingOptions.None)));
        }

        /// <summary>
        /// Calls a remote procedure.
        /// </summary>
        /// <param name="data">serialized data of the call.</param>
        /// <param name="label">label of the call (for debugging).</param>
        /// <returns></returns>
        public byte[] Call(byte[] data, string label)
        {
            // Fails before anything is framed or registered when the runtime is not started.
            if (!_runtime.IsStarted)
            {
                throw new Exception("Channel[" + _channel.ID + "](" + _channel.Name + ") Call error: Runtime not started.");
            }

            DateTime dtNow = System.DateTime.UtcNow;

            // A responseId of 0 wraps the payload as a request with a one-byte header.
            data = new DispatchData(data, 0).ToByteArray();

            DispatchResult result = new DispatchResult();

            // With a result timeout of 0 the call is fire-and-forget: nothing is registered and
            // the return value is result.Data, which stays null.
            bool mustRespond = (_resultTimeout > 0);
            int messageId = _runtime.GetNextRequestId(mustRespond);

            if (mustRespond)
            {
                lock (_syncRoot)
                {
                    // Registered before SendRequest so a fast response still finds its entry;
                    // Dictionary.Add throws if the id is already pending.
                    _results.Add(messageId, result);
                }
            }

            _runtime.SendRequest(data, messageId);
            int ms = (lastCallSent == DateTime.MinValue) ? 0 : (int)(dtNow - lastCallSent).TotalMilliseconds;
            lastCallSent = dtNow;
            _log.Debug(string.Format("Channel[{0}]({1}) Sent Call:MsgNumber {2} [{3}] ... CallSentInterval {4}",
                _channel.ID, _channel.Name, messageId, label, ms));

            if (mustRespond)
            {
                // Returns on SetComplete, on Cancel or after _resultTimeout ms; the flags checked
                // below tell which.
                result.Wait(_resultTimeout);
                lock (_syncRoot)
                {
                    // Removed in every outcome, so a response arriving later is ignored by the
                    // receive path.
                    _results.Remove(messageId);
                }
                int totalMS = (int)(DateTime.UtcNow - dtNow).TotalMilliseconds;
                // Cancellation is checked before completion, so when a Stop races a response the
                // caller sees the cancel.
                if (result.Canceled)
                {
                    _log.Debug(string.Format("Channel[{0}]({1}) Call:MsgNumber {2} [{3}] Canceled ... ElapsedInterval {4}",
                        _channel.ID, _channel.Name, messageId, label, totalMS));
                    throw new OperationCanceledException("Call Canceled.");
                }

                // Neither flag set means the wait ran out, and the caller gets a TimeoutException
                // naming the configured timeout.
                if (!result.IsComplete)
                {
                    _log.Warn(string.Format("Channel[{0}]({1}) Call:MsgNumber {2} [{3}] Resp Timed Out ... ElapsedInterval {4}",
                        _channel.ID, _channel.Name, messageId, label, totalMS));
                    throw new TimeoutException(string.Format("Channel[{0}]({1}) Response timeout exceeded: {2} ms", _channel.ID, _channel.Name, _resultTimeout));
                }

                _log.Debug(string.Format("Channel[{0}]({1}) Call:MsgNumber {2} [{3}] Response Received ... ElapsedInterval {4}",
                    _channel.ID, _channel.Name, messageId, label, totalMS));
            }

            return result.Data;
        }

        /// <summary>
        /// Converts a string to data.
        /// </summary>
        /// <param name="str">the string.</param>
        /// <returns>the data.</returns>
        public static byte[] StringToData(string str)
        {
            // Null becomes an empty array rather than an exception; any other string is UTF-8
            // encoded.
            if (str == null)
            {
                return new byte[0];
            }
            else
            {
                return encoding.GetBytes(str);
            }
        }

        /// <summary>
        /// Converts data to a string.
        /// </summary>
        /// <param name="data">the data.</param>
        /// <returns>the data as a string.</returns>
        public static string DataToString(byte[] data)
        {
            // Null or empty data gives an empty string; otherwise the bytes are read as UTF-8.
            if (null == data || data.Length == 0)
            {
                return "";
            }

            return encoding.GetString(data, 0, data.Length);
        }

        internal void SendBytes(byte[] data)
        {
            // Sends the bytes as given, with no DispatchData header and no pending result.
            _runtime.SendBytes(data);
        }

        private void processSingleCall(CallInfo call)
        {
            DateTime dtNow = System.DateTime.UtcNow;
            // Time the request waited between its arrival in runtime_DataDispatch and the start of
            // this task.
            int rcvToProcessMS = (int)(dtNow - call.rcvd).TotalMilliseconds;
            // A request that waited longer than _respondTimeout is dropped without calling the
            // service or replying.
            if (_respondTimeout > 0 && rcvToProcessMS > _respondTimeout)
            {
                _log.Error(string.Format("Channel[{0}]({1}) Skipping Call:MsgNumber {2} ... ProcessDelay {3}",
                    _channel.ID, _channel.Name, call.id, rcvToProcessMS));
                return;
            }

            if (rcvToProcessMS > 0)
            {
                _log.Debug(string.Format("Channel[{0}]({1}) Processing Call:MsgNumber {2} ... ProcessDelay {3}",
                    _channel.ID, _channel.Name, call.id, rcvToProcessMS));
            }

            // Without a handler the request is consumed with no reply; ServiceHost installs one in
            // its constructor.
            if (CallDispatch != null)
            {
                byte[] rData = CallDispatch(call.data);

                int dispatchMS = (int)(DateTime.UtcNow - dtNow).TotalMilliseconds;
                // Worked example: with _respondTimeout 1000, a 300 ms wait plus 800 ms in the
                // service gives 1100 > 1000, so the service has run but no reply is sent.
                if (_respondTimeout > 0 && dispatchMS + rcvToProcessMS > _respondTimeout)
                {
                    _log.Error(string.Format("Channel[{0}]({1}) Skipping Response to Call:MsgNumber {2} ... ProcessDelay {3}, ProcessTime {4}",
                        _channel.ID, _channel.Name, call.id, rcvToProcessMS, dispatchMS));
                    return;
                }
                else if (dispatchMS > 0)
                {
                    _log.Debug(string.Format("Channel[{0}]({1}) Processed Call:MsgNumber {2} ... ProcessTime {3}",
                        _channel.ID, _channel.Name, call.id, dispatchMS));
                }

                // Only calls with an id of at least IDREQUEST get a reply sent back.
                if (call.id >= SendAndRecieveRuntime.IDREQUEST)
                {
                    // The reply carries the request's message id as ResponseId, so the caller's
                    // runtime_DataDispatch can find its pending DispatchResult.
                    byte[] responseBytes = new DispatchData(rData, call.id).ToByteArray();
                    int responseId = _runtime.SendResponse(responseBytes, responseBytes.Length);
                    // A negative id from SendResponse means the send failed; only the log records
                    // it.
                    if (responseId < 0)
                    {
                        _log.Error(string.Format("Channel[{0}]({1}) Send Resp to Call:MsgNumber {2} FAILED", _channel.ID, _channel.Name, call.id));
                        return;
                    }

                    int ms = (lastResponse == DateTime.MinValue) ? 0 : (int)(System.DateTime.UtcNow - lastResponse).TotalMilliseconds;
                    lastResponse = DateTime.UtcNow;
                    _log.Debug(string.Format("Channel[{0}]({1}) Sent Resp:MsgNumber {2} to Call:MsgNumber {3} ... ResponseSentInterval {4}",
                        _channel.ID, _channel.Name, responseId, call.id, ms));
                }
            }
        }
    }

    /// <summary>
    /// Record of a received message: its id, payload and UTC arrival time, used to measure delays;
    /// response records carry null data.
    /// </summary>
    internal class CallInfo
    {
        public readonly int id;
        public readonly byte[] data;
        public readonly DateTime rcvd;

        public CallInfo(int id, byte[] data, DateTime rcvd)
        {
            this.id = id;
            this.data = data;
            this.rcvd = rcvd;
        }
    }

    /// <summary>
    /// One-shot handoff between the thread blocked in Call and the receive or Stop thread, using
    /// Monitor Wait and Pulse on sync_.
    /// </summary>
    internal class DispatchResult
    {
        private readonly object sync_;

        public DispatchResult()
        {
            sync_ = new object();
            IsComplete = Canceled = false;
            Data = null;
        }

        public void SetComplete(byte[] data)
        {
            Data = data;

            lock (sync_)
            {
                IsComplete = true;
                System.Threading.Monitor.Pulse(sync_);
            }
        }

        public void Cancel()
        {
            lock (sync_)
            {
                Canceled = true;
                System.Threading.Monitor.Pulse(sync_);
            }
        }

        public void Wait(int timeout)
        {
            lock (sync_)
            {
                // The flags are checked under the same lock that Pulse uses, so a result set
                // before Wait starts is not missed and does not cost the full timeout.
                if (!IsComplete && !Canceled)
                {
                    // A single wait with no loop: it returns on the first pulse or at timeout, and
                    // Call inspects the flags itself.
                    System.Threading.Monitor.Wait(sync_, timeout);
                }
            }
        }

        public bool IsComplete { get; private set; }

        public bool Canceled { get; private set; }

        public byte[] Data { get; private set; }
    }
}
