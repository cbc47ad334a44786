using System;
using WelreVan.VCC.Channels;
using WelreVan.VCC.Channels.Runtime;
using WelreVan.VCC.Service.MessageDispatcher;
using log4net;
using System.Reflection;
using ApplicationInterfaceLib.Core;
namespace RemoteClient
{
    public class RemoteSSOControl
    {
        // fields
        // log4net Logger
        protected static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        // dragon vcc process id
        private readonly uint ProcId;
        // vcc communication channel
        private ICommunicationChannel _channel = null;
        // vcc runtime
        private SimpleMsgRuntime _runtime = null;

        // events
        //  SSOUserUpdated will get triggered when new user data was sent to this client as response to a RequestSSOUser or asynchronously when a new user logs in to the PowerMic
        public event EventHandler<SSOUserUpdatedArgs> SSOUserUpdated = null;
        //  ChannelDisconnected will get triggered whenever a channel got disconnected
        public event EventHandler<DesktopDictation.RemoteClient.ChannelDisconnectedEventArgs> ChannelDisconnected = null;

        // open/close lock object
        private readonly object openCloseLock = new object();


        // methods
        // ctors
        public RemoteSSOControl(uint procId)
        {
            // store fields
            ProcId = procId;
            // create channel
            _channel = new SsoVDClient(procId);
            // create runtime
            _runtime = new SimpleMsgRuntime();
            // set msg dispatch
            _runtime.MsgDispatch = ReceiveSSOMsg;
            // attach event handlers
            _runtime.ChannelDisconnected += runtime_ChannelDisconnected;
        }

        private void runtime_ChannelDisconnected(object sender, WelreVan.VCC.Channels.Runtime.ChannelDisconnectedEventArgs args)
        {
            log.Info($"Channel[{ProcId}] Disconnected: {args.e.GetType()}: {args.e.Message}");
            // The runtime's exception is passed on inside this library's own event args type.
            ChannelDisconnected?.Invoke(this, new DesktopDictation.RemoteClient.ChannelDisconnectedEventArgs(args.e));
        }

        // opens all channels; call this to instantiate the communication
        public void Open()
        {
            // The lock makes the check and StartRuntime one step, so concurrent Open and Close
            // calls cannot start or stop twice.
            lock (openCloseLock)
            {
                if (!ChannelOpen)
                {
                    log.Info($"Open Channel[{ProcId}]");
                    _runtime.StartRuntime(_channel);
                }
            }
        }

        // closes all channels
        public void Close()
        {
            lock (openCloseLock)
            {
                if (ChannelOpen)
                {
                    // Errors from StopRuntime are discarded, so Close never throws.
                    try
                    {
                        log.Info($"Close Channel[{ProcId}]");
                        _runtime.StopRuntime();
                    }
                    catch { }
                }
            }
        }

        // internal method to receive SSO user messages from the channel
        private void ReceiveSSOMsg(byte[] data)
        {
            string msg = Dispatcher.DataToString(data);
            // With no subscriber the message is dropped unparsed, including a logoff, so attach
            // SSOUserUpdated before calling Open.
            if (SSOUserUpdated != null)
            {
                // handle logoff
                if (msg == "!LOGOFF!")
                {
                    // A logoff carries an empty first argument, SSOApplication.None and
                    // placeholder fields, so handlers can tell it apart from a real user.
                    var settings = new SSOSettings
                    {
                        Application = SSOApplication.None.ToString(),
                        InitString = String.Empty,
                        Account = "n/a",
                        AuthKey = "n/a",
                        Name = "logoff",
                        UppercaseUsername = false,
                        FDUsernameOnly = false
                    };
                    var logoffargs = new SSOUserUpdatedArgs(String.Empty, SSOApplication.None, LoginOrigin.None, settings, null);
                    SSOUserUpdated(this, logoffargs);
                    return;
                }

                // get user data
                // split data
                var args = msg.Split('|');
                // proceed if valid
                if (args.Length < 4)
                {
                    log.Error($"Channel[{ProcId}] Invalid SSOMsg: {msg}");
                    // Fewer than four fields is thrown outside the try below, so it reaches
                    // whatever invoked MsgDispatch rather than being swallowed.
                    throw new ArgumentException($"Channel[{ProcId}] Invalid SSOMsg: {msg}");
                }
                // Failures in ParseApplication or in a subscriber are logged and not rethrown.
                try
                {
                    // verify data
                    if (!String.IsNullOrEmpty(args[1]))
                    {
                        // An empty second field skips the message without logging. With exactly
                        // four fields Account and InitString are empty, and fields after the sixth
                        // are ignored.
                        var settings = new SSOSettings
                                {
                                    Application = args[1],
                                    Name = args[2],
                                    AuthKey = args[3],
                                    Account = args.Length > 4 ? args[4] : String.Empty,
                                    InitString = args.Length > 5 ? args[5] : String.Empty,
                                    UppercaseUsername = false,
                                    FDUsernameOnly = false
                                };
                        var ssoArgs = new SSOUserUpdatedArgs(args[0], SSOUserUpdatedArgs.ParseApplication(args[1]), LoginOrigin.None, settings, null);
                        //send event to clients
                        SSOUserUpdated(this, ssoArgs);
                    }
                }
                catch (Exception e)
                {
                    log.Error($"Channel[{ProcId}] SSOUserUpdated {e.GetType()} Exception: {e.Message}");
                }
            }
        }

        // sends out a request for the updated user information, this will trigger a SSOUserUpdated event
        public void RequestSSOUser()
        {
            // Requests made while closed are dropped, so no SSOUserUpdated follows.
            if (!ChannelOpen)
                return;

            log.Info($"Channel[{ProcId}] RequestSSOUser");
            // send request to channels
            var data = Dispatcher.StringToData("?SSOUSER?");
            _runtime.Send(data);
        }

        // send a message to set DragonDockUser
        public void SendDDUser(string user)
        {
            // Sending while closed is a silent no-op, and this check is not taken under
            // openCloseLock.
            if (!ChannelOpen)
                return;

            // empty user to communicate logoff
            if (String.IsNullOrEmpty(user))
                user = "!LOGOFF!";

            // The same marker that ReceiveSSOMsg treats as a logoff, so null and empty both send
            // it. The resolved user is logged.
            log.Info($"Channel[{ProcId}] SendDDUser {user}");
            // send DD user to channels
            var data = Dispatcher.StringToData(user);
            _runtime.Send(data);
        }

        // true if the communication channel is open and ready to send data
        public bool ChannelOpen => _runtime.IsStarted;
    }
}
